/*
 * Reads the title of the window that currently has the foreground, through two user32 calls.
 */
using System;
using System.Runtime.InteropServices; 

namespace RENLEREN.Common
{
    public class User32Helper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder text, int count);

        public static string GetActiveWindowTitle()
        {
            const int nChars = 256;
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(nChars);
            IntPtr handle = GetForegroundWindow();

            // At most 255 characters plus the terminator fit in 256; null means no title was
            // copied, for example when there is no foreground window.
            if (GetWindowText(handle, buffer, nChars) > 0)
            {
                return buffer.ToString();
            }
            return null;
        }
    }
}
