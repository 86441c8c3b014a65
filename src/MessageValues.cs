namespace TransparentTaskBarTool
{
    /// <summary>
    /// Control values that travel as wParam of MSG_CONTROLVALUE to and from the player.
    /// 12 is left out: WindowsMessaging.SendMessage posts it as a literal after it starts the player.
    /// </summary>
    public enum ControlMessageValues
    {
        None = 0,
        CloseProgram = 1,
        Maximize = 2,
        ToolBarShow = 3,
        OpenSoundFiles = 4,
        OpenURL = 5,
        ShowPlaylist = 6,
        ShowEqualizer = 7,
        ShowSessions = 8,
        ShowEditor = 9,
        OpenVisWindow = 10
    }

    /// <summary>
    /// Play values that travel as wParam of MSG_PLAYVALUE to and from the player.
    /// </summary>
    public enum PlayMessageValues
    {
        Play = 1,
        Pause = 2,
        Resume = 3,
        Stop = 4,
        Next = 5,
        Previous = 6
    }
}
