/*
 * Builds a two-part toggle from two fixed-size labels docked left and right, where clicking a half
 * selects it, greys the other half and raises that half's event. LeftToggle and RightToggle record
 * which half is selected, and the label texts are copied from LeftSideLable and RightSideLable
 * each time the control paints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorraDor.Custom_Objects
{
    public class DoubleButton : UserControl
    {
        private Label LeftSide;
        private Label RightSide;
        public DoubleButton()
        {
            AutoScaleMode = AutoScaleMode.Inherit;
            InitializeComponent();
            // The handlers are attached only after InitializeComponent, because the labels are
            // created there and are null before it runs.
            RightSide.MouseEnter += RightSide_MouseEnter;
            RightSide.MouseClick += RightSide_MouseClick;
            LeftSide.MouseClick += LeftSide_MouseClick;
        }
        /// <summary>
        /// Both events pass on the clicked Label as sender, along with its MouseEventArgs, rather
        /// than passing this control.
        /// </summary>
        public event EventHandler RightButtonClick;
        public event EventHandler LeftButtonClick;
        /// <summary>
        /// Setting these directly recolours nothing; colours change only through SetLeft, SetRight,
        /// Reset and clicks.
        /// </summary>
        public bool LeftToggle { get; set; }
        public bool RightToggle { get; set; }

        public string LeftSideLable { get; set; }
        public string RightSideLable { get; set; }

        /// <summary>
        /// Selects the left half from code without raising LeftButtonClick: the left half turns
        /// blue with white text, and the right half turns light grey with black text.
        /// </summary>
        public void SetLeft()
        {
            LeftToggle = true;
            RightToggle = false;
            LeftSide.BackColor = Color.DodgerBlue;
            LeftSide.ForeColor = Color.White;
            RightSide.BackColor = Color.FromArgb(224, 224, 224);
            RightSide.ForeColor = Color.Black;
        }

        public void SetRight()
        {
            RightToggle = true;
            LeftToggle = false;
            RightSide.BackColor = Color.DodgerBlue;
            RightSide.ForeColor = Color.White;
            LeftSide.BackColor = Color.FromArgb(224, 224, 224);
            LeftSide.ForeColor = Color.Black;
        }

        /// <summary>
        /// Raises LeftButtonClick, if it has subscribers, on every click; when the left half was
        /// not yet selected it also sets LeftToggle and, if RightToggle was set, clears it and
        /// greys the right half.
        /// </summary>
        private void LeftSide_MouseClick(object sender, MouseEventArgs e)
        {
            if (LeftToggle)
            {
                LeftSide.BackColor = Color.DodgerBlue;
                LeftSide.ForeColor = Color.White;
                if (LeftButtonClick != null) LeftButtonClick(sender, e);
            }
            else
            {
                LeftSide.BackColor = Color.DodgerBlue;
                LeftSide.ForeColor = Color.White;

                LeftToggle = true;
                if (RightToggle)
                {
                    RightToggle = false;
                    RightSide.BackColor = Color.FromArgb(224, 224, 224);
                    RightSide.ForeColor = Color.Black;
                }


                if (LeftButtonClick != null) LeftButtonClick(sender, e);
            }

        }

        /// <summary>
        /// Mirrors the left handler with the sides swapped.
        /// </summary>
        private void RightSide_MouseClick(object sender, MouseEventArgs e)
        {
            if (RightToggle)
            {
                RightSide.BackColor = Color.DodgerBlue;
                RightSide.ForeColor = Color.White;
                if (RightButtonClick != null) RightButtonClick(sender, e);
            }
            else
            {
                RightSide.BackColor = Color.DodgerBlue;
                RightSide.ForeColor = Color.White;

                RightToggle = true;
                if (LeftToggle)
                {
                    LeftToggle = false;
                    LeftSide.BackColor = Color.FromArgb(224, 224, 224);
                    LeftSide.ForeColor = Color.Black;
                }


                if (RightButtonClick != null) RightButtonClick(sender, e);
            }
        }

        private void RightSide_MouseEnter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Greys both halves but keeps LeftToggle and RightToggle as they were, so a later click on
        /// the previously selected side takes its handler's already-selected branch.
        /// </summary>
        public void Reset()
        {
            LeftSide.BackColor = Color.FromArgb(224, 224, 224);
            LeftSide.ForeColor = Color.Black;
            RightSide.BackColor = Color.FromArgb(224, 224, 224);
            RightSide.ForeColor = Color.Black;

        }

        private void InitializeComponent()
        {
            this.LeftSide = new System.Windows.Forms.Label();
            this.RightSide = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.LeftSide.AutoSize = true;
            this.LeftSide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.LeftSide.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LeftSide.Dock = System.Windows.Forms.DockStyle.Left;
            this.LeftSide.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LeftSide.Location = new System.Drawing.Point(0, 0);
            this.LeftSide.Margin = new System.Windows.Forms.Padding(0);
            this.LeftSide.MaximumSize = new System.Drawing.Size(109, 25);
            this.LeftSide.MinimumSize = new System.Drawing.Size(109, 25);
            this.LeftSide.Name = "LeftSide";
            this.LeftSide.Size = new System.Drawing.Size(109, 25);
            this.LeftSide.TabIndex = 0;
            this.LeftSide.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.LeftSide.Click += new System.EventHandler(this.LeftSide_Click);
            // 
            // RightSide
            // 
            this.RightSide.AutoSize = true;
            this.RightSide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.RightSide.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.RightSide.Dock = System.Windows.Forms.DockStyle.Right;
            this.RightSide.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RightSide.ForeColor = System.Drawing.Color.Black;
            this.RightSide.Location = new System.Drawing.Point(109, 0);
            this.RightSide.Margin = new System.Windows.Forms.Padding(0);
            this.RightSide.MaximumSize = new System.Drawing.Size(109, 25);
            this.RightSide.MinimumSize = new System.Drawing.Size(109, 25);
            this.RightSide.Name = "RightSide";
            this.RightSide.Size = new System.Drawing.Size(109, 25);
            this.RightSide.TabIndex = 1;
            this.RightSide.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.RightSide.Click += new System.EventHandler(this.RightSide_Click);
            // 
            // DoubleButton
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.RightSide);
            this.Controls.Add(this.LeftSide);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximumSize = new System.Drawing.Size(220, 25);
            this.MinimumSize = new System.Drawing.Size(220, 25);
            this.Name = "DoubleButton";
            this.Size = new System.Drawing.Size(218, 23);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void LeftSide_Click(object sender, EventArgs e)
        {

        }

        private void RightSide_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs before base painting on every paint, so a new LeftSideLable such as "PST" appears
        /// only after the control next repaints.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            RightSide.Text = RightSideLable;
            LeftSide.Text = LeftSideLable;
            base.OnPaint(e);
        }
    }
}
