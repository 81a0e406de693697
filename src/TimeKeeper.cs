using System;
using System.Threading;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Raises TimeCompleted once, on a pool thread, when the given time has passed after Start.
    /// Stop before that time cancels it.
    /// </summary>
    public class TimeKeeper
    {
        public event EventHandler TimeCompleted;

        private readonly double m_Milliseconds;
        private Timer m_Timer;

        public TimeKeeper(double milliseconds)
        {
            m_Milliseconds = milliseconds;
        }

        public void Start()
        {
            lock (this)
            {
                Stop();
                m_Timer = new Timer(OnElapsed, null, (long)Math.Max(0, m_Milliseconds), Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
            }
        }

        private void OnElapsed(object state)
        {
            lock (this)
            {
                // A Stop that came while this callback was queued cancels it.
                if (m_Timer == null)
                {
                    return;
                }
                m_Timer.Dispose();
                m_Timer = null;
            }
            if (TimeCompleted != null)
            {
                TimeCompleted(this, EventArgs.Empty);
            }
        }
    }
}
