using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace MusicApp.Models.DraggableListItems
{
    /// <summary>
    /// Some helper functions to find current mouse position
    /// </summary>
    public class MouseUtilities
    {
        /// <summary>
        /// Sequential layout keeps the two ints in the order Win32 expects for a POINT when
        /// marshalled by ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(System.IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Get the current mouse position
        /// </summary>
        /// <param name="relativeTo">Get relative mouse position to the given visual</param>
        /// <returns>Position of mouse relative to cerain visual</returns>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse = new Win32Point();
            // If GetCursorPos fails, its result is ignored and the point stays at 0,0.
            GetCursorPos(ref mouse);
            
            // PointFromScreen throws InvalidOperationException if the visual is not attached to a
            // presentation source.
            return relativeTo.PointFromScreen(new Point(mouse.X,mouse.Y));
        }
    }

}
