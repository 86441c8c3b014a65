using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TransparentTaskBarTool
{
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Timers;

    using TransparentTaskBarTool.SmallPreviewBar;

    /// <summary>
    /// This GUID is the COM class identity that the shell registers the band under. Changing it
    /// makes the shell treat this as a different band.
    /// </summary>
    [System.Runtime.InteropServices.Guid("7B0EC9D2-835A-44d8-8377-39CDF6A391F5")]
    [BandObject(
        "Transparent TaskBar Tool", 
        BandObjectStyle.Horizontal | BandObjectStyle.TaskbarToolBar, 
        HelpText = "Transparent TaskBar Tool extension to Transparent products.")]
    public class BWMToolBand : BandObject
    {
        #region Fields

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Play, Resume and Pause messages set this to true, and Stop sets it to false.
        /// btnPlay_Click reads it to choose between sending Play and sending Pause/Resume.
        /// </summary>
        private bool Playing;
        /// <summary>
        /// True only while WM_TimelineChange applies a position received from the player.
        /// smallPreviewBar1_ValueChanged checks it before sending a position.
        /// </summary>
        private bool SettingPreviewFromMain;
        private TransparentTaskBarTool.SmallPreviewBar.SmallPreviewBar smallPreviewBar1;
        private SmallFuncButton btnEqualizer;
        private SmallFuncButton btnSessions;
        private SmallFuncButton btnPlaylist;
        private SmallControlButton btnClose;
        private SmallControlButton btnMaximize;
        private SmallFuncButton btnOpenFiles;
        private SmallOpenButton btnForward;
        private SmallOpenButton btnBack;
        private SmallOpenButton btnStop;
        private SmallPlayButton btnPlay;
        private Image BackIMG;
        private MarqueeProgressBar marqueeProgressBar1;            
        private WindowsMessaging WM;   
        private System.Timers.Timer timer1;
        private SmallVolumeControl trkVolume;
        private ToolTip toolTip1;
        private SmallFuncButton btnOpenVis;

        #endregion

        #region Constructors & Destructors

        public BWMToolBand()
        {
           WM = new WindowsMessaging();
           WM.Control += new WindowsMessaging.ControlEventHandler(this.WM_Control);
           WM.Play += new WindowsMessaging.PlayEventHandler(this.WM_Play);
           WM.TimelineChange += new WindowsMessaging.TimelineChangeEventHandler(this.WM_TimelineChange);
           WM.VolumeChange += new WindowsMessaging.VolumeChangeEventHandler(this.WM_VolumeChange);
           WM.TextChange += new WindowsMessaging.TextChangeEventHandler(this.WM_TextChange);
           // The bitmap is read from a manifest resource named relative to this type's namespace.
           // If the name does not match, the Bitmap constructor throws.
           BackIMG = new Bitmap(this.GetType(), "resources.tbar_bg_v3.png");

            // UI Initialization
            InitializeComponent();

            // mouse in/out event
           marqueeProgressBar1.MouseEnter += new EventHandler(this.marqueeProgressBar1_MouseEnter);

           // volume ui value changed event
           trkVolume.ValueChanged += new SmallVolumeControl.ValueChangedEventHandler(this.trkVolume_ValueChanged);

           // preview bar ui value changed event
           smallPreviewBar1.ValueChanged += new TransparentTaskBarTool.SmallPreviewBar.SmallPreviewBar.ValueChangedEventHandler(this.smallPreviewBar1_ValueChanged);

           // Play default text
           marqueeProgressBar1.SetText("- No songs loaded -");

             // set status of marquee from setting
            if (!settings.ShowMarquee)
           {
              // When the setting is off, the marquee starts hidden. The context menu toggle later
              // sets Visible from the same setting.
              marqueeProgressBar1.Visible = false;
           }
        }

        /// <summary> 
        /// Dispose any used resources.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                this.timer1.Dispose();
                this.BackIMG.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Methods

        #region [Private][InitializeComponent][GUI Code Generator]

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.smallPreviewBar1 = new TransparentTaskBarTool.SmallPreviewBar.SmallPreviewBar();
            this.btnEqualizer = new SmallFuncButton();
            this.btnSessions = new SmallFuncButton();
            this.btnPlaylist = new SmallFuncButton();
            this.btnClose = new SmallControlButton();
            this.btnMaximize = new SmallControlButton();
            this.btnOpenFiles = new SmallFuncButton();
            this.btnForward = new SmallOpenButton();
            this.btnBack = new SmallOpenButton();
            this.btnStop = new SmallOpenButton();
            this.btnPlay = new SmallPlayButton();
            this.marqueeProgressBar1 = new MarqueeProgressBar();
            this.trkVolume = new SmallVolumeControl();
            this.timer1 = new System.Timers.Timer();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnOpenVis = new SmallFuncButton();
            ((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();
            this.SuspendLayout();
            // 
            // smallPreviewBar1
            // 
            this.smallPreviewBar1.BackColor = System.Drawing.Color.Transparent;
            this.smallPreviewBar1.Cursor = System.Windows.Forms.Cursors.Default;
            this.smallPreviewBar1.Location = new System.Drawing.Point(90, 10);
            this.smallPreviewBar1.Name = "smallPreviewBar1";
            this.smallPreviewBar1.Percent = 0F;
            this.smallPreviewBar1.Size = new System.Drawing.Size(51, 13);
            this.smallPreviewBar1.TabIndex = 26;
            // 
            // btnEqualizer
            // 
            this.btnEqualizer.BackColor = System.Drawing.Color.Transparent;
            this.btnEqualizer.ButtonType = 3;
            this.btnEqualizer.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnEqualizer.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnEqualizer.IsDefault = false;
            this.btnEqualizer.Location = new System.Drawing.Point(137, 1);
            this.btnEqualizer.Name = "btnEqualizer";
            this.btnEqualizer.Playing = false;
            this.btnEqualizer.TabIndex = 24;
            this.toolTip1.SetToolTip(this.btnEqualizer, "Show Equalizer");
            this.btnEqualizer.Click += new System.EventHandler(this.btnEqualizer_Click);
            // 
            // btnSessions
            // 
            this.btnSessions.BackColor = System.Drawing.Color.Transparent;
            this.btnSessions.ButtonType = 2;
            this.btnSessions.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnSessions.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnSessions.IsDefault = false;
            this.btnSessions.Location = new System.Drawing.Point(117, 1);
            this.btnSessions.Name = "btnSessions";
            this.btnSessions.Playing = false;
            this.btnSessions.TabIndex = 23;
            this.toolTip1.SetToolTip(this.btnSessions, "Show Session");
            this.btnSessions.Click += new System.EventHandler(this.btnSessions_Click);
            // 
            // btnPlaylist
            // 
            this.btnPlaylist.BackColor = System.Drawing.Color.Transparent;
            this.btnPlaylist.ButtonType = 1;
            this.btnPlaylist.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlaylist.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnPlaylist.IsDefault = false;
            this.btnPlaylist.Location = new System.Drawing.Point(107, 1);
            this.btnPlaylist.Name = "btnPlaylist";
            this.btnPlaylist.Playing = false;
            this.btnPlaylist.TabIndex = 22;
            this.toolTip1.SetToolTip(this.btnPlaylist, "Show Playlist");
            this.btnPlaylist.Click += new System.EventHandler(this.btnPlaylist_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.ButtonType = 2;
            this.btnClose.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnClose.IsDefault = false;
            this.btnClose.Location = new System.Drawing.Point(161, 0);
            this.btnClose.Name = "btnClose";
            this.btnClose.Playing = false;
            this.btnClose.TabIndex = 21;
            this.toolTip1.SetToolTip(this.btnClose, "Close");
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnMaximize
            // 
            this.btnMaximize.BackColor = System.Drawing.Color.Transparent;
            this.btnMaximize.ButtonType = 1;
            this.btnMaximize.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnMaximize.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnMaximize.IsDefault = false;
            this.btnMaximize.Location = new System.Drawing.Point(151, 0);
            this.btnMaximize.Name = "btnMaximize";
            this.btnMaximize.Playing = false;
            this.btnMaximize.TabIndex = 20;
            this.toolTip1.SetToolTip(this.btnMaximize, "Restore Main Player");
            this.btnMaximize.Click += new System.EventHandler(this.btnMaximize_Click);
            // 
            // btnOpenFiles
            // 
            this.btnOpenFiles.BackColor = System.Drawing.Color.Transparent;
            this.btnOpenFiles.ButtonType = 0;
            this.btnOpenFiles.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnOpenFiles.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnOpenFiles.IsDefault = false;
            this.btnOpenFiles.Location = new System.Drawing.Point(96, 1);
            this.btnOpenFiles.Name = "btnOpenFiles";
            this.btnOpenFiles.Playing = false;
            this.btnOpenFiles.TabIndex = 18;
            this.toolTip1.SetToolTip(this.btnOpenFiles, "Open Files...");
            this.btnOpenFiles.Click += new System.EventHandler(this.btnOpenFiles_Click);
            // 
            // btnForward
            // 
            this.btnForward.BackColor = System.Drawing.Color.Transparent;
            this.btnForward.ButtonType = 3;
            this.btnForward.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnForward.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnForward.IsDefault = false;
            this.btnForward.Location = new System.Drawing.Point(66, 4);
            this.btnForward.Name = "btnForward";
            this.btnForward.Playing = false;
            this.btnForward.TabIndex = 17;
            this.toolTip1.SetToolTip(this.btnForward, "Next");
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            // 
            // btnBack
            // 
            this.btnBack.BackColor = System.Drawing.Color.Transparent;
            this.btnBack.ButtonType = 2;
            this.btnBack.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnBack.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnBack.IsDefault = false;
            this.btnBack.Location = new System.Drawing.Point(48, 4);
            this.btnBack.Name = "btnBack";
            this.btnBack.Playing = false;
            this.btnBack.TabIndex = 16;
            this.toolTip1.SetToolTip(this.btnBack, "Previous");
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnStop
            // 
            this.btnStop.BackColor = System.Drawing.Color.Transparent;
            this.btnStop.ButtonType = 1;
            this.btnStop.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnStop.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnStop.IsDefault = false;
            this.btnStop.Location = new System.Drawing.Point(24, 4);
            this.btnStop.Name = "btnStop";
            this.btnStop.Playing = false;
            this.btnStop.TabIndex = 15;
            this.toolTip1.SetToolTip(this.btnStop, "Stop");
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnPlay
            // 
            this.btnPlay.BackColor = System.Drawing.Color.Transparent;
            this.btnPlay.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlay.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnPlay.IsDefault = false;
            this.btnPlay.Location = new System.Drawing.Point(6, 4);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Playing = false;
            this.btnPlay.TabIndex = 14;
            this.toolTip1.SetToolTip(this.btnPlay, "Play/Pause");
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // marqueeProgressBar1
            // 
            this.marqueeProgressBar1.BackColor = System.Drawing.Color.Transparent;
            this.marqueeProgressBar1.Location = new System.Drawing.Point(1, 1);
            this.marqueeProgressBar1.Name = "marqueeProgressBar1";
            this.marqueeProgressBar1.Percent = 0F;
            this.marqueeProgressBar1.Size = new System.Drawing.Size(168, 23);
            this.marqueeProgressBar1.TabIndex = 27;
            // 
            // trkVolume
            // 
            this.trkVolume.BackColor = System.Drawing.Color.Transparent;
            this.trkVolume.Location = new System.Drawing.Point(144, 10);
            this.trkVolume.Name = "trkVolume";
            this.trkVolume.Size = new System.Drawing.Size(26, 13);
            this.trkVolume.TabIndex = 0;
            this.toolTip1.SetToolTip(this.trkVolume, "Volume");
            this.trkVolume.Value = 0;
            // 
            // timer1
            // 
            this.timer1.Interval = 250;
            this.timer1.SynchronizingObject = this;
            this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
            // 
            // btnOpenVis
            // 
            this.btnOpenVis.BackColor = System.Drawing.Color.Transparent;
            this.btnOpenVis.ButtonType = 4;
            this.btnOpenVis.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnOpenVis.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnOpenVis.IsDefault = false;
            this.btnOpenVis.Location = new System.Drawing.Point(127, 1);
            this.btnOpenVis.Name = "btnOpenVis";
            this.btnOpenVis.Playing = false;
            this.btnOpenVis.TabIndex = 28;
            this.toolTip1.SetToolTip(this.btnOpenVis, "Show Visualizations");
            this.btnOpenVis.Click += new System.EventHandler(this.btnOpenVis_Click);
            // 
            // BWMToolBand
            // 
            this.Controls.Add(this.marqueeProgressBar1);
            this.Controls.Add(this.btnOpenVis);
            this.Controls.Add(this.trkVolume);
            this.Controls.Add(this.smallPreviewBar1);
            this.Controls.Add(this.btnEqualizer);
            this.Controls.Add(this.btnSessions);
            this.Controls.Add(this.btnPlaylist);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMaximize);
            this.Controls.Add(this.btnOpenFiles);
            this.Controls.Add(this.btnForward);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnPlay);
            this.MinSize = new System.Drawing.Size(174, 25);
            this.Name = "BWMToolBand";
            this.Size = new System.Drawing.Size(170, 25);
            this.Title = "";
            ((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region[Public][ShowDW]

        /// <summary>
        /// When this explorer band is shown or hidden, 
        /// we notify Winamp to toggle it's bwm toolbar
        /// </summary>
        /// <param name="fShow"></param>
        public override void ShowDW(bool fShow)
        {
            // call base class
            base.ShowDW(fShow);

            // if the main program is open, send a notification message to the winamp plugin
            if (WM.IsMainProgramOpen())
            {
                // This is sent only when the player is already running, so showing the band never
                // launches it.
                WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.ToolBarShow);
            }            
        }
        #endregion

        #region [Protected][PAINT]
        //Windows -messages: WM_ERASEBKGND and WM_PAINT goes
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // tell shell to paint our background
            RECT rc = new RECT(pevent.ClipRectangle);
            // The parent's themed background is drawn only on Windows NT version 5.1. On other
            // versions nothing is drawn here, and OnPaint's bitmap covers the area.
            if ((Environment.OSVersion.Platform == PlatformID.Win32NT) &&
                (Environment.OSVersion.Version.Major == 5) &&
                (Environment.OSVersion.Version.Minor == 1))
            {
                nint hdc = pevent.Graphics.GetHdc();
                // This paints the parent's themed background into the rectangle being repainted.
                DrawThemeParentBackground(this.Handle, hdc, ref rc);
                // The HDC must be released before the Graphics is used again. GDI+ drawing calls
                // on it fail while the handle is held.
                pevent.Graphics.ReleaseHdc(hdc);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws background
            e.Graphics.DrawImage(BackIMG, 0, 0);
            // The base call comes after the bitmap, so Paint subscribers draw on top of it.
            base.OnPaint(e);
        }
        #endregion

        #region [Private][WM_Control][ControlMessageValues]
        /// <summary>
        /// handles control messages from the winamp plugin
        /// </summary>
        /// <param name="contvalue">control message constant</param>
        private void WM_Control(int contvalue)
       {
          // Values with no matching case leave the switch without any effect.
          ControlMessageValues cm = (ControlMessageValues)contvalue;

          switch(cm)
          {
             // Closing the player and restoring the player both stop the marquee and take the
             // toolbar away.
             case ControlMessageValues.CloseProgram:
                marqueeProgressBar1.StopAll();
                this.HideToolBar();
                break;

             case ControlMessageValues.Maximize:
                marqueeProgressBar1.StopAll();
                this.HideToolBar();
                break;

             // The player asks for the toolbar, for example after its own window was minimized to
             // it.
             case ControlMessageValues.ToolBarShow:
                ShowThisToolbar();
                break;
          }
       }

        /// <summary>
        /// Shows the toolbar
        /// </summary>
        private void ShowThisToolbar()
       {
             // start marquee if it's enabled
            if (settings.ShowMarquee)
            {
                // The marquee starts only when it is enabled. ShowToolBar runs either way.
                marqueeProgressBar1.Start();
            }

            // show the toolbar
            ShowToolBar();
       }
        /// <summary>
        /// timer shows the marquee again once the mouse has left the toolbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on the UI thread because timer1.SynchronizingObject is this control.
            // Cursor.Position is in screen coordinates, so it is converted before testing against
            // ClientRectangle.
            Point coord = PointToClient(Cursor.Position);

            // if mouse is not within the toolbar, turn off timer and show marquee
            if (!ClientRectangle.Contains(coord))
            {
                // Polling stops once the cursor has left the band. The next MouseEnter on the
                // marquee re-arms it.
                timer1.Enabled = false;
                marqueeProgressBar1.Visible = true;
            }
        }

        /// <summary>
        /// hides the marquee while the mouse is over the toolbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void marqueeProgressBar1_MouseEnter(object sender, System.EventArgs e)
        {
            // The marquee covers the whole band (168x23 at 1,1) and hides the buttons. Hiding it
            // on entry exposes them, and the 250 ms timer restores it after the cursor leaves.
            timer1.Enabled = true;
            marqueeProgressBar1.Visible = false;
        }

        /// <summary>
        /// Close button clicked; close main program and marquee
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            CloseProgram();
        }
        /// <summary>
        /// closes the main program
        /// </summary>
        private void CloseProgram()
        {
            // take care of UI
            marqueeProgressBar1.StopAll();

            // ask main program to close itself if it's open
            if (WM.IsMainProgramOpen())
            {
                // Close is sent only if the player is running. The toolbar is hidden either way.
                WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.CloseProgram);
            }
            this.HideToolBar();
        }

        /// <summary>
        /// Maximize button clicked; close program, tell main plugin to show itself, and close marquee
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMaximize_Click(object sender, System.EventArgs e)
        {
            MaximizePlayer();
        }

        /// <summary>
        /// Maximizes playe
        /// </summary>
        private void MaximizePlayer()
        {
            marqueeProgressBar1.StopAll();

            // open the program if it isn't running, impose recover if it is
            bool result = WM.IsMainProgramOpen();

            // If the player is not running, it is launched first.
            if (!result)
            {
                result = WM.OpenMainProgram();
            }

            // Maximize is sent only when the player was already running or the launch reported
            // success.
            if (result)
            {
                WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.Maximize);
            }

            // The toolbar is hidden even when the launch failed.
            this.HideToolBar();
        }

        /// <summary>
        /// Stop button clicked; stop playback and marquee
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStop_Click(object sender, System.EventArgs e)
        {
            // tell main program to stop playing
            WM.SendMessage(WM.MSG_PLAYVALUE_ID, (int)PlayMessageValues.Stop);

            // take care of UI
            marqueeProgressBar1.Stop();
            // The progress display resets locally, and btnPlay is updated without waiting for the
            // player's own Stop message.
            marqueeProgressBar1.Percent = 0;

            // update UI
            btnPlay.Playing = false;
        }

        /// <summary>
        /// play button clicked; perform appropriate operation, take care of UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_Click(object sender, System.EventArgs e)
        {
            // not already playing playing; play button pressed
            if ((!this.Playing) && (btnPlay.Playing) && (!btnPlay.Paused))
            {
                // Play is sent only when no play state has been received (Playing is false) and
                // the button reports playing but not paused.
                WM.SendMessage(WM.MSG_PLAYVALUE_ID, (int)PlayMessageValues.Play);
                marqueeProgressBar1.Start();
            }

            // currently playing and play button pressed; pause player
            else if (btnPlay.Paused)
            {
                // Pause is sent whenever the button reports paused, whatever Playing holds.
                WM.SendMessage(WM.MSG_PLAYVALUE_ID, (int)PlayMessageValues.Pause);
                marqueeProgressBar1.Paused = true;
            }

            // currently paused and play button pressed; resume playing
            else
            {
                // Every other combination sends Resume, including Playing true with the button not
                // paused.
                WM.SendMessage(WM.MSG_PLAYVALUE_ID, (int)PlayMessageValues.Resume);
                marqueeProgressBar1.Paused = false;
            }
        }

        /// <summary>
        /// forward button clicked; forward track and marquee
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnForward_Click(object sender, System.EventArgs e)
        {
            // skip to next track
            WM.SendMessage(WM.MSG_PLAYVALUE_ID, (int)PlayMessageValues.Next);
        }

        /// <summary>
        /// Back button clicked; go to the last track and display marquee
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, System.EventArgs e)
        {
            // go back to last track
            WM.SendMessage(WM.MSG_PLAYVALUE_ID, (int)PlayMessageValues.Previous);
        }

        /// <summary>
        /// volume control changed; send the new volume to the main program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trkVolume_ValueChanged(object sender, System.EventArgs e)
        {
            // set volume
            WM.SendMessage(WM.MSG_VOLCHANGE_ID, trkVolume.Value);
        }

        /// <summary>
        /// Tells the winamp player that the user is scrolling the preview bar
        /// </summary>
        /// <param name="percent"></param>
        void smallPreviewBar1_ValueChanged(float percent)
        {
            // scrolled so set time on main app, set on this app and update progress bars
            if (!this.SettingPreviewFromMain)
            {
                // Percent is 0–100. Convert.ToInt32 rounds halves to even, so 42.5 is sent as 42
                // and 43.5 as 44.
                WM.SendMessage(WM.MSG_TIMELINE_ID, Convert.ToInt32(smallPreviewBar1.Percent));

                // update other controls
                marqueeProgressBar1.Percent = smallPreviewBar1.Percent;
            }

            // otherwise, if the main player is setting it's value, just ignore
        }

        /// <summary>
        /// Open Files Button Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpenFiles_Click(object sender, System.EventArgs e)
        {
            this.OpenFiles();
        }

        /// <summary>
        /// Open Files
        /// </summary>
        private void OpenFiles()
        {
            WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.OpenSoundFiles);
        }

        /// <summary>
        /// Tells the main player to show the dialig to open a URL.
        /// </summary>
        private void OpenURL() 
        {
            WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.OpenURL);
        }

        /// <summary>
        /// user clicked on Equalizer button; show equalizer dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEqualizer_Click(object sender, System.EventArgs e)
        {
            ShowEqualizer();
        }

        /// <summary>
        /// user clicked Equalizer button; show equalizer dialog
        /// </summary>
        private void ShowEqualizer()
        {
            WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.ShowEqualizer);
        }

        /// <summary>
        /// user clicked playlist button; show playlist dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlaylist_Click(object sender, System.EventArgs e)
        {
            ShowPlaylist();
        }

        /// <summary>
        /// user clicked playlist button; show playlist dialog
        /// </summary>
        private void ShowPlaylist()
        {
            WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.ShowPlaylist);
        }

        /// <summary>
        /// user clicked sessions button; show session dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSessions_Click(object sender, System.EventArgs e)
        {
            ShowSessions();
        }

        /// <summary>
        /// user clicked sessions button; show session dialog
        /// </summary>
        private void ShowSessions()
        {
            WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.ShowSessions);
        }

        /// <summary>
        /// user clicked editor button; show editor dialog
        /// </summary>
        private void ShowEditor()
        {
            WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.ShowEditor);
        }

        /// <summary>
        /// winamp send a play message
        /// </summary>
        /// <param name="playvalue"></param>
        private void WM_Play(int playvalue)
        {
            // Values with no case skip straight to the refresh below.
            PlayMessageValues pm = (PlayMessageValues)playvalue;

            switch (pm)
            {
                case PlayMessageValues.Play:
                case PlayMessageValues.Resume:

                    Playing = true;
                    btnPlay.Playing = true;
                    btnPlay.Paused = false;

                    if (settings.ShowMarquee)
                    {
                        // The marquee starts only if it is enabled. The pause state is cleared in
                        // either case.
                        marqueeProgressBar1.Start();
                    }

                    marqueeProgressBar1.Paused = false;
                    break;

                case PlayMessageValues.Pause:
                    // Pause keeps Playing true, so the next click goes to the Pause/Resume
                    // branches rather than Play.
                    Playing = true;
                    btnPlay.Paused = true;
                    btnPlay.Playing = true;

                    marqueeProgressBar1.Paused = true;

                    if (settings.ShowMarquee)
                    {
                        marqueeProgressBar1.Start();
                    }

                    // Paused is set again after Start, so the marquee ends up paused whatever
                    // Start does to that state.
                    marqueeProgressBar1.Paused = true;
                    break;

                case PlayMessageValues.Stop:
                    Playing = false;
                    btnPlay.Playing = false;
                    btnPlay.Paused = false;

                    if (settings.ShowMarquee)
                    {
                        // With the marquee enabled, only its scrolling stops. Otherwise StopAll is
                        // used.
                        marqueeProgressBar1.Stop();
                    }
                    else
                    {
                        marqueeProgressBar1.StopAll();
                    }
                    break;
            }

            // refresh the view after playmessasgevalue
            btnPlay.Refresh();
        }

        /// <summary>
        /// winamp sent a timeline change message
        /// </summary>
        /// <param name="newtime">position</param>
        private void WM_TimelineChange(int newtime)
        {
            // set indicator that it's being set from the main program to avoid infinite
            // message loop
            SettingPreviewFromMain = true;

            // set session timeline
            smallPreviewBar1.Percent = newtime;

            // update other controls
            marqueeProgressBar1.Percent = newtime;

            // reset indicator
            SettingPreviewFromMain = false;
        }

        /// <summary>
        /// winamp sent a volume change message
        /// </summary>
        /// <param name="newvolume"></param>
        private void WM_VolumeChange(int newvolume)
        {
            // set the ui
            trkVolume.Value = newvolume;
        }

        /// <summary>
        /// winamp sent a text change message; set marquee and start marquee
        /// </summary>
        /// <param name="newtext"></param>
        private void WM_TextChange(string newtext)
        {
            // The text is stored even when the marquee is disabled, so re-enabling it shows the
            // latest track.
            marqueeProgressBar1.SetText(newtext);

            // start marquee if it's enabled
            if (settings.ShowMarquee)
            {
                marqueeProgressBar1.Start();
            }
        }

        /// <summary>
        /// Starts marquee
        /// </summary>
        public void StartMarquee()
        {
            marqueeProgressBar1.Start();
        }

        /// <summary>
        /// Stop marquee
        /// </summary>
        public void StopMarquee()
        {
            marqueeProgressBar1.StopAll();
        }

        /// <summary>
        /// handles context menu events
        /// </summary>
        /// <param name="pInvokeCmdInfoStruct">info structure</param>
        /// <returns>result</returns>
        public override int InvokeCommand(nint pInvokeCmdInfoStruct)
        {
            try
            {
                // translate pointer into struct
                INVOKECOMMANDINFO invoke = 
                    (INVOKECOMMANDINFO)Marshal.PtrToStructure(pInvokeCmdInfoStruct, typeof(INVOKECOMMANDINFO));

                // verb carries the offset from idCmdFirst that QueryContextMenu assigned, not the
                // position in the menu. For example, "Open URL..." was added as cmd + 7 and
                // arrives here as 7.
                switch (invoke.verb)
                {
                    case 0: OpenFiles(); break;     // open sound files
                    // The flipped setting also changes the label that the next QueryContextMenu
                    // builds for offset 1.
                    case 1:                         // turn marquee on/off

                        // toggle property
                        settings.ShowMarquee = !settings.ShowMarquee;

                        // notify UI
                        marqueeProgressBar1.Visible = settings.ShowMarquee;

                        // update UI
                        if (settings.ShowMarquee)
                        {
                            this.StartMarquee();
                        }
                        else
                        {
                            this.StopMarquee();
                        }

                        break;

                    case 2: ShowPlaylist(); break;  // show playlist
                    case 3: ShowEqualizer(); break; // show equalizer
                    case 4: ShowEditor(); break;    // show editor
                    case 5: MaximizePlayer(); break;// show main program
                    case 6: CloseProgram(); break;  // close main program
                    case 7: OpenURL(); break;       // open a URL
                    case 8: ShowVis(); break;       // Open Visualizations window
                }
            }
            catch (Exception)
            { }

            // needs to return 0 regardless or it just closes
            return 0;
        }

        /// <summary>
        /// adds items to the context menu
        /// </summary>
        /// <param name="hMenu">the menu to add</param>
        /// <param name="uMenuIndex">the index of the menu</param>
        /// <param name="idCmdFirst">the ID of the first command</param>
        /// <param name="idCmdLast">the ID of the last command</param>
        /// <param name="uFlags">some flags</param>
        /// <returns>result</returns>
        public override int QueryContextMenu(
            nint hMenu, uint uMenuIndex, int idCmdFirst, int idCmdLast, uint uFlags)
        {
            // for clarity
            uint cmd = (uint)idCmdFirst;
            // c counts every inserted entry, separators included. It supplies both the next insert
            // position and the value returned below.
            uint c = 0;

            // add the version nyumber on top
            this.AddMenuItem(hMenu, Application.ProductVersion, cmd, uMenuIndex + c++);
            // The version line and "Open Sound Files..." both use offset 0, so choosing either one
            // arrives in InvokeCommand as 0.
            this.AddMenuItem(hMenu, "Open Sound Files...", cmd, uMenuIndex + c++);
            // Offsets must match the InvokeCommand cases, not the display order. That is why this
            // third entry uses 7.
            this.AddMenuItem(hMenu, "Open URL...", cmd + 7, uMenuIndex + c++);
            AddMenuSeparator(hMenu, uMenuIndex + c++);

            // depending on settings, set this text
            if (settings.ShowMarquee)
            {
                this.AddMenuItem(hMenu, "Disable Marquee On Mouse Out", cmd + 1, uMenuIndex + c++);
            }
            else
            {
                this.AddMenuItem(hMenu, "Enable Marquee On Mouse Out", cmd + 1, uMenuIndex + c++);
            }

            // additional items
            AddMenuSeparator(hMenu, uMenuIndex + c++);
            this.AddMenuItem(hMenu, "Playlist / Session List", cmd + 2, uMenuIndex + c++);
            this.AddMenuItem(hMenu, "Equalizer", cmd + 3, uMenuIndex + c++);
            this.AddMenuItem(hMenu, "Session Editor", cmd + 4, uMenuIndex + c++);
            this.AddMenuItem(hMenu, "Visualization Window", cmd + 8, uMenuIndex + c++);

            AddMenuSeparator(hMenu, uMenuIndex + c++);
            this.AddMenuItem(hMenu, "Maximize Mind Stereo", cmd + 5, uMenuIndex + c++);
            this.AddMenuItem(hMenu, "Close Mind Stereo", cmd + 6, uMenuIndex + c++);
            this.AddMenuSeparator(hMenu, uMenuIndex + c++);


            // At this point c is 14: ten items and four separators, counting the version line.
            return MAKE_HRESULT(0, 0, c);
        }

        void btnOpenVis_Click(object sender, EventArgs e)
        {
            ShowVis();
        }

        /// <summary>
        /// user clicked Vis button; show vis window
        /// </summary>
        private void ShowVis()
        {
            WM.SendMessage(WM.MSG_CONTROLVALUE_ID, (int)ControlMessageValues.OpenVisWindow);
        }
        #endregion
        #endregion



    }

}
