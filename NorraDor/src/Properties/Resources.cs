using System.Drawing;

namespace NorraDor.Properties
{
    /// <summary>
    /// The button and help images of the main window; all show Resources/Image.png, embedded by
    /// the project file.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Image()
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("NorraDor.Resources.Image.png"));
        }

        internal static Bitmap Help_icon { get { return Image(); } }
        internal static Bitmap ImportOptions26 { get { return Image(); } }
        internal static Bitmap HistoryIcon38 { get { return Image(); } }
        internal static Bitmap csvIcon40 { get { return Image(); } }
    }
}
