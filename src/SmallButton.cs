using System;
using System.Drawing;
using System.Windows.Forms;

namespace TransparentTaskBarTool
{
    /// <summary>
    /// A transparent image button, sized from its own art: an embedded strip named after the
    /// button's class (resources.&lt;class&gt;.png) with one frame per picture, side by side.
    /// ButtonType chooses the picture.
    /// </summary>
    public abstract class SmallButton : Control, IButtonControl
    {
        #region Fields

        private Image m_Strip;
        private int m_Frames;
        private int m_ButtonType;
        private bool m_Playing;

        #endregion

        #region Constructors & Destructors

        /// <param name="frames">how many pictures the strip holds</param>
        protected SmallButton(int frames)
        {
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer |
                ControlStyles.SupportsTransparentBackColor,
                true);
            BackColor = Color.Transparent;

            m_Frames = frames;
            m_Strip = new Bitmap(this.GetType(), "resources." + this.GetType().Name + ".png");
            this.Size = new Size(m_Strip.Width / frames, m_Strip.Height);
        }

        /// <summary>
        /// Dispose the picture strip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Strip.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// which picture of the strip the button shows
        /// </summary>
        public int ButtonType
        {
            get { return m_ButtonType; }
            set { m_ButtonType = value; Invalidate(); }
        }

        /// <summary>
        /// whether the player is playing
        /// </summary>
        public bool Playing
        {
            get { return m_Playing; }
            set { m_Playing = value; Invalidate(); }
        }

        public bool IsDefault { get; set; }

        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// the frame painted now
        /// </summary>
        protected virtual int Frame
        {
            get { return m_ButtonType; }
        }

        #endregion

        #region Methods

        public void NotifyDefault(bool value)
        {
            IsDefault = value;
        }

        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int width = m_Strip.Width / m_Frames;
            e.Graphics.DrawImage(
                m_Strip,
                ClientRectangle,
                new Rectangle(Frame * width, 0, width, m_Strip.Height),
                GraphicsUnit.Pixel);
            base.OnPaint(e);
        }

        #endregion
    }

    /// <summary>
    /// Play and pause: a click flips the button's own state before Click is raised.
    /// </summary>
    public class SmallPlayButton : SmallButton
    {
        private bool m_Paused;

        public SmallPlayButton() : base(2)
        {
        }

        /// <summary>
        /// whether the player is paused
        /// </summary>
        public bool Paused
        {
            get { return m_Paused; }
            set { m_Paused = value; Invalidate(); }
        }

        /// <summary>
        /// the pause picture while playing and not paused, else the play picture
        /// </summary>
        protected override int Frame
        {
            get { return Playing && !Paused ? 1 : 0; }
        }

        protected override void OnClick(EventArgs e)
        {
            if (!Playing)
            {
                Playing = true;
                Paused = false;
            }
            else
            {
                Paused = !Paused;
            }
            base.OnClick(e);
        }
    }

    /// <summary>
    /// Transport: 1 stop, 2 back, 3 forward.
    /// </summary>
    public class SmallOpenButton : SmallButton
    {
        public SmallOpenButton() : base(4)
        {
        }
    }

    /// <summary>
    /// The player's windows: 0 open files, 1 playlist, 2 sessions, 3 equalizer, 4 visualizations.
    /// </summary>
    public class SmallFuncButton : SmallButton
    {
        public SmallFuncButton() : base(5)
        {
        }
    }

    /// <summary>
    /// The player itself: 1 maximize, 2 close.
    /// </summary>
    public class SmallControlButton : SmallButton
    {
        public SmallControlButton() : base(3)
        {
        }
    }
}
