/*
 * Holds a System.Timers.Timer field next to a method that updates the interval and a method with
 * the Elapsed handler signature.
 */
using MusicApp.Views;

namespace MusicApp.Models
{
    class AutoSyncTimer
    {
        private System.Timers.Timer _AutoSyncTimer;

        public AutoSyncTimer()
        {
        }

        public void UpdateTimerInterval()
        {
        }

        private void _AutoSyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
        }
    }
}
