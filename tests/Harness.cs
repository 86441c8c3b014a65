using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TransparentTaskBarTool;

namespace TransparentTaskBarTool.Tests
{
    /// <summary>
    /// The band as the taskbar stand-in joins it: in a shown strip window, after ShowDW(true).
    /// </summary>
    public sealed class Host : IDisposable
    {
        public readonly BWMToolBand Band = new BWMToolBand();
        public readonly Form Strip = new Form();

        public Host()
        {
            Cursor.Position = new Point(600, 400);
            Strip.StartPosition = FormStartPosition.Manual;
            Strip.Location = new Point(40, 40);
            Strip.ClientSize = Band.MinSize;
            Strip.Controls.Add(Band);
            ((IDockingWindow)Band).ShowDW(true);
            Strip.Show();
            Pump.For(100);
        }

        public T Get<T>(string field)
        {
            return (T)typeof(BWMToolBand).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Band);
        }

        public void Click(string button)
        {
            Get<SmallButton>(button).PerformClick();
        }

        public void Dispose()
        {
            Strip.Dispose();
        }
    }

    /// <summary>
    /// A window titled MAINPROGRAM_IDENT that records what reaches it as the player stand-in
    /// prints it, and sends to the band as the player does. A hidden Form, not a NativeWindow:
    /// Mono's NativeWindow.DestroyHandle throws for a window that is no control's.
    /// </summary>
    public sealed class TestPlayer : Form
    {
        public readonly List<string> Received = new List<string>();
        public readonly IntPtr Play, Control, Volume, Timeline;

        public TestPlayer()
        {
            Play = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_PLAYVALUE);
            Control = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_CONTROLVALUE);
            Volume = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_VOLCHANGE);
            Timeline = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_TIMELINE);
            Text = WindowsMessaging.MAINPROGRAM_IDENT;
            CreateHandle();
            Pump.For(50);
        }

        protected override void WndProc(ref Message m)
        {
            int value = m.WParam.ToInt32();
            if (m.Msg == Play.ToInt32()) Received.Add("play " + (PlayMessageValues)value);
            else if (m.Msg == Control.ToInt32()) Received.Add("control " + (ControlMessageValues)value);
            else if (m.Msg == Volume.ToInt32()) Received.Add("volume " + value);
            else if (m.Msg == Timeline.ToInt32()) Received.Add("timeline " + value);
            base.WndProc(ref m);
        }

        /// <summary>
        /// pumps until n messages have arrived, then a little longer to catch any more
        /// </summary>
        public string[] Await(int n)
        {
            Pump.Until(() => Received.Count >= n);
            Pump.For(150);
            string[] got = Received.ToArray();
            Received.Clear();
            return got;
        }

        public void Send(IntPtr message, int value)
        {
            WindowsMessaging.PostMessage(WindowsMessaging.FindWindow(null, WindowsMessaging.BANDOBJECT_IDENT), message, value, 0);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Pump.For(50);
        }
    }

    public static class Pump
    {
        /// <summary>
        /// a left-button release over a control, the cursor x pixels into it
        /// </summary>
        public static void Release(Control c, int x)
        {
            Cursor.Position = c.PointToScreen(new Point(x, 5));
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0) });
        }

        public static bool Until(Func<bool> done, int ms = 8000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        public static void For(int ms)
        {
            Until(() => false, ms);
        }
    }

    /// <summary>
    /// Puts the band's settings key back as it was found.
    /// </summary>
    public sealed class KeptSettings : IDisposable
    {
        private const string KEY = @"Software\TransparentTaskBarTool";
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public KeptSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
            {
                foreach (string name in key == null ? new string[0] : key.GetValueNames())
                {
                    m_Values[name] = key.GetValue(name);
                }
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
            if (m_Values.Count > 0)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
                {
                    foreach (KeyValuePair<string, object> v in m_Values)
                    {
                        key.SetValue(v.Key, v.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The player stand-in as the band starts it from settings.PathToEXE: what it prints goes to
    /// a file, since it inherits the standard output of this process while the band starts it.
    /// </summary>
    public sealed class StartedPlayer : IDisposable
    {
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int open(string path, int flags, int mode);
        [DllImport("libc")] private static extern int close(int fd);

        public static readonly string Path = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(typeof(StartedPlayer).Assembly.Location), "Player.exe");
        private readonly string m_Log = System.IO.Path.GetTempFileName();

        /// <summary>
        /// runs start with standard output going to the log
        /// </summary>
        public StartedPlayer(Action start)
        {
            int saved = dup(1), log = open(m_Log, 0x241, 420);
            dup2(log, 1);
            close(log);
            try
            {
                start();
            }
            finally
            {
                dup2(saved, 1);
                close(saved);
            }
        }

        public bool Printed(string lines)
        {
            return Pump.Until(() => Output.Contains(lines));
        }

        public string Output
        {
            get
            {
                using (FileStream f = new FileStream(m_Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return new StreamReader(f).ReadToEnd().Replace("\r", "");
                }
            }
        }

        /// <summary>
        /// closes the player the way the band does
        /// </summary>
        public void Dispose()
        {
            IntPtr player = WindowsMessaging.FindWindow(null, WindowsMessaging.MAINPROGRAM_IDENT);
            if (player != IntPtr.Zero)
            {
                WindowsMessaging.PostMessage(player,
                    WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_CONTROLVALUE),
                    (int)ControlMessageValues.CloseProgram, 0);
                Pump.Until(() => WindowsMessaging.FindWindow(null, WindowsMessaging.MAINPROGRAM_IDENT) == IntPtr.Zero);
            }
            File.Delete(m_Log);
        }
    }
}
