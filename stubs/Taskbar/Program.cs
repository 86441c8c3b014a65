// stubs/Taskbar: a plain stand-in for the Windows shell's taskbar, the host that creates the band
// and calls it through its COM interfaces. It does the shell's part and no more: creates
// BWMToolBand, asks IDeskBand.GetBandInfo for its minimum size and title, puts it in a small
// strip window, calls IDockingWindow.ShowDW(true), and on a right-click over the band builds the
// shell's menu through IContextMenu and runs the chosen entry's command.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace TransparentTaskBarTool.Stubs
{
    public static class Taskbar
    {
        private const int idCmdFirst = 1, idCmdLast = 0x7FFF;
        private const uint DBIM_MINSIZE = 0x1, DBIM_TITLE = 0x10, MF_BYPOSITION = 0x400;

        [DllImport("user32.dll")]
        public static extern nint CreatePopupMenu();
        [DllImport("user32.dll")]
        private static extern int GetMenuItemCount(nint hMenu);
        [DllImport("user32.dll")]
        private static extern uint GetMenuItemID(nint hMenu, int nPos);
        [DllImport("user32.dll")]
        private static extern int GetMenuString(nint hMenu, uint uIDItem, StringBuilder lpString, int cchMax, uint flags);
        [DllImport("user32.dll")]
        public static extern bool DestroyMenu(nint hMenu);

        private static BWMToolBand m_Band;

        [STAThread]
        public static void Main()
        {
            m_Band = new BWMToolBand();
            DESKBANDINFO info = new DESKBANDINFO();
            info.dwMask = DBIM_MINSIZE | DBIM_TITLE;
            ((IDeskBand)m_Band).GetBandInfo(0, 0, ref info);

            Form strip = new Form();
            strip.Text = "Taskbar " + info.wszTitle;
            strip.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            strip.ClientSize = new Size(info.ptMinSize.X, info.ptMinSize.Y);
            strip.Controls.Add(m_Band);
            ((IDockingWindow)m_Band).ShowDW(true);

            m_Band.MouseUp += new MouseEventHandler(Band_MouseUp);
            foreach (Control c in m_Band.Controls)
            {
                c.MouseUp += new MouseEventHandler(Band_MouseUp);
            }
            Application.Run(strip);
        }

        /// <summary>
        /// the shell's menu: the band's entries, read back from the HMENU
        /// </summary>
        private static void Band_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            nint hMenu = CreatePopupMenu();
            ((IContextMenu)m_Band).QueryContextMenu(hMenu, 0, idCmdFirst, idCmdLast, 0);

            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (KeyValuePair<int, string> entry in ReadMenu(hMenu))
            {
                int verb = entry.Key - idCmdFirst;
                if (entry.Key == -1)
                {
                    menu.Items.Add(new ToolStripSeparator());
                }
                else
                {
                    menu.Items.Add(entry.Value, null, delegate { Invoke(m_Band, verb); });
                }
            }
            DestroyMenu(hMenu);
            menu.Show(Cursor.Position);
        }

        /// <summary>
        /// the menu's entries by position: each one's id (-1 for a separator) and text
        /// </summary>
        public static List<KeyValuePair<int, string>> ReadMenu(nint hMenu)
        {
            List<KeyValuePair<int, string>> entries = new List<KeyValuePair<int, string>>();
            for (int i = 0; i < GetMenuItemCount(hMenu); i++)
            {
                StringBuilder text = new StringBuilder(256);
                GetMenuString(hMenu, (uint)i, text, text.Capacity, MF_BYPOSITION);
                entries.Add(new KeyValuePair<int, string>((int)GetMenuItemID(hMenu, i), text.ToString()));
            }
            return entries;
        }

        /// <summary>
        /// runs a command the way the shell does: an INVOKECOMMANDINFO whose verb is the offset
        /// </summary>
        public static void Invoke(IContextMenu band, int verb)
        {
            INVOKECOMMANDINFO info = new INVOKECOMMANDINFO();
            info.cbSize = Marshal.SizeOf(typeof(INVOKECOMMANDINFO));
            info.verb = verb;
            IntPtr p = Marshal.AllocHGlobal(info.cbSize);
            Marshal.StructureToPtr(info, p, false);
            band.InvokeCommand(p);
            Marshal.FreeHGlobal(p);
        }
    }
}
