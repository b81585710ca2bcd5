// Stand-in for ProfMan (MAPI profile management): profiles, their services and service configuration, kept in memory.
// RDOSession.Logon(profile) opens the mailbox named by the Exchange service's PR_PROFILE_USER (0x6607001E).
using System.Collections.Generic;
using System.Linq;

namespace ProfMan
{
    public interface PropertyBag { void Add(int propTag, object value); }

    public class PropertyBagClass : PropertyBag
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();
        public void Add(int propTag, object value) { Values[propTag] = value; }
    }

    public interface IService { void Configure(int uiParam, int flags, PropertyBag props); }

    public class Service : IService
    {
        internal string Name;
        internal readonly Dictionary<int, object> Props = new Dictionary<int, object>();
        public void Configure(int uiParam, int flags, PropertyBag props)
        {
            foreach (var p in ((PropertyBagClass)props).Values) Props[p.Key] = p.Value;
        }
    }

    public class Services
    {
        internal readonly List<Service> List = new List<Service>();
        public Service Add(string serviceName, string displayName, bool showUI, int flags = 0)
        {
            var s = new Service { Name = serviceName };
            List.Add(s);
            return s;
        }
    }

    public interface IProfile { Services Services { get; } }

    public class Profile : IProfile
    {
        public Services Services { get; } = new Services();
    }

    public interface IProfiles { Profile Add(string profileName, bool showUI, bool defaultProfile, int flags = 0); }

    public class Profiles : IProfiles
    {
        static readonly Dictionary<string, Profile> all = new Dictionary<string, Profile>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>Creates (replacing any of that name) an empty profile.</summary>
        public Profile Add(string profileName, bool showUI, bool defaultProfile, int flags = 0)
        {
            lock (all) return all[profileName] = new Profile();
        }

        /// <summary>The mailbox configured in the profile's Exchange service, or null.</summary>
        internal static string MailboxOf(string profileName)
        {
            Profile p;
            lock (all) if (!all.TryGetValue(profileName ?? "", out p)) return null;
            object user;
            return p.Services.List.Where(s => s.Props.TryGetValue(0x6607001E, out user)).Select(s => s.Props[0x6607001E] as string).FirstOrDefault();
        }
    }

    public class ProfilesClass : Profiles { }
}
