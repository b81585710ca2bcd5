using Microsoft.Exchange.WebServices.Data;
using NorraDor.EWSCode;
using Xunit;

namespace NorraDor.Tests
{
    public class EwsTests
    {
        [Fact]
        public void FolderFromPathFindsAStoreFolderAndNotAMissingOne()
        {
            using (var store = new TestStore())
            {
                var mailbox = store.Mailbox("anna@contoso.test");
                mailbox.Root.AddFolder("Inbox", "IPF.Note").AddFolder("Projects", "IPF.Note");
                mailbox.Save();

                ExchangeService service = EWSUtils.GetExchangeService("anna@contoso.test", "secret", "anna@contoso.test", false, false);
                Folder root = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);

                Assert.Equal("Projects", EWSUtils.FolderFromPath(service, @"\\Inbox\Projects", root).DisplayName);
                Assert.Null(EWSUtils.FolderFromPath(service, @"\\Inbox\Missing", root));
            }
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            using (var store = new TestStore())
            {
                store.Mailbox("anna@contoso.test");
                Assert.ThrowsAny<System.Exception>(() => EWSUtils.GetExchangeService("anna@contoso.test", "wrong", "anna@contoso.test", false, false));
            }
        }
    }
}
