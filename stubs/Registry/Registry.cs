// Stand-in for Microsoft.Win32.Registry in the cmdlet module, where PowerShell 7 runs off Windows and has no registry:
// the current user's keys are Mono's registry files (~/.mono/registry/CurrentUser/<key path in lower case>/values.xml),
// the same ones that NorraDor.exe reads under Mono.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static RegistryKey CurrentUser
        {
            get
            {
                string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mono", "registry", "CurrentUser");
                Directory.CreateDirectory(Path.Combine(root, "software"));
                return new RegistryKey(root);
            }
        }
    }

    public class RegistryKey
    {
        readonly string directory;

        internal RegistryKey(string directory) { this.directory = directory; }

        string Sub(string name)
        {
            return name.ToLowerInvariant().Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Aggregate(directory, Path.Combine);
        }

        public RegistryKey OpenSubKey(string name, bool writable)
        {
            return Directory.Exists(Sub(name)) ? new RegistryKey(Sub(name)) : null;
        }

        public RegistryKey CreateSubKey(string name)
        {
            Directory.CreateDirectory(Sub(name));
            return new RegistryKey(Sub(name));
        }

        public void SetValue(string name, object value)
        {
            string file = Path.Combine(directory, "values.xml");
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            values.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value.ToString()));
            values.Save(file);
        }
    }
}
