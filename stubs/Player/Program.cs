// stubs/Player: a plain stand-in for the player program that the band remote-controls. A window
// titled WindowsMessaging.MAINPROGRAM_IDENT prints a line for each message it receives, answers a
// Play, Pause, Resume or Stop with that state and ends on CloseProgram. Lines on its standard
// input go to the band: play <name>, control <name>, volume <n>, timeline <n>, text <words>.
// On start it records its own path with settings.PathToEXE, as the player's installer would.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TransparentTaskBarTool.Stubs
{
    public class Player : NativeWindow
    {
        private const int WM_COPYDATA = 0x4A;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref WindowsMessaging.COPYDATASTRUCT lParam);

        private readonly IntPtr m_Play, m_Control, m_Volume, m_Timeline;

        public Player()
        {
            m_Play = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_PLAYVALUE);
            m_Control = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_CONTROLVALUE);
            m_Volume = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_VOLCHANGE);
            m_Timeline = WindowsMessaging.RegisterWindowMessage(WindowsMessaging.MSG_TIMELINE);
            CreateParams cp = new CreateParams();
            cp.Caption = WindowsMessaging.MAINPROGRAM_IDENT;
            CreateHandle(cp);
        }

        [STAThread]
        public static void Main()
        {
            settings.PathToEXE = Assembly.GetEntryAssembly().Location;
            Player player = new Player();
            Thread input = new Thread(player.ReadInput);
            input.IsBackground = true;
            input.Start();
            Application.Run();
        }

        protected override void WndProc(ref Message m)
        {
            int value = m.WParam.ToInt32();
            if (m.Msg == m_Play.ToInt32())
            {
                PlayMessageValues play = (PlayMessageValues)value;
                Console.WriteLine("play " + play);
                if (play == PlayMessageValues.Play || play == PlayMessageValues.Pause ||
                    play == PlayMessageValues.Resume || play == PlayMessageValues.Stop)
                {
                    Post(m_Play, value);
                }
            }
            else if (m.Msg == m_Control.ToInt32())
            {
                Console.WriteLine("control " + (ControlMessageValues)value);
                if ((ControlMessageValues)value == ControlMessageValues.CloseProgram)
                {
                    Application.Exit();
                }
            }
            else if (m.Msg == m_Volume.ToInt32())
            {
                Console.WriteLine("volume " + value);
            }
            else if (m.Msg == m_Timeline.ToInt32())
            {
                Console.WriteLine("timeline " + value);
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// the band's window, or zero, said on the console, when none runs
        /// </summary>
        private static IntPtr FindBand()
        {
            IntPtr band = WindowsMessaging.FindWindow(null, WindowsMessaging.BANDOBJECT_IDENT);
            if (band == IntPtr.Zero)
            {
                Console.WriteLine("no band is running");
            }
            return band;
        }

        private static void Post(IntPtr message, int value)
        {
            IntPtr band = FindBand();
            if (band != IntPtr.Zero)
            {
                WindowsMessaging.PostMessage(band, message, value, 0);
            }
        }

        private void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new char[] { ' ' }, 2);
                string arg = words.Length > 1 ? words[1] : "";
                try
                {
                    switch (words[0])
                    {
                        case "play": Post(m_Play, (int)Enum.Parse(typeof(PlayMessageValues), arg, true)); break;
                        case "control": Post(m_Control, (int)Enum.Parse(typeof(ControlMessageValues), arg, true)); break;
                        case "volume": Post(m_Volume, int.Parse(arg)); break;
                        case "timeline": Post(m_Timeline, int.Parse(arg)); break;
                        case "text": SendText(arg); break;
                        default: Console.WriteLine("play|control <name>, volume|timeline <n>, text <words>"); break;
                    }
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                }
                catch (FormatException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// the track text as WM_COPYDATA with UTF-16 bytes
        /// </summary>
        private static void SendText(string text)
        {
            IntPtr band = FindBand();
            if (band == IntPtr.Zero)
            {
                return;
            }
            WindowsMessaging.COPYDATASTRUCT data = new WindowsMessaging.COPYDATASTRUCT();
            data.cbData = text.Length * 2;
            data.lpData = Marshal.StringToHGlobalUni(text);
            SendMessage(band, WM_COPYDATA, IntPtr.Zero, ref data);
            Marshal.FreeHGlobal(data.lpData);
        }
    }
}
