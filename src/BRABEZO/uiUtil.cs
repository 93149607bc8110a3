using System;
using System.Runtime.InteropServices;

namespace BRABEZO
{
    /// <summary>
    /// Win32 calls of the form (EM_SETCUEBANNER sets the text boxes' cue banners).
    /// </summary>
    internal static class uiUtil
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, string lParam);
    }
}
