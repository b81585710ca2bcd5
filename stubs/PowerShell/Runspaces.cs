// Stand-in runspaces (see Automation.cs). Wire format of a remote pipeline, both ways plain XML:
//   request  <Pipeline><Input>pipeline input</Input><Command Name="Get-Mailbox"><Parameter Name="Identity" Type="String">anna@contoso.test</Parameter></Command></Pipeline>
//   response <Result><Object><Property Name="DisplayName" Type="String">Anna</Property>...</Object>
//            <Error Reason="...">non-terminating error</Error><Fault>terminating error</Fault></Result>
// A property of Type="List" holds <Item> elements and comes back as a PSObject over an ArrayList, as deserialized
// multi-valued properties do. Opening a remote runspace sends an empty pipeline to check the credentials.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism { Default, Basic, Negotiate, Credssp, Digest, Kerberos }

    public sealed class WSManConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
            ShellUri = shellUri;
            Credential = credential;
        }

        public Uri ConnectionUri { get; }
        public string ShellUri { get; }
        public PSCredential Credential { get; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public int MaximumConnectionRedirectionCount { get; set; }
        public bool NoEncryption { get; set; }
    }

    public sealed class InitialSessionState
    {
        public static InitialSessionState CreateDefault() { return new InitialSessionState(); }
        public List<string> Modules { get; } = new List<string>();
        public void ImportPSModule(string[] name) { Modules.AddRange(name); }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo) { return new Runspace(connectionInfo); }
        public static Runspace CreateRunspace(InitialSessionState initialSessionState) { return new Runspace(null); }
    }

    public class CommandParameter
    {
        public CommandParameter(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name, object value) { Add(new CommandParameter(name, value)); }
    }

    public sealed class Command
    {
        public Command(string command) { CommandText = command; }
        public string CommandText { get; }
        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();
    }

    public sealed class CommandCollection : Collection<Command>
    {
    }

    public class Runspace : IDisposable
    {
        internal Runspace(WSManConnectionInfo connectionInfo) { ConnectionInfo = connectionInfo; }

        public WSManConnectionInfo ConnectionInfo { get; }

        public void Open()
        {
            if (ConnectionInfo != null)
                Send(new XElement("Pipeline"));
        }

        public void Close() { }
        public void Dispose() { }

        /// <summary>Runs the commands as one pipeline: the output objects are returned, non-terminating errors go to errors.</summary>
        internal Collection<PSObject> Run(IEnumerable<Command> commands, IEnumerable input, ICollection<ErrorRecord> errors)
        {
            if (ConnectionInfo == null)
                throw new CommandNotFoundException(commands.Select(c => c.CommandText).FirstOrDefault());
            XElement result = Send(new XElement("Pipeline", (input ?? new object[0]).Cast<object>().Select(i => new XElement("Input", i)), commands.Select(c => new XElement("Command", new XAttribute("Name", c.CommandText),
                c.Parameters.Select(p => Value(new XElement("Parameter", new XAttribute("Name", p.Name)), p.Value))))));
            foreach (XElement error in result.Elements("Error"))
                errors.Add(new ErrorRecord(new RuntimeException(error.Value), (string)error.Attribute("Reason")));
            XElement fault = result.Element("Fault");
            if (fault != null)
                throw new RuntimeException(fault.Value);
            var output = new Collection<PSObject>();
            foreach (XElement obj in result.Elements("Object"))
            {
                var psObject = new PSObject();
                foreach (XElement property in obj.Elements("Property"))
                    psObject.Properties.Add(new PSPropertyInfo((string)property.Attribute("Name"), Value(property)));
                output.Add(psObject);
            }
            return output;
        }

        static XElement Value(XElement element, object value)
        {
            if (value is SwitchParameter)
                value = ((SwitchParameter)value).IsPresent;
            if (value is IEnumerable && !(value is string))
                element.Add(new XAttribute("Type", "List"), ((IEnumerable)value).Cast<object>().Select(v => new XElement("Item", v)));
            else if (value != null)
                element.Add(new XAttribute("Type", value.GetType().Name), Convert.ToString(value, CultureInfo.InvariantCulture));
            return element;
        }

        static object Value(XElement element)
        {
            string text = element.Value;
            switch ((string)element.Attribute("Type"))
            {
                case "List": return new PSObject(new ArrayList(element.Elements("Item").Select(i => i.Value).ToList()));
                case "Boolean": return bool.Parse(text);
                case "Int32": return int.Parse(text, CultureInfo.InvariantCulture);
                case "Int64": return long.Parse(text, CultureInfo.InvariantCulture);
                case "DateTime": return DateTime.Parse(text, CultureInfo.InvariantCulture);
                case null: return null;
                default: return text;
            }
        }

        /// <summary>
        /// Posts the pipeline with the credentials; a refused logon is transport error 5 and an unreachable host
        /// -2144108526 (the client cannot connect to the destination), the codes the program tells apart.
        /// </summary>
        XElement Send(XElement pipeline)
        {
            var uri = new UriBuilder(ConnectionInfo.ConnectionUri) { Scheme = "http" };
            var request = (HttpWebRequest)WebRequest.Create(uri.Uri);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            NetworkCredential credential = ConnectionInfo.Credential.GetNetworkCredential();
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
            byte[] body = Encoding.UTF8.GetBytes(pipeline.ToString());
            try
            {
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string text = reader.ReadToEnd();
                    return text.Length == 0 ? new XElement("Result") : XElement.Parse(text);
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                if (response == null)
                    throw new PSRemotingTransportException("Connecting to remote server " + uri.Host + " failed: " + ex.Message, -2144108526);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new PSRemotingTransportException("Connecting to remote server " + uri.Host + " failed: Access is denied.", 5);
                throw new PSRemotingTransportException("Connecting to remote server " + uri.Host + " failed: " + response.StatusDescription, (int)response.StatusCode);
            }
        }
    }
}
