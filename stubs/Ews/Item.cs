// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): items (messages, meeting requests, contacts, groups),
// backed by LocalStore items (StoreItem). Properties are kept under their EWS names (Subject, Body, IsRead, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using LocalStore;

namespace Microsoft.Exchange.WebServices.Data
{
    public class MessageBody
    {
        public MessageBody(string text) { Text = text; }
        internal string Text;
    }

    public class TextBody : MessageBody { public TextBody(string text) : base(text) { } }

    public abstract class Attachment { }
    public class FileAttachment : Attachment { }
    public class ItemAttachment : Attachment { }
    public class AttachmentCollection : List<Attachment> { }

    public class EmailAddressCollection : List<EmailAddress>
    {
        public void Add(string smtpAddress) { Add(new EmailAddress(smtpAddress)); }
    }

    public class Item : ServiceObject
    {
        public Item(ExchangeService service) { svc = service; e = new StoreItem { Class = "IPM.Note" }; }
        internal StoreItem I { get { return (StoreItem)e; } }

        internal static Item Wrap(ExchangeService service, Store st, StoreItem i)
        {
            string c = i.Class ?? "";
            Item r = c.StartsWith("IPM.Schedule.Meeting.Request") ? new MeetingRequest(service) : c.StartsWith("IPM.Note") || c.StartsWith("IPM.Schedule") || c.StartsWith("REPORT") ? new EmailMessage(service)
                : c.StartsWith("IPM.Contact") ? new Contact(service) : c.StartsWith("IPM.DistList") ? new ContactGroup(service)
                : new Item(service);
            r.store = st; r.e = i;
            return r;
        }

        public ItemId Id { get { return store == null ? null : new ItemId(e.Id); } }
        public string ItemClass { get { return e.Class; } }
        public string Subject { get { return e.GetString("Subject"); } set { e.Set("Subject", value); } }
        public MessageBody Body { get { string b = e.GetString("Body"); return b == null ? null : new MessageBody(b); } set { e.Set("Body", value == null ? null : value.Text); } }
        public int Size { get { return I.SizeOf(); } }
        public DateTime DateTimeReceived { get { return Date("DateTimeReceived"); } }
        public DateTime LastModifiedTime { get { return Date("LastModifiedTime"); } }

        /// <summary>An attachment entry with an IPM message class is an attached item; any other is a file.</summary>
        public AttachmentCollection Attachments
        {
            get
            {
                var c = new AttachmentCollection();
                c.AddRange(I.Attachments.Select(a => (a.Class ?? "").StartsWith("IPM", StringComparison.OrdinalIgnoreCase) ? (Attachment)new ItemAttachment() : new FileAttachment()));
                return c;
            }
        }
        DateTime Date(string name) { object d = e.Get(name); return d is DateTime ? (DateTime)d : DateTime.MinValue; }

        internal override object Named(string name)
        {
            switch (name)
            {
                case "ItemClass": return ItemClass;
                case "Size": return Size;
                default: return base.Named(name);
            }
        }

        /// <summary>MAPI properties the server computes: entry id, source key, size, message flags (read = 1), subject, class.</summary>
        internal override object Computed(int tag)
        {
            switch (tag)
            {
                // A public folder item's entry id comes in long-term form: flags, the mailbox provider uid and the id type (21 bytes) before the id.
                case 0x0FFF: return store == null ? null : Bytes((System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(store.FilePath)) == Store.PublicFoldersName ? "000000005494A1C0297F101BA58708002B2A251707" : "") + e.Id);
                case 0x65E0: return e.Get(ExtendedPropertyDefinition.TagKey(tag, MapiPropertyType.Binary)) ?? (store == null ? null : Bytes(e.Id));
                case 0x0E08: return Size;
                case 0x0E07: return true.Equals(e.Get("IsRead")) ? 1 : 0;
                case 0x0037: return Subject;
                case 0x001A: return ItemClass;
                default: return null;
            }
        }

        /// <summary>Reads the item again from the store.</summary>
        internal void Load() { Require(); StoreFolder f; Store st; e = svc.ResolveItem(Id, out st, out f); store = st; }

        public void Update(ConflictResolutionMode conflictResolutionMode) { Require(); e.Set("LastModifiedTime", DateTime.UtcNow); store.Save(); }

        /// <summary>Removes the item from the store.</summary>
        public void Delete(DeleteMode deleteMode)
        {
            Require();
            StoreFolder f;
            if (store.FindItem(e.Id, out f) == null) throw new ServiceResponseException("The specified object was not found in the store.");
            f.Items.Remove(I);
            store.Save();
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }
        public bool IsRead { get { return true.Equals(e.Get("IsRead")); } set { e.Set("IsRead", value); } }

        /// <summary>Recipients, kept as the entry's recipient list (property "EmailAddress" each).</summary>
        public EmailAddressCollection ToRecipients
        {
            get { return to ?? (to = Load(I.Recipients)); }
        }
        EmailAddressCollection to;

        static EmailAddressCollection Load(List<StoreEntry> recipients)
        {
            var c = new EmailAddressCollection();
            c.AddRange(recipients.Select(r => new EmailAddress(r.GetString("EmailAddress"))));
            return c;
        }

        internal override object Named(string name)
        {
            return name == "ToRecipients" ? string.Join(";", ToRecipients.Select(a => a.Address)) : base.Named(name);
        }

        /// <summary>Delivers a copy to the Inbox of every recipient that has a mailbox in the store; others are dropped.</summary>
        public void Send()
        {
            I.Recipients.Clear();
            foreach (EmailAddress a in ToRecipients)
            {
                var r = new StoreEntry();
                r.Set("EmailAddress", a.Address);
                I.Recipients.Add(r);
            }
            DateTime now = DateTime.UtcNow;
            e.Set("DateTimeSent", now); e.Set("DateTimeReceived", now); e.Set("From", svc.MailboxAddress);
            foreach (EmailAddress a in ToRecipients.Where(a => Store.MailboxExists(a.Address)))
            {
                Store st = Store.OpenMailbox(a.Address);
                StoreItem copy = I.Copy();
                copy.Set("IsRead", false);
                ExchangeService.WellKnown(st, "Inbox").Items.Add(copy);
                st.Save();
            }
        }
    }

    public class MeetingRequest : EmailMessage { public MeetingRequest(ExchangeService service) : base(service) { } }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { e.Class = "IPM.Contact"; }
        public string DisplayName { get { return e.GetString("DisplayName"); } }
        public string GivenName { get { return e.GetString("GivenName"); } }
        public string Surname { get { return e.GetString("Surname"); } }
    }

    public class ContactGroup : Item
    {
        public ContactGroup(ExchangeService service) : base(service) { e.Class = "IPM.DistList"; }
        public string DisplayName { get { return e.GetString("DisplayName"); } }
    }
}
