using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// On/off switch drawn as one label; a click flips Status and raises SwitchOn or SwitchOff.
    /// Setting Status in code changes only the look.
    /// </summary>
    public class ToggleSwitch : UserControl
    {
        public enum SwitchStatus { On, Off }

        private Label Side = new Label();
        private SwitchStatus status = SwitchStatus.On;

        public ToggleSwitch()
        {
            Side.Dock = DockStyle.Fill;
            Side.TextAlign = ContentAlignment.MiddleCenter;
            Side.MouseClick += Side_MouseClick;
            Controls.Add(Side);
            ShowStatus();
        }

        public event EventHandler SwitchOn;
        public event EventHandler SwitchOff;

        /// <summary>
        /// The colour of the On state; Color.Empty keeps the default blue.
        /// </summary>
        public Color ColorToggleOn { get; set; }

        public SwitchStatus Status
        {
            get { return status; }
            set { status = value; ShowStatus(); }
        }

        private void ShowStatus()
        {
            bool on = status == SwitchStatus.On;
            Side.Text = on ? "On" : "Off";
            Side.BackColor = on ? (ColorToggleOn.IsEmpty ? Color.DodgerBlue : ColorToggleOn) : Color.FromArgb(224, 224, 224);
            Side.ForeColor = on ? Color.White : Color.Black;
        }

        private void Side_MouseClick(object sender, MouseEventArgs e)
        {
            Status = status == SwitchStatus.On ? SwitchStatus.Off : SwitchStatus.On;
            EventHandler handler = status == SwitchStatus.On ? SwitchOn : SwitchOff;
            if (handler != null) handler(this, e);
        }
    }

    public enum SizeCheckType
    {
        GreatorThan,
        LessThan
    }
}
