using Microsoft.Win32;

namespace TransparentTaskBarTool
{
    /// <summary>
    /// The band's settings, kept per user in the registry under
    /// HKEY_CURRENT_USER\Software\TransparentTaskBarTool.
    /// </summary>
    public static class settings
    {
        private const string KEY = @"Software\TransparentTaskBarTool";

        /// <summary>
        /// whether the marquee covers the band while the mouse is out; on when absent
        /// </summary>
        public static bool ShowMarquee
        {
            get { return (int)Read("ShowMarquee", 1) != 0; }
            set { Write("ShowMarquee", value ? 1 : 0, RegistryValueKind.DWord); }
        }

        /// <summary>
        /// the player's executable; empty when absent
        /// </summary>
        public static string PathToEXE
        {
            get { return (string)Read("PathToEXE", ""); }
            set { Write("PathToEXE", value, RegistryValueKind.String); }
        }

        private static object Read(string name, object absent)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
            {
                return key == null ? absent : key.GetValue(name, absent);
            }
        }

        private static void Write(string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                key.SetValue(name, value, kind);
            }
        }
    }
}
