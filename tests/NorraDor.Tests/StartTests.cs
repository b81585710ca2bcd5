using System.Windows.Forms;
using Xunit;

namespace NorraDor.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensOnItsHomePage()
        {
            using (new TestStore())
            using (var form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                var pages = (TabControl)form.Controls.Find("wizardPages1", true)[0];
                Assert.True(form.Visible);
                Assert.Equal("HomePage1", pages.SelectedTab.Name);
                form.Close();
            }
        }
    }
}
