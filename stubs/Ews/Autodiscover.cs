// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Autodiscover): user settings come from the local store;
// the EWS URL is NORRADOR_EWS_URL (default http://localhost:8080/EWS/Exchange.asmx).
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using LocalStore;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public enum UserSettingName { ExternalEwsUrl, UserDN, MailboxDN, CasVersion }

    public class AutodiscoverLocalException : ServiceLocalException { public AutodiscoverLocalException(string message) : base(message) { } }

    public class GetUserSettingsResponse
    {
        public IDictionary<UserSettingName, object> Settings { get; } = new Dictionary<UserSettingName, object>();
        public string ErrorMessage { get; internal set; }
    }

    public class AutodiscoverService
    {
        public AutodiscoverService(ExchangeVersion requestedServerVersion) { }
        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public bool EnableScpLookup { get; set; }
        public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }
        public bool PreAuthenticate { get; set; }
        public bool KeepAlive { get; set; }

        /// <summary>Checks the credentials, then answers for a store mailbox; an unknown one gets an error message and no settings.</summary>
        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            ExchangeService.CheckCredentials(Credentials);
            var r = new GetUserSettingsResponse();
            if (!Store.MailboxExists(userSmtpAddress))
            {
                r.ErrorMessage = "The email address can't be found.";
                return r;
            }
            string dn = "/o=NorraDor/ou=Exchange Administrative Group/cn=Recipients/cn=" + userSmtpAddress.Split('@')[0];
            foreach (UserSettingName n in userSettingNames)
            {
                switch (n)
                {
                    case UserSettingName.ExternalEwsUrl: r.Settings[n] = ExchangeService.EwsUrl; break;
                    case UserSettingName.UserDN: r.Settings[n] = dn; break;
                    case UserSettingName.MailboxDN: r.Settings[n] = dn + "/cn=Mailbox"; break;
                    case UserSettingName.CasVersion: r.Settings[n] = new ExchangeServerInfo().ToString(); break;
                }
            }
            return r;
        }
    }
}

namespace Microsoft.Exchange.WebServices.Auth
{
    // Callers only import this namespace; this keeps it present in the assembly.
    internal static class NamespaceMarker { }
}
