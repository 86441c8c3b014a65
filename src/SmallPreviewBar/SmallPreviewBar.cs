/*
 * Draws a horizontal bar image with a movable marker whose left edge is placed in proportion to
 * Percent, normally kept from 0 to 100 by the mouse handlers. The images and image attributes are
 * created in OnCreateControl, not the constructor, so setting Percent earlier only stores the
 * value and painting draws nothing until then. Pressing on the marker starts a drag in which every
 * mouse move sets a clamped Percent and raises Scroll. The left-button release then raises
 * ValueChanged once. A release that did not start on the marker jumps the marker so its centre
 * sits under the cursor, then raises ValueChanged. Setting Percent from code repaints but raises
 * neither event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Timers;

namespace TransparentTaskBarTool.SmallPreviewBar
{
    public class SmallPreviewBar : System.Windows.Forms.UserControl
    {
        #region Fields

        // Nested Types

       // Delegates

        /// <summary>
        /// scrolling event delegate
        /// </summary>
        public delegate void ScrollEventHandler(float percent);

        /// <summary>
        /// value changed delegate
        /// </summary>
        public delegate void ValueChangedEventHandler(float percent);

        // Properties

        /// <summary>
        /// gets or sets whether this control is being scrolled by end viewer
        /// </summary>
        public bool Scrolling;

        // Declarations

        private System.ComponentModel.Container components;
        private Image imgBar;
        private Image imgMarker;

        /// <summary>
        /// iaDefault wraps an identity ColorMatrix, so both images are drawn with their own colours
        /// and alpha.
        /// </summary>
        protected ImageAttributes iaDefault;
        protected ImageAttributes iaNormal;
        protected ColorMatrix cmDefault;
        protected ColorMatrix cmNormal;

        // Events
        private ValueChangedEventHandler valueChangedHandler;
        private ScrollEventHandler scrollHandler;

        /// <summary>
        /// Both rectangles are in client coordinates; BarRect is fixed at creation, while
        /// MarkerRect is rebuilt on every Percent change.
        /// </summary>
        private Rectangle BarRect;
        private Rectangle MarkerRect;
        private float m_Percent;
        /// <summary>
        /// mousedown is true only between a left press inside the marker's horizontal span and the
        /// next left release; mouseoffset is the marker's left edge minus the press X, so it is
        /// zero or negative.
        /// </summary>
        private bool mousedown;
        private int mouseoffset;
        #endregion

        #region Constructors & Destructors
        public SmallPreviewBar()
        {
            // UserPaint with AllPaintingInWmPaint and DoubleBuffer lets the Refresh on every drag
            // step paint off-screen, so the bar does not flicker.
            this.SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer,
                true);
            this.UpdateStyles();

            // New Flag for Transparent Backcolor
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackgroundImage = null;
            BackColor = Color.Transparent;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The images exist only once the control has been created.
                imgBar?.Dispose();
                imgMarker?.Dispose();
                iaDefault?.Dispose();
                iaNormal?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        
        #region Methods

        #region Declarations

        #region [Private][InitializeComponent][GUI Code Generator]

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // SmallPreviewBar
            // 
            this.Name = "SmallPreviewBar";
            this.Size = new System.Drawing.Size(51, 13);
        }
        #endregion
        #endregion
        
        #region Events

        // Event declarations

        // value changed
        public event ValueChangedEventHandler ValueChanged
        {
            // Each event stores one multicast delegate in a private field; adding the same handler
            // twice makes it run twice, and removing the last handler leaves the field null.
            add
            {
                valueChangedHandler = (ValueChangedEventHandler)Delegate.Combine(valueChangedHandler, value);
            }

            remove
            {
                valueChangedHandler = (ValueChangedEventHandler)Delegate.Remove(valueChangedHandler, value);
            }
        }

        // scrolling
        public event ScrollEventHandler Scroll
        {
            add
            {
                scrollHandler = (ScrollEventHandler)Delegate.Combine(scrollHandler, value);
            }

            remove
            {
                scrollHandler = (ScrollEventHandler)Delegate.Remove(scrollHandler, value);
            }

        }

        // Event delegate

        // value changed
        protected virtual void OnValueChanged()
        {
            // Passes the current Percent, which on a mouse release has already been clamped to 0
            // to 100.
            if (valueChangedHandler != null)
            {
                valueChangedHandler(this.Percent);
            }
        }

        // scrolling
        protected virtual void OnScroll()
        {
            if (scrollHandler != null)
            {
                scrollHandler(this.Percent);
            }
        }

        #endregion
        
        #region [Protected][OnCreateControl]
        // Must create our own... images are not allocated at construction time
        protected override void OnCreateControl()
        {
            // Images...
            imgBar = new Bitmap(this.GetType(), "pbar_v3.png");
            imgMarker = new Bitmap(this.GetType(), "pbar_button_v3.png");

            // Image Attributes...
            cmDefault = new ColorMatrix();

            iaDefault = new ImageAttributes();
            iaDefault.SetColorMatrix(
                cmDefault,
                ColorMatrixFlag.Default,
                ColorAdjustType.Bitmap);

            // Semi-transparent:
            cmNormal = new ColorMatrix();
            // Matrix33 scales each pixel's alpha, so images drawn with iaNormal come out at 70%
            // opacity.
            cmNormal.Matrix33 = 0.7f;

            iaNormal = new ImageAttributes();
            iaNormal.SetColorMatrix(
                cmNormal,
                ColorMatrixFlag.Default,
                ColorAdjustType.Bitmap);

            // Regions
            BarRect = new Rectangle(
                0,
                this.Height / 2 - imgBar.Height / 2,
                imgBar.Width,
                imgBar.Height);

            // Must run after the images load, because it needs their widths; it also places the
            // marker for any Percent assigned before the control was created.
            CalculateMarkerPos();

            // UserControl raises Load from here.
            base.OnCreateControl();
        }
        #endregion

        #region [Public][Percent][value position]
        /// <summary>
        /// gets or sets the marker position in percent
        /// </summary>
        public float Percent
        {
            get
            {
                return m_Percent;
            }
            set
            {
                // The setter does not clamp, so a value outside 0 to 100 puts the marker outside
                // the bar; only the mouse handlers limit the range.
                m_Percent = value;

                CalculateMarkerPos();

                // Refresh repaints at once rather than waiting for the next paint cycle.
                this.Refresh();
            }
        }
        #endregion

        #region [Private][CalculateMarkerPos][Calculate new marker position]
        /// <summary>
        /// calculates the new marker position
        /// </summary>
        private void CalculateMarkerPos()
        {
            if (imgMarker != null)
            {
                // The marker travels the bar width minus its own width, so its right edge stops at
                // the bar's end; for a 51-pixel bar and an 11-pixel marker, Percent 50 gives 0.5 *
                // 40 = 20, and Convert.ToInt32 rounds halves to even.
                int markerX = Convert.ToInt32((m_Percent / 100) * (imgBar.Width -
                    imgMarker.Width));
                // The marker sits at the top of the control, while the bar is centred vertically,
                // so a marker taller than the bar overlaps it evenly only when heights match the
                // control.
                MarkerRect = new Rectangle(markerX, 0, imgMarker.Width, imgMarker.Height);
            }
        }
        #endregion

        #region [Protected][OnPaint][GUI Code Generator][getdrawing code]
        /// <summary>
        /// paint method
        /// </summary>
        /// <param name="e">drawing info</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Skips drawing until OnCreateControl has loaded the images.
            if (imgBar != null)
            {
                // Image
                e.Graphics.DrawImage(
                    imgBar,
                    BarRect,
                    0,
                    0,
                    imgBar.Width,
                    imgBar.Height,
                    GraphicsUnit.Pixel,
                    iaDefault);

                e.Graphics.DrawImage(
                    imgMarker,
                    MarkerRect,
                    0,
                    0,
                    imgMarker.Width,
                    imgMarker.Height,
                    GraphicsUnit.Pixel,
                    iaDefault);
            }
        }
        #endregion

        #region MouseUp...

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // No drag in progress, so this is a click that centres the marker on the cursor.
            if (!mousedown)
            {
                // Click
                int x = this.PointToClient(Cursor.Position).X - imgMarker.Width / 2;
                // Integer division truncates toward zero; with a 51-pixel bar and 11-pixel marker,
                // a cursor at X 25 gives x = 20 and 100 * 20 / 40 = 50, while X 2 gives -300 / 40
                // = -7, clamped to 0.
                int newPosition = 100 * x / (imgBar.Width - imgMarker.Width);
                if (newPosition < 0)
                {
                    Percent = 0;
                }
                else if (newPosition > 100)
                {
                    Percent = 100;
                }
                else
                {
                    Percent = newPosition;
                }
            }
            else
            {
                mousedown = false;
            }

            Scrolling = false;

            // Raised on every left release, both after a click and at the end of a drag, so
            // listeners see one final value per gesture.
            OnValueChanged();

            base.OnMouseUp(e);
        }
        #endregion

        #region MouseDown...
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            int x = this.PointToClient(Cursor.Position).X;
            // The edges are exclusive, so a press exactly on the marker's left or right boundary
            // counts as a click, not a drag.
            if (x > MarkerRect.X && x < MarkerRect.X + imgMarker.Width)
            {
                mousedown = true;

                // Keeping the grab offset stops the marker from jumping so its left edge snaps to
                // the cursor when dragging begins.
                mouseoffset = MarkerRect.X - x;
            }

            base.OnMouseDown(e);
        }
        #endregion

        #region MouseMove...
        protected override void OnMouseMove(MouseEventArgs e)
        {
            int x = this.PointToClient(Cursor.Position).X;
            // The hand cursor shows while hovering the marker and for the whole drag, even when
            // the pointer leaves the marker.
            if (mousedown || (x > MarkerRect.X && x < MarkerRect.X + imgMarker.Width))
            {
                if (Cursor != System.Windows.Forms.Cursors.Hand)
                {
                    Cursor = System.Windows.Forms.Cursors.Hand;
                }
            }
            else
            {
                if (Cursor != System.Windows.Forms.Cursors.Default)
                {
                    Cursor = System.Windows.Forms.Cursors.Default;
                }
            }

            // x becomes the marker's new left edge; with a press at X 25 on a marker at 20 the
            // offset is -5, so moving to X 35 gives x = 30 and, over a 40-pixel span, Percent 75.
            x = this.PointToClient(Cursor.Position).X + mouseoffset;
            if (mousedown)
            {
                int newPosition = 100 * x / (imgBar.Width - imgMarker.Width);
                if (newPosition < 0)
                {
                    Percent = 0;
                }
                else if (newPosition > 100)
                {
                    Percent = 100;
                }
                else
                {
                    Percent = newPosition;
                }

                // Scroll fires on every move during a drag, so listeners that act on each step
                // receive many calls, while ValueChanged waits for the release.
                Scrolling = true;
                OnScroll();
            }

            base.OnMouseMove(e);
        }
        #endregion
        #endregion
    }
}
