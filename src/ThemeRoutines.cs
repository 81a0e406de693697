using System;
using System.Runtime.InteropServices;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// The visual-styles calls (uxtheme.dll) that draw themed column headers. Where uxtheme.dll is
    /// missing, the calls throw and the view draws plain headers.
    /// </summary>
    internal static class ThemeRoutines
    {
        [DllImport("uxtheme.dll")]
        public static extern int IsThemeActive();

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenThemeData(IntPtr hWnd, string classList);

        [DllImport("uxtheme.dll")]
        public static extern int CloseThemeData(IntPtr hTheme);

        [DllImport("uxtheme.dll")]
        public static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref RECT rect, ref RECT clipRect);
    }
}
