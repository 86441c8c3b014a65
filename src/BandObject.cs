using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TransparentTaskBarTool
{
    #region Shell interfaces

    /// <summary>
    /// IOleWindow: the window of an object the shell hosts.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000114-0000-0000-C000-000000000046")]
    public interface IOleWindow
    {
        [PreserveSig] int GetWindow(out IntPtr phwnd);
        [PreserveSig] int ContextSensitiveHelp(bool fEnterMode);
    }

    /// <summary>
    /// IDockingWindow: IOleWindow's methods, then those the shell uses to show and close a band.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("012DD920-7B26-11D0-8CA9-00A0C92DBFE8")]
    public interface IDockingWindow
    {
        [PreserveSig] int GetWindow(out IntPtr phwnd);
        [PreserveSig] int ContextSensitiveHelp(bool fEnterMode);
        void ShowDW(bool fShow);
        void CloseDW(uint dwReserved);
        [PreserveSig] int ResizeBorderDW(IntPtr prcBorder, [MarshalAs(UnmanagedType.IUnknown)] object punkToolbarSite, bool fReserved);
    }

    /// <summary>
    /// IDeskBand: IDockingWindow's methods, then GetBandInfo.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("EB0FE172-1A3A-11D0-89B3-00A0C90A90AC")]
    public interface IDeskBand
    {
        [PreserveSig] int GetWindow(out IntPtr phwnd);
        [PreserveSig] int ContextSensitiveHelp(bool fEnterMode);
        void ShowDW(bool fShow);
        void CloseDW(uint dwReserved);
        [PreserveSig] int ResizeBorderDW(IntPtr prcBorder, [MarshalAs(UnmanagedType.IUnknown)] object punkToolbarSite, bool fReserved);
        void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO pdbi);
    }

    /// <summary>
    /// IObjectWithSite: how the shell hands the band its site.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    public interface IObjectWithSite
    {
        void SetSite([MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);
        void GetSite(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvSite);
    }

    /// <summary>
    /// IContextMenu: the band's entries in the shell's menu.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E4-0000-0000-C000-000000000046")]
    public interface IContextMenu
    {
        [PreserveSig] int QueryContextMenu(nint hMenu, uint uMenuIndex, int idCmdFirst, int idCmdLast, uint uFlags);
        [PreserveSig] int InvokeCommand(nint pInvokeCmdInfoStruct);
        [PreserveSig] int GetCommandString(nint idCmd, uint uFlags, IntPtr pReserved, IntPtr pszName, uint cchMax);
    }

    #endregion

    #region Shell structures

    /// <summary>
    /// The shell's DESKBANDINFO; dwMask says which members it asks for.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DESKBANDINFO
    {
        public uint dwMask;
        public Point ptMinSize;
        public Point ptMaxSize;
        public Point ptIntegral;
        public Point ptActual;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string wszTitle;
        public uint dwModeFlags;
        public int crBkgnd;
    }

    /// <summary>
    /// The shell's CMINVOKECOMMANDINFO. verb (lpVerb) carries the command's offset from idCmdFirst.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INVOKECOMMANDINFO
    {
        public int cbSize;
        public int fMask;
        public nint hwnd;
        public nint verb;
        public nint parameters;
        public nint directory;
        public int nShow;
        public int dwHotKey;
        public nint hIcon;
    }

    /// <summary>
    /// Win32 RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left, top, right, bottom;

        public RECT(Rectangle rc)
        {
            left = rc.Left;
            top = rc.Top;
            right = rc.Right;
            bottom = rc.Bottom;
        }
    }

    #endregion

    /// <summary>
    /// The band's COM face to the shell: a UserControl the shell sites, sizes, shows and closes,
    /// whose context menu entries join the shell's, and which registers itself for the shell from
    /// its BandObjectAttribute and [Guid].
    /// </summary>
    public class BandObject : UserControl, IObjectWithSite, IDeskBand, IDockingWindow, IOleWindow, IContextMenu
    {
        #region Fields

        public const int E_NOTIMPL = unchecked((int)0x80004001);

        private const uint DBIM_MINSIZE = 0x1, DBIM_ACTUAL = 0x8, DBIM_TITLE = 0x10, DBIM_MODEFLAGS = 0x20, DBIM_BKCOLOR = 0x40;
        private const uint MF_BYPOSITION = 0x400, MF_STRING = 0x0, MF_SEPARATOR = 0x800;

        private object m_Site;

        #endregion

        #region Properties

        /// <summary>
        /// the smallest size the shell gives the band
        /// </summary>
        public Size MinSize { get; set; }

        /// <summary>
        /// the title the shell shows beside the band
        /// </summary>
        public string Title { get; set; } = "";

        #endregion

        #region Imports

        [DllImport("user32.dll")]
        public static extern bool InsertMenu(nint hMenu, uint uPosition, uint uFlags, nint uIDNewItem, string lpNewItem);
        [DllImport("uxtheme.dll")]
        public static extern int DrawThemeParentBackground(IntPtr hwnd, IntPtr hdc, ref RECT pRect);

        #endregion

        #region Methods

        /// <summary>
        /// builds an HRESULT from its parts
        /// </summary>
        public static int MAKE_HRESULT(uint severity, uint facility, uint code)
        {
            return unchecked((int)((severity << 31) | (facility << 16) | code));
        }

        /// <summary>
        /// shows the band in its host
        /// </summary>
        public void ShowToolBar()
        {
            this.Visible = true;
        }

        /// <summary>
        /// hides the band in its host
        /// </summary>
        public void HideToolBar()
        {
            this.Visible = false;
        }

        /// <summary>
        /// inserts a command into the shell's menu at a position
        /// </summary>
        public void AddMenuItem(nint hMenu, string text, uint id, uint position)
        {
            InsertMenu(hMenu, position, MF_BYPOSITION | MF_STRING, (nint)id, text);
        }

        /// <summary>
        /// inserts a separator into the shell's menu at a position
        /// </summary>
        public void AddMenuSeparator(nint hMenu, uint position)
        {
            InsertMenu(hMenu, position, MF_BYPOSITION | MF_SEPARATOR, 0, null);
        }

        #endregion

        #region IObjectWithSite

        public void SetSite(object pUnkSite)
        {
            m_Site = pUnkSite;
        }

        public void GetSite(ref Guid riid, out object ppvSite)
        {
            ppvSite = m_Site;
        }

        #endregion

        #region IDeskBand, IDockingWindow, IOleWindow

        public int GetWindow(out IntPtr phwnd)
        {
            phwnd = this.Handle;
            return 0;
        }

        public int ContextSensitiveHelp(bool fEnterMode)
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// the shell shows or hides the band
        /// </summary>
        public virtual void ShowDW(bool fShow)
        {
            this.Visible = fShow;
        }

        /// <summary>
        /// the shell closes the band
        /// </summary>
        public void CloseDW(uint dwReserved)
        {
            this.Visible = false;
            this.Dispose();
        }

        public int ResizeBorderDW(IntPtr prcBorder, object punkToolbarSite, bool fReserved)
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// fills what the shell asks for from MinSize, Size and Title
        /// </summary>
        public void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO pdbi)
        {
            if ((pdbi.dwMask & DBIM_MINSIZE) != 0)
            {
                pdbi.ptMinSize = new Point(MinSize.Width, MinSize.Height);
            }
            if ((pdbi.dwMask & DBIM_ACTUAL) != 0)
            {
                pdbi.ptActual = new Point(Size.Width, Size.Height);
            }
            if ((pdbi.dwMask & DBIM_TITLE) != 0)
            {
                pdbi.wszTitle = Title;
            }
            if ((pdbi.dwMask & DBIM_MODEFLAGS) != 0)
            {
                pdbi.dwModeFlags = 0;
            }
            // the shell's own background shows through
            pdbi.dwMask &= ~DBIM_BKCOLOR;
        }

        #endregion

        #region IContextMenu

        public virtual int QueryContextMenu(nint hMenu, uint uMenuIndex, int idCmdFirst, int idCmdLast, uint uFlags)
        {
            return MAKE_HRESULT(0, 0, 0);
        }

        public virtual int InvokeCommand(nint pInvokeCmdInfoStruct)
        {
            return E_NOTIMPL;
        }

        public int GetCommandString(nint idCmd, uint uFlags, IntPtr pReserved, IntPtr pszName, uint cchMax)
        {
            return E_NOTIMPL;
        }

        #endregion

        #region Registration

        /// <summary>
        /// writes what the shell reads about the band, from its BandObjectAttribute
        /// </summary>
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            BandObjectAttribute band = (BandObjectAttribute)Attribute.GetCustomAttribute(t, typeof(BandObjectAttribute));
            if (band == null)
            {
                return;
            }

            using (RegistryKey clsid = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + t.GUID.ToString("B")))
            {
                clsid.SetValue(null, band.Name);
                clsid.SetValue("MenuText", band.Name);
                if (band.HelpText != null)
                {
                    clsid.SetValue("HelpText", band.HelpText);
                }

                using (RegistryKey server = clsid.CreateSubKey("InprocServer32"))
                {
                    server.SetValue("ThreadingModel", "Apartment");
                }

                using (RegistryKey categories = clsid.CreateSubKey("Implemented Categories"))
                {
                    if ((band.Style & BandObjectStyle.TaskbarToolBar) != 0)
                    {
                        categories.CreateSubKey("{00021492-0000-0000-C000-000000000046}").Close();
                    }
                    if ((band.Style & BandObjectStyle.Horizontal) != 0)
                    {
                        categories.CreateSubKey("{00021494-0000-0000-C000-000000000046}").Close();
                    }
                }
            }
        }

        /// <summary>
        /// removes what Register wrote
        /// </summary>
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"), false);
        }

        #endregion
    }

    /// <summary>
    /// where the shell shows a band
    /// </summary>
    [Flags]
    public enum BandObjectStyle
    {
        Horizontal = 1,
        TaskbarToolBar = 2
    }
}
