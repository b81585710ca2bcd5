using System.Drawing;
using System.Windows.Forms;

namespace NorraDor
{
    /// <summary>
    /// The wizard's page holder: a tab control whose tab headers are hidden, so pages change only
    /// through SelectedTab.
    /// </summary>
    public class WizardPages : TabControl
    {
        public WizardPages()
        {
            Appearance = TabAppearance.FlatButtons;
            ItemSize = new Size(0, 1);
            SizeMode = TabSizeMode.Fixed;
        }
    }
}
