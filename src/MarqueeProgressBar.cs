using System;
using System.Drawing;
using System.Windows.Forms;

namespace TransparentTaskBarTool
{
    /// <summary>
    /// A transparent cover over the band that fills a progress bar to Percent (0–100) and, while
    /// started, scrolls its text sideways on its own timer.
    /// </summary>
    public class MarqueeProgressBar : Control
    {
        #region Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timerScroll;
        private float m_Percent;
        private bool m_Paused;
        /// <summary>
        /// left edge of the text; 0 is its start
        /// </summary>
        private int m_Offset;

        #endregion

        #region Constructors & Destructors

        public MarqueeProgressBar()
        {
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer |
                ControlStyles.SupportsTransparentBackColor,
                true);
            BackColor = Color.Transparent;

            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region [Private][InitializeComponent][GUI Code Generator]

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerScroll = new System.Windows.Forms.Timer(this.components);
            // 
            // timerScroll
            // 
            this.timerScroll.Interval = 50;
            this.timerScroll.Tick += new System.EventHandler(this.timerScroll_Tick);
            // 
            // MarqueeProgressBar
            // 
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "MarqueeProgressBar";
            this.Size = new System.Drawing.Size(168, 23);
        }

        #endregion

        #region Properties

        /// <summary>
        /// how far the progress bar is filled, 0–100
        /// </summary>
        public float Percent
        {
            get { return m_Percent; }
            set { m_Percent = value; Invalidate(); }
        }

        /// <summary>
        /// holds the text still while set
        /// </summary>
        public bool Paused
        {
            get { return m_Paused; }
            set { m_Paused = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// replaces the text
        /// </summary>
        public void SetText(string text)
        {
            this.Text = text;
            Invalidate();
        }

        /// <summary>
        /// scrolls the text and lets a paused one go
        /// </summary>
        public void Start()
        {
            m_Paused = false;
            timerScroll.Start();
        }

        /// <summary>
        /// stops the scrolling and puts the text back at its start
        /// </summary>
        public void Stop()
        {
            timerScroll.Stop();
            m_Offset = 0;
            Invalidate();
        }

        /// <summary>
        /// stops the scrolling, clears Paused and empties the progress bar
        /// </summary>
        public void StopAll()
        {
            Stop();
            m_Paused = false;
            Percent = 0;
        }

        private void timerScroll_Tick(object sender, EventArgs e)
        {
            if (m_Paused)
            {
                return;
            }

            // once the text has left on the left it comes back in on the right
            m_Offset--;
            if (m_Offset + TextRenderer.MeasureText(this.Text, this.Font).Width < 0)
            {
                m_Offset = this.Width;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Brush bar = new SolidBrush(Color.FromArgb(96, this.ForeColor)))
            {
                e.Graphics.FillRectangle(bar, 0, 0, this.Width * m_Percent / 100, this.Height);
            }
            TextRenderer.DrawText(
                e.Graphics,
                this.Text,
                this.Font,
                new Point(m_Offset, (this.Height - this.Font.Height) / 2),
                this.ForeColor);
            base.OnPaint(e);
        }

        #endregion
    }
}
