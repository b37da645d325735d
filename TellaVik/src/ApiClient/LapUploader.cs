/*
 * Uploads completed laps from registered telemetry handlers and retries failed uploads on a timer.
 * RegisterHandler hooks each handler's OnLapCompleted event to its endpoint. Each event hands the
 * lap to a thread-pool work item running ProcessLap, which submits the lap and, on success, raises
 * OnLapUploaded when the event asked for notification. Any other status schedules another
 * ProcessLap after WaitSeconds until MaxRetries is reached. Each outcome is appended to UploadLog
 * under the collection's lock.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net;
using TellaVik.Handler;
using TellaVik.Utils;

namespace TellaVik.ApiClient
{
    /// <summary>
    /// Mutable response used by the login client and as the fallback when an upload throws; Errors
    /// can hold both strings and exception objects.
    /// </summary>
    public class NewDravevioApiResponse : IDravevioApiResponse
    {
        public string Message { get; set; }
        public List<object> Errors { get; set; }
        public HttpStatusCode StatusCode { get; set; }

        public NewDravevioApiResponse()
        {
            Errors = new List<object>();
        }

        /// <summary>
        /// True once any error entry has been added; an empty list means no errors.
        /// </summary>
        public bool HasErrors() => Errors.Count > 0;

        public bool IsUserError()
        {
            return StatusCode == HttpStatusCode.UnprocessableEntity || StatusCode == HttpStatusCode.Unauthorized;
        }

        public override string ToString()
        {
            return string.Format("Status: {0} Message: {1} - Errors: {2}", StatusCode, Message, string.Join(", ", Errors));
        }
    }

    public class LapUploader : ILapUploader
    {
        /// <summary>
        /// Raised from a pool or timer thread with the uploaded lap, and only when the lap event
        /// asked for notification.
        /// </summary>
        public event EventHandler<IDravevioLapTime> OnLapUploaded;
        /// <summary>
        /// Keyed by the handler's runtime type, so only one handler of each concrete class can be
        /// registered.
        /// </summary>
        Dictionary<Type, IDravevioTelemetryHandler> Handlers { get; }


        /// <summary>
        /// Human-readable upload history; this class appends entries and does not trim them.
        /// </summary>
        public ObservableCollection<string> UploadLog { get; }
        /// <summary>
        /// Delay before each retry, in seconds; it is multiplied by 1000 for the timer interval.
        /// </summary>
        public int WaitSeconds { get; set; }
        /// <summary>
        /// Number of retries after the first attempt, so the default of 3 allows up to four
        /// submissions per lap.
        /// </summary>
        public int MaxRetries { get; set; }

        IEnumerable<IDravevioTelemetryHandler> ILapUploader.Handlers => Handlers.Values;

        public LapUploader()
        {
            Handlers = new Dictionary<Type, IDravevioTelemetryHandler>();
            UploadLog = new ObservableCollection<string>();
            WaitSeconds = 3;
            MaxRetries = 3;
        }

        #region Public methods
        public void RegisterHandler<TSession, TLap>(IDravevioTelemetryHandler<TSession, TLap> handler, IApiEndpoint<TSession, TLap> apiEndpoint)
            where TSession : IDravevioSession
            where TLap : IDravevioLapTime
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // A second handler of the same concrete type is rejected even if it is a different
            // instance.
            if (Handlers.ContainsKey(handler.GetType()))
            {
                throw new ArgumentException("Handler " + handler.GetType().Name + " already registered");
            }

            Handlers.Add(handler.GetType(), handler);

            // The lambda captures apiEndpoint, so each handler's laps go to the endpoint it was
            // registered with.
            handler.OnLapCompleted += (sender, e) => {
                Handler_OnLapCompleted(sender, e, apiEndpoint);
            };

            DravevioLogger.Debug("Handler " + handler.GetType().Name + " registered");
        }
        #endregion


        #region Private methods
        private void Handler_OnLapCompleted<TSession,TLap>(object sender, LapCompletedEventArgs<TSession,TLap> e, IApiEndpoint<TSession, TLap> apiEndpoint)
            where TSession : IDravevioSession
            where TLap : IDravevioLapTime
        {
            // Queuing on the thread pool lets the handler's event thread return at once; the event
            // args supply the session, the lap and whether to notify.
            ThreadPool.QueueUserWorkItem(async o => await ProcessLap(e.Session, e.Lap, apiEndpoint, e.Notify));
        }

        /// <summary>
        /// retries counts the failed attempts so far and is 0 on the first call.
        /// </summary>
        private async Task ProcessLap<TSession, TLap>(TSession session, TLap lap, IApiEndpoint<TSession, TLap> apiEndpoint, bool notify, int retries = 0)
            where TSession : IDravevioSession
            where TLap : IDravevioLapTime
        {
            DravevioLogger.Debug("Start uploading lap ...");
            IDravevioApiResponse response;
            try
            {
                response = await apiEndpoint.SubmitLapAsync(session, lap);
            }
            catch (Exception e)
            {
                // This runs in an async void work item or timer callback, where an exception would
                // end the process; a throwing endpoint counts as a failed upload and is retried.
                DravevioLogger.Error($"Lap upload threw {e.GetType().Name}: {e.Message}");
                // ServiceUnavailable is not OK, so the switch below takes the retry path.
                response = new NewDravevioApiResponse() { StatusCode = HttpStatusCode.ServiceUnavailable };
            }

            // Only 200 counts as uploaded; every other status, including other 2xx codes, goes to
            // the retry path.
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    if(notify){
                        OnLapUploaded?.Invoke(this, lap);
                    }
                    // UploadLog is changed from pool and timer threads, not from the thread that
                    // created it, so every change holds the lock on the collection (the lock a bound
                    // view can share through EnableCollectionSynchronization).
                    lock (UploadLog) UploadLog.Add(string.Format("{0}: {1} Lap uploaded for {2} v.{3}", DateTime.Now, lap.Time.ToString(@"m\:ss\.fff"), session.SimName, session.Version));
                    DravevioLogger.Info(lap.Time.ToString(@"m\:ss\.fff") + " Lap uploaded for " + session.SimName + " v." + session.Version);
                    break;

                default:
                    // With MaxRetries 3, attempts run with retries 0, 1, 2 and 3. Failures at 0 to
                    // 2 each schedule another try, and a failure at 3 skips the lap, for four
                    // submissions in total.
                    if (retries < MaxRetries)
                    {
                        lock (UploadLog) UploadLog.Add(string.Format("{0}: {1:m\\:ss\\.fff} Lap upload failed - {2}/{3} retries - retrying again in {4} seconds.", DateTime.Now, lap.Time, retries, MaxRetries, WaitSeconds));
                        DravevioLogger.Error(string.Format("{0:m\\:ss\\.fff} Lap upload failed - {1}/{2} retries - retrying again in {3} seconds.", lap.Time, retries, MaxRetries, WaitSeconds));

                        // With WaitSeconds 3 the interval is 3000 ms; WaitSeconds is read when
                        // this retry is scheduled, so later changes affect only later retries.
                        System.Timers.Timer timer = new System.Timers.Timer(WaitSeconds * 1000);
                        timer.Elapsed += async (object sender, ElapsedEventArgs timerEventArgs) =>
                        {
                            timer.Dispose();
                            // ++retries increments the captured count before passing it on, so the
                            // next call sees one more failed attempt.
                            await ProcessLap(session, lap, apiEndpoint, notify, ++retries);
                        };
                        // Fires only once; every retry creates its own timer, disposed when it fires.
                        timer.AutoReset = false;
                        timer.Start();
                    }
                    else
                    {
                        lock (UploadLog) UploadLog.Add(string.Format("{0}: {1:m\\:ss\\.fff} Lap upload failed - {2}/{3} retries - lap skipped", DateTime.Now, lap.Time, retries, MaxRetries));
                        DravevioLogger.Error(string.Format("{0}: {1:m\\:ss\\.fff} Lap upload failed - {2}/{3} retries - lap skipped", DateTime.Now, lap.Time, retries, MaxRetries));
                    }
                    break;
            }
        }
        #endregion
    }
}
