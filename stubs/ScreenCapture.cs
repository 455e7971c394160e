/*
 * Replacement for the outside screen-capture class that MainWindow.ScreenShot uses. Only the one
 * method it calls is here: it saves the window in the foreground to a file, using user32 for the
 * window's place on screen and System.Drawing for the picture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ScreenShotDemo
{
    public class ScreenCapture
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// Saves a picture of the window in the foreground to filename in the given format.
        /// </summary>
        public void CaptureActiveWindowToFile(string filename, ImageFormat format)
        {
            RECT rect;
            GetWindowRect(GetForegroundWindow(), out rect);
            using (Bitmap bitmap = new Bitmap(rect.right - rect.left, rect.bottom - rect.top))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(rect.left, rect.top, 0, 0, bitmap.Size);
                }
                bitmap.Save(filename, format);
            }
        }
    }
}
