/*
 * Links this tool to a separate main program through Windows messages, using a hidden window found
 * by its caption. The constructor creates that window and registers four named message IDs;
 * WndProc turns incoming registered messages and WM_COPYDATA text into the Play, Control,
 * VolumeChange, TimelineChange and TextChange events. Outgoing values go through SendMessage,
 * which finds the main program's window by caption and, if it is absent, launches it via
 * OpenMainProgram and waits for its window. Dispose destroys the window so the main program can no
 * longer find it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace TransparentTaskBarTool
{
	// The following class defines a Windows message-enabled component for use
	// by managed programs coded for the .NET framework. It encapsulates the
	// Win32 API calls needed to send and receive Windows messages.
	
	public class WindowsMessaging : NativeWindow, IDisposable 
	{
		// structure declaration for use in the copy data message
		public struct COPYDATASTRUCT
		{
			/// <summary>
			/// Field order and sizes mirror the Win32 COPYDATASTRUCT so GetLParam can read it from
			/// lParam; cbData counts bytes, not characters.
			/// </summary>
			[MarshalAs(UnmanagedType.SysUInt)]
			public IntPtr dwData;
			[MarshalAs(UnmanagedType.U4)]
			public int cbData;
			[MarshalAs(UnmanagedType.SysUInt)]
			public IntPtr lpData;
		}
		/// <summary>
		/// The four message names are registered into IDs that any process registering the same
		/// string shares; the two idents are window captions looked up with FindWindow.
		/// </summary>
		public const string
			MSG_PLAYVALUE    = "BWM_MSG_PLAYVALUE",
			MSG_CONTROLVALUE = "BWM_MSG_CONTROLVALUE",
			MSG_VOLCHANGE    = "BWM_MSG_VOLCHANGE",
			MSG_TIMELINE     = "BWM_MSG_TIMELINE",
			MAINPROGRAM_IDENT = "BrainWavePlayerMAIN",
			BANDOBJECT_IDENT  = "BrainWavePlayerBAND";
		
		private const int WS_SHOWNORMAL = 1,
		WM_COPYDATA = 0x4A,
		LMEM_FIXED =0,
		LMEM_ZEROINIT= 0x40,
		LPTR = (LMEM_FIXED | LMEM_ZEROINIT);
		
		private bool disposed = false;
		
		// Exports from user32.dll
		[DllImport("user32.dll")]
		public static extern IntPtr RegisterWindowMessage(string lpString);
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll")]
		public static extern IntPtr PostMessage(IntPtr hwnd, IntPtr wMsg, int wParam, int lParam);
		
		/// <summary>
		/// These stay zero until the constructor runs RegisterMessages; callers pass them to
		/// SendMessage as the message to post.
		/// </summary>
		public IntPtr
			MSG_PLAYVALUE_ID    = new IntPtr(0),
			MSG_CONTROLVALUE_ID = new IntPtr(0),
			MSG_VOLCHANGE_ID    = new IntPtr(0),
			MSG_TIMELINE_ID     = new IntPtr(0);
				
		// Windows message-registration routine
		private void RegisterMessages()
		{
			MSG_PLAYVALUE_ID    = GetMessageIDPointer(MSG_PLAYVALUE);
			MSG_CONTROLVALUE_ID = GetMessageIDPointer(MSG_CONTROLVALUE);
			MSG_VOLCHANGE_ID    = GetMessageIDPointer(MSG_VOLCHANGE);
			MSG_TIMELINE_ID     = GetMessageIDPointer(MSG_TIMELINE);
		}

		// The delegates
		public delegate void PlayEventHandler(int playvalue);
		public delegate void VolumeChangeEventHandler(int newvolume);
		public delegate void ControlEventHandler(int contvalue);
		public delegate void TimelineChangeEventHandler(int newtime);
		public delegate void TextChangeEventHandler(string newtext);
		
		// Windows procedure handler
		protected override void WndProc(ref System.Windows.Forms.Message m) 
		{
			// Each registered message carries its value in WParam; lParam is ignored.
			if (m.Msg == MSG_PLAYVALUE_ID.ToInt32()) {
				OnPlay(m.WParam.ToInt32());
			} else if (m.Msg == MSG_CONTROLVALUE_ID.ToInt32()) {
				OnControl(m.WParam.ToInt32());
			} else if (m.Msg == MSG_VOLCHANGE_ID.ToInt32()) {
				OnVolumeChange(m.WParam.ToInt32());
			} else if (m.Msg == MSG_TIMELINE_ID.ToInt32()) {
				OnTimelineChange(m.WParam.ToInt32());
			} else if (m.Msg == WM_COPYDATA) {
				// The payload is decoded as UTF-16, so a cbData of 10 bytes yields a 5-character
				// string.
				COPYDATASTRUCT copyData = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
				byte[] text = new byte[copyData.cbData];
				Marshal.Copy(copyData.lpData, text, 0, copyData.cbData);
				OnTextChange(Encoding.Unicode.GetString(text));
			}
			// The base handler runs for every message, including those handled above.
			base.WndProc (ref m);
		}

		public WindowsMessaging()
		{
			// we still need to get a handle for ourselves!  We'll
			// do this through the CreateHandle method.
			CreateParams cp = new CreateParams();
			// This caption is what the main program searches for to address messages to this
			// window.
			cp.Caption = BANDOBJECT_IDENT;
			// The handle must exist before messages can arrive; the message IDs are registered
			// only after it is created.
			this.CreateHandle(cp);
			// register all the Windows messages
			RegisterMessages();
		}

		private void Dispose(bool disposing)
		{
			// Once disposed is set, later calls do nothing.
			if (!this.disposed) {
				// destroy the window, so the player can no longer find it by its caption
				if (!this.Handle.Equals(IntPtr.Zero)) {
					this.DestroyHandle();
				}
			}
			disposed = true;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		
		// event raisers
		public event PlayEventHandler Play;
		public event VolumeChangeEventHandler VolumeChange;
		public event ControlEventHandler Control;
		public event TimelineChangeEventHandler TimelineChange;
		public event TextChangeEventHandler TextChange;
		
		// trigger an event, on an *
		// event source* (in this case always localscope) so our
		// code can process the response
		protected virtual void OnPlay(int playvalue)
		{
			if (Play != null) {
				Play(playvalue);
			}
		}
		protected virtual void OnControl(int contvalue)
		{
			if (Control != null) {
				Control(contvalue);
			}
		}
		protected virtual void OnVolumeChange(int newvolume)
		{
			if (VolumeChange != null) {
				VolumeChange(newvolume);
			}
		}
		protected virtual void OnTimelineChange(int newtimeline)
		{
			if (TimelineChange != null) {
				TimelineChange(newtimeline);
			}
		}
		protected virtual void OnTextChange(string newtext)
		{
			if (TextChange != null) {
				TextChange(newtext);
			}
		}
		public bool IsMainProgramOpen()
		{
			// True only while a window with the main program's caption exists.
			IntPtr ptr = GetWindowHandle(MAINPROGRAM_IDENT);
			if (ptr == IntPtr.Zero) {
				return false;
			} else {
				return true;
			}
		}
		public void SendMessage(IntPtr MessageID, int val)
		{
			// The message is posted without waiting for a reply; if no window exists and launching
			// fails, it is dropped.
			IntPtr winID = GetWindowHandle(MAINPROGRAM_IDENT);
			if (winID == IntPtr.Zero) {
				if (OpenMainProgram()) {
					// OpenMainProgram returned true only after finding the window, so this nested
					// call posts the value 12 as a control message ahead of the requested message.
					SendMessage(MSG_CONTROLVALUE_ID,12);
					winID = GetWindowHandle(MAINPROGRAM_IDENT);
				} else {
					return;
				}
			}
			PostMessage(winID, MessageID, val, 0);
		}
		public bool OpenMainProgram()
		{
			IntPtr ptr;
			string path = settings.PathToEXE;
			if (File.Exists(path)) {
				// Only the Process object is released; the started program keeps running.
				Process.Start(path)?.Dispose();
				// Polls every 150 ms until the window appears or 5 × 1000 ms have been counted.
				// The counter grows before each sleep, so there are at most 34 checks (34 × 150 =
				// 5100), and the calling thread sleeps even after a successful check.
				int timeWaited = 0;
				int waitTime = 5;
				int timeInterval = 150;
				do {
					ptr = GetWindowHandle(MAINPROGRAM_IDENT);
					timeWaited = timeWaited + timeInterval;
					System.Threading.Thread.Sleep(timeInterval);
				} while (! (ptr != IntPtr.Zero || timeWaited >= waitTime * 1000));
				if(ptr != IntPtr.Zero) {
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		}
		public IntPtr GetWindowHandle(string WindowIdentity)
		{
			// A null class name matches windows by caption alone; IntPtr.Zero means none was
			// found.
			return FindWindow(null,WindowIdentity);
		}
		public IntPtr GetMessageIDPointer(string MessageString)
		{
			return RegisterWindowMessage(MessageString);
		}
	}
}
