/*
 * A WinForms horizontal volume slider that draws a bar and a knob from embedded bitmaps and keeps
 * an integer value between Minimum and Maximum. The constructor loads the images and turns on
 * double-buffered user painting. OnCreateControl wires the mouse handlers and sizes the control to
 * the bar image. The Value setter and the mouse handlers share m_Value and SliderPosition, convert
 * between pixel x and value, repaint, and raise events. OnPaint recomputes the knob position from
 * m_Value on every paint, so the value is the state that outlives a repaint or resize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TransparentTaskBarTool
{
   public class SmallVolumeControl : Control
   {
 
    public delegate void ValueChangedEventHandler(object sender, EventArgs e);
    public delegate void ScrollEventHandler(object sender, EventArgs e);

    
    public SmallVolumeControl()
    {
        
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.DoubleBuffer, true);
      
      
      this.UpdateStyles();
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.BackgroundImage = null;
      BackColor = Color.Transparent;
      
      // Each image is read from a resource embedded in the control's assembly.
      this.SliderIMG = new Bitmap(this.GetType(), "SmallVolumeControl.volbutton_v3.png");
      // DisabledIMG is the same Bitmap object as SliderIMG, so a disabled control shows an
      // identical knob, and Dispose frees it only once.
      this.DisabledIMG = this.SliderIMG;

      this.VolumeBarIMG = new Bitmap(this.GetType(), "SmallVolumeControl.small_volumeoff.png");

      this.VolumeBarOnIMG = new Bitmap(this.GetType(), "SmallVolumeControl.small_volumeon.png");
      
      this.CurrentSliderIMG = SliderIMG;
      
      InitializeComponent();
    }
    
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
        // DisabledIMG and CurrentSliderIMG share SliderIMG.
        SliderIMG.Dispose();
        VolumeBarIMG.Dispose();
        VolumeBarOnIMG.Dispose();
      }

      base.Dispose(disposing);
    }

    ///<summary>
    /// SmallVolumeControl
    ///</summary>

    private void InitializeComponent()
    {
        this.Name = "SmallVolumeControl";
        this.Size = new Size(152,36);
        this.ResumeLayout(false);
    }



     private System.ComponentModel.Container components = null;

     ///<summary>
     /// Necessary when the control is initialized.
     ///</summary>
     protected override void OnCreateControl()
     {
      MouseDown += new MouseEventHandler(slider_MouseDown);
      MouseUp += new MouseEventHandler(slider_MouseUp);
      MouseMove += new MouseEventHandler(slider_MouseMove);

      if (this.VolumeBarIMG != null)
      {
       // The bar is drawn 2 pixels below the top edge.
       this.VolumeBarRect = new System.Drawing.Rectangle(0, 2, VolumeBarIMG.Width, VolumeBarIMG.Height);
      }

      // These values replace the 152x36 size set in InitializeComponent: the width is the bar
      // image plus 3 pixels, and the height is fixed at 13.
      this.Width = this.VolumeBarIMG.Width + 3;
      this.Height = 13;
     }

     [Category("Action")]
     [Description("Event fires when the Value property changes")]
     public event ValueChangedEventHandler ValueChanged;

     [Category("Behavior")]
     [Description("Event fires when the Trackbar position is changed")]
     public event ScrollEventHandler Scroll;

     ///<summary>
     /// raises Scroll
     ///</summary>
     protected virtual void OnScroll()
     {
      // An exception thrown by a subscriber is shown in a message box rather than passed back into
      // the mouse handler that raised the event.
      try
      {
       if (Scroll != null)
       {
        this.Scroll(this, new EventArgs());
       }
      }
      catch (Exception oExp)
      {
       MessageBox.Show("OnScroll Exception: " + oExp.Message);
      }
     }

     ///<summary>
     /// raises ValueChanged
     ///</summary>
     protected virtual void OnValueChanged()
     {
      try
      {
       if (ValueChanged != null)
       {
        this.ValueChanged(this, new EventArgs());
       }
      }
      catch (Exception oExp)
      {
       MessageBox.Show("OnValueChanged Exception: " + oExp.Message);
      }
     }


     ///<summary>
     /// About Slider Point
     ///</summary>
     private Point SliderPosition;

     public int Value
     {
      get
      {
          return m_Value;
      }

      set
      {
       // Out-of-range values are clamped rather than rejected.
       if (value < this.Minimum) 
       {
        m_Value = Minimum;
       }
       else if (value > this.Maximum)
       {
        m_Value = Maximum;    
       }
       else
       {
        m_Value = value;
       }

       // Maps the value to the knob's left x. Example: Width 100, knob 10 wide, value 50 of 0..100
       // gives 90*50/100 = 45, with integer division truncating.
       int position = (Width - CurrentSliderIMG.Width) * (m_Value - Minimum) / (Maximum - Minimum);
       SliderPosition = new Point(position, 0);

       this.Refresh();
       
       // ValueChanged is raised even when the assigned value equals the old one.
       this.OnValueChanged();
      }
     }
     private int m_Value;

     /// <summary>
     /// Minimum has no setter and m_Minimum is never assigned, so the range is always 0..100.
     /// </summary>
     public int Minimum
     {
      get
      {
       return m_Minimum;
      }
     }
     private int m_Minimum;

     public int Maximum
     {
         get
         {
          return m_Maximum;
         }
     }
     private int m_Maximum = 100;

     private Image CurrentSliderIMG;

     private Image VolumeBarIMG;
     private Image VolumeBarOnIMG;
     private Image SliderIMG;
     private Image DisabledIMG;
     private Rectangle VolumeBarRect;
     
     
     
     protected override void OnPaint(PaintEventArgs e)
     {
      Graphics g = e.Graphics;

      using (Brush brush = new SolidBrush(Color.Transparent))
      {                  
       g.FillRectangle(brush, ClientRectangle);
      }
      
      // This is a fallback for when OnCreateControl has not yet set the bar rectangle.
      if (this.VolumeBarRect.Height == 0)
      {
       VolumeBarRect = new Rectangle(0, 2, VolumeBarIMG.Width, VolumeBarIMG.Height);
      }

      g.DrawImage(VolumeBarIMG, VolumeBarRect);

      // The lit part of the bar runs from the bar's left edge to the knob's centre. The source
      // rectangle crops the "on" image from its left, so only that much of it shows over the "off"
      // bar.
      Rectangle ONRect = new Rectangle(VolumeBarRect.X, VolumeBarRect.Y, SliderPosition.X + SliderIMG.Width / 2, VolumeBarRect.Height);
      Rectangle ONSourceRect = new Rectangle(0,0 , ONRect.Width, ONRect.Height);
      g.DrawImage(VolumeBarOnIMG, ONRect,ONSourceRect, GraphicsUnit.Pixel);

      // Recomputing from m_Value keeps the knob in proportion after ResizeRedraw changes Width.
      int position = (Width - CurrentSliderIMG.Width) * (m_Value - Minimum) / (Maximum - Minimum);
      SliderPosition = new Point(position, 0);
 
      Rectangle SliderRect = new Rectangle(SliderPosition, CurrentSliderIMG.Size);
      g.DrawImage(CurrentSliderIMG, SliderRect);
     }

     ///<summary>
     /// Drag and Scroll point
     ///</summary>
     private void slider_MouseDown(object sender, MouseEventArgs e)
     {
      if (e.Button != MouseButtons.Left) 
      {
       return;
      }

      int x = PointToClient(Cursor.Position).X;

      // A drag starts only when the press falls strictly inside the knob's horizontal span.
      // mouseoffset keeps the grab point: with the knob at 40 and a click at 45, the offset is -5,
      // so moving to 60 puts the knob at 55.
      if (x > SliderPosition.X && x < SliderPosition.X + CurrentSliderIMG.Width)
      {
       mousedown = true;
       mouseoffset = SliderPosition.X - x;
      }
     }

     private void slider_MouseMove(object sender, MouseEventArgs e)
     {
      //hand
      int x = PointToClient(Cursor.Position).X;

      // The hand cursor shows while dragging or hovering over the knob.
      if (mousedown || (x > SliderPosition.X && x < SliderPosition.X + CurrentSliderIMG.Width))
      {
       if (Cursor != Cursors.Hand)
       {
        Cursor = Cursors.Hand;
       }
      }
      else
      {
       if (Cursor != Cursors.Default)
       {
        Cursor = Cursors.Default;
       }
      }

      x = PointToClient(Cursor.Position).X + mouseoffset;
      if (mousedown)
      {
       if (x < 0)
        {
         x = 0;
        }
        else if (x > Width - CurrentSliderIMG.Width)
        {
         x = Width - CurrentSliderIMG.Width;
        }

        SliderPosition = new Point(x, SliderPosition.Y);
          // This is the inverse of the setter's mapping: x 45 with range 90 gives 100*45/90 = 50.
          m_Value = ((Maximum - Minimum) * x) / (Width - CurrentSliderIMG.Width) + Minimum;
        
        this.Refresh();

        this.OnScroll();      
        this.OnValueChanged();
      }
     }

     private void slider_MouseUp(object sender, MouseEventArgs e)
     {
      if (e.Button != MouseButtons.Left) 
      {
       return;
      }

      // A release that did not start a drag centres the knob under the cursor. Example: cursor 50,
      // knob 10 wide gives x 45.
      if (!mousedown)
      {
       int x = PointToClient(Cursor.Position).X  - SliderIMG.Width/2;
        if (x < 0)
        {
            x = 0;
        }
        else if (x > Width - CurrentSliderIMG.Width)
        {
            x = Width - CurrentSliderIMG.Width;
        }

        SliderPosition = new Point(x, SliderPosition.Y);
        m_Value = ((Maximum - Minimum) * x) / (Width - CurrentSliderIMG.Width) + Minimum;
        this.Refresh();

        this.OnScroll();      
        this.OnValueChanged();
       }
      else
      {
       // Ending a drag raises no further events, because each move has already raised them.
       mousedown = false;
      }
     }

     private bool mousedown;
     private int mouseoffset;

     ///<summary>
     /// Inside of the disable/enable event
     ///</summary>
     protected override void OnEnabledChanged(EventArgs e)
     {
      if (Enabled) 
      {
       CurrentSliderIMG = SliderIMG;
      }
      else
      {
       // Swaps the knob image; Refresh then redraws it with the new image.
       CurrentSliderIMG = DisabledIMG;
      }
      base.OnEnabledChanged(e);
      this.Refresh();
     }
   }
}
