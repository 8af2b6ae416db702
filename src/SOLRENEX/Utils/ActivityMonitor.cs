/*
 * Raises an inactivity event once no key press or left or right mouse click has reached the
 * application's message loop for longer than the given time span. Construction registers the
 * instance as an application message filter, and each matching message stamps the last-activity
 * time. A timer, running only between Start and Stop, compares that stamp with the current time
 * every 15 seconds.
 */
using System;
using System.Timers;
using System.Windows.Forms;

namespace SOLRENEX.Utils {
    public class ActivityMonitor : IMessageFilter {

        const int WM_KEYDOWN = 0x100;
        const int WM_LBUTTONDOWN = 0x201;
        const int WM_RBUTTONDOWN = 0x204;
        DateTime lastActivity;
        TimeSpan lockTime;

        System.Timers.Timer checkTimer;
        public delegate void NoActivity();

        public event NoActivity OnInactivity;
        public ActivityMonitor(TimeSpan lockTime) {
            this.lockTime = lockTime;
            Application.AddMessageFilter(this);

            checkTimer = new System.Timers.Timer();
            checkTimer.AutoReset = true;
            checkTimer.Interval = TimeSpan.FromSeconds(15).TotalMilliseconds;
            checkTimer.Elapsed += new ElapsedEventHandler(checkTimer_Elapsed);
        }

        public void Start() {
            // Resetting the stamp here keeps idle time from before Start from counting toward the
            // limit.
            lastActivity = DateTime.Now;
            checkTimer.Start();
        }
        public void Stop() {
            checkTimer.Stop();
        }

        void checkTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // This check runs only on 15-second ticks, so the event comes up to 15 s after the
            // limit passes, and it fires again on each later tick until new input arrives.
            if (lastActivity + lockTime < DateTime.Now) {
                if (OnInactivity != null)
                    OnInactivity();
            }
        }

        #region IMessageFilter Members

        public bool PreFilterMessage(ref Message m) {
            if ((m.Msg == WM_KEYDOWN) || (m.Msg == WM_LBUTTONDOWN) || (m.Msg == WM_RBUTTONDOWN))
            {
                lastActivity = DateTime.Now;
            }

            // Returning false passes every message on to its control, so input is only observed.
            return false;
        }

        #endregion
    }
}
