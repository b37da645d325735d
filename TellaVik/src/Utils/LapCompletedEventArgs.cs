/*
 * Carries a session and a completed lap to event handlers, plus a Notify flag that defaults to
 * true.
 */
using System;

namespace TellaVik.Utils
{
    public class LapCompletedEventArgs<TSession, TPackage> : EventArgs
    {
        public TSession Session
        {
            get;
        }
        
        public TPackage Lap
        {
            get;
        }
        
        public bool Notify
        {
            get;
        }

        /// <summary>
        /// All three values are fixed at construction.
        /// </summary>
        public LapCompletedEventArgs(TSession session, TPackage lap, bool notify = true)
        {
            this.Session = session;
            this.Lap = lap;
            this.Notify = notify;
        }
    }
}
