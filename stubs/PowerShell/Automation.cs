// Stand-in for System.Management.Automation in NorraDor.exe, which runs on Mono where no PowerShell runtime for .NET
// Framework exists: the members the program calls. A local runspace knows no commands; a remote one (WSManConnectionInfo)
// sends each pipeline as XML over HTTP to the connection URI's host, port and path (no TLS), where stubs/LocalExchange
// runs the Exchange cmdlets. Pipeline.cs beside it adds Runspace.CreatePipeline on top of the PowerShell class.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;

namespace System.Management.Automation
{
    public class PSPropertyInfo
    {
        public PSPropertyInfo(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; set; }
    }

    /// <summary>The properties of a PSObject by name, case-insensitive; a name it lacks gives null.</summary>
    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
    {
        readonly List<T> members = new List<T>();
        public T this[string name] { get { return members.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); } }
        public void Add(T member) { members.Add(member); }
        public IEnumerator<T> GetEnumerator() { return members.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PSObject
    {
        public PSObject() { }
        public PSObject(object obj) { BaseObject = obj; }
        public object BaseObject { get; }
        public object ImmediateBaseObject { get { return BaseObject; } }
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; } = new PSMemberInfoCollection<PSPropertyInfo>();
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password) { UserName = userName; Password = password; }
        public string UserName { get; }
        public SecureString Password { get; }
        public NetworkCredential GetNetworkCredential() { return new NetworkCredential(UserName, Password); }
    }

    public struct SwitchParameter
    {
        public SwitchParameter(bool isPresent) { IsPresent = isPresent; }
        public bool IsPresent { get; }
    }

    public class ErrorCategoryInfo
    {
        public string Reason { get; internal set; }
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, string reason) { Exception = exception; CategoryInfo = new ErrorCategoryInfo { Reason = reason }; }
        public Exception Exception { get; }
        public ErrorCategoryInfo CategoryInfo { get; }
        public override string ToString() { return Exception.Message; }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class CommandNotFoundException : RuntimeException
    {
        public CommandNotFoundException(string command)
            : base("The term '" + command + "' is not recognized as the name of a cmdlet, function, script file, or operable program.") { }
    }

    namespace Remoting
    {
        public class PSRemotingTransportException : RuntimeException
        {
            public PSRemotingTransportException(string message, int errorCode) : base(message) { ErrorCode = errorCode; }
            public int ErrorCode { get; }
        }
    }

    public class PSDataCollection<T> : Collection<T>
    {
        public Collection<T> ReadAll()
        {
            var all = new Collection<T>(this.ToList());
            Clear();
            return all;
        }
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
    }

    public sealed class PSCommand
    {
        public CommandCollection Commands { get; } = new CommandCollection();
        public PSCommand AddCommand(Command command) { Commands.Add(command); return this; }
        public void Clear() { Commands.Clear(); }
    }

    /// <summary>Runs its commands as one pipeline on its runspace (a new local one when none is set).</summary>
    public sealed class PowerShell : IDisposable
    {
        public static PowerShell Create() { return new PowerShell(); }
        public Runspace Runspace { get; set; }
        public PSCommand Commands { get; } = new PSCommand();
        public PSDataStreams Streams { get; } = new PSDataStreams();

        public Collection<PSObject> Invoke() { return Invoke(null); }

        public Collection<PSObject> Invoke(IEnumerable input)
        {
            if (Runspace == null)
            {
                Runspace = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault());
                Runspace.Open();
            }
            return Runspace.Run(Commands.Commands, input, Streams.Error);
        }

        public void Stop() { }
        public void Dispose() { }
    }
}
