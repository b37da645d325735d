using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;

namespace TellaVik
{
    public class DravevioLogger
    {
        static readonly StreamWriter sw;
        private static readonly string LogSessionId;
        private static DateTime LastFlush { get; set; }
        // Callers log from several threads; the writer and LastFlush are used under this lock.
        private static readonly object WriteLock = new object();

        static DravevioLogger()
        {
            LogSessionId = Guid.NewGuid().ToString();
            try
            {
                var dest = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dravevio.io", "Logs");
                if (!Directory.Exists(dest))
                {
                    Directory.CreateDirectory(dest);
                }
                sw = File.AppendText(Path.Combine(dest, $"dravevio_beta_client_{LogSessionId}.log"));
                sw.AutoFlush = false;
            }
            catch (IOException e)
            {
                Crashes.TrackError(e);
            }
            catch (Exception e) // Not much we can do here...
            {
                Crashes.TrackError(e);
            }

            sw?.WriteLine("===== Session Started {0} at {1:d} {1:t} =====", LogSessionId, DateTime.Now);
            sw?.Flush();
            LastFlush = DateTime.Now;
        }

        public static void Shutdown()
        {
            lock (WriteLock)
            {
                sw?.WriteLine($"===== Session Ended {LogSessionId} at {DateTime.Now:d} {DateTime.Now:t} =====\n\n");
                sw?.Flush();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debug(
            string msg,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = -1)
        {
#if DEBUG
            LogImpl(msg, memberName, filePath, lineNumber);
#endif
        }

        public static void Info(
            string msg,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = -1)
        {
            LogImpl(msg, memberName, filePath, lineNumber, LogLevel.Info);
        }

        public static void Error(
            string msg,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = -1)
        {
            LogImpl(msg, memberName, filePath, lineNumber, LogLevel.Error);
        }

        public static void Warn(
            string msg,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = -1)
        {
            LogImpl(msg, memberName, filePath, lineNumber, LogLevel.Warn);
        }

        private static void LogImpl(string msg,
            string memberName,
            string filePath,
            int lineNumber,
            LogLevel? lvl = LogLevel.Debug)
        {
            try
            {
                var fileName = filePath.Split(Path.DirectorySeparatorChar).Last();
                var message = $"[{lvl}][{DateTime.Now:d} at {DateTime.Now:hh:mm:ss}]: {msg} by {fileName}::{memberName}:{lineNumber}";

                Trace.WriteLine(message);
                lock (WriteLock)
                {
                    sw.WriteLine(message);
                    var now = DateTime.Now;
                    if (now > LastFlush.AddMilliseconds(100))
                    {
                        LastFlush = now;
                        sw.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
