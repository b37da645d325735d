/*
 * Reads a recorded telemetry file from disk one record at a time through the IRSdk base class.
 * UpdateData must run first: it loads the main header, the disk sub-header that follows it, the
 * variable headers and, when the update counter has risen, the session info, and then checks
 * whether records remain. Each NextBuffer call then copies the next fixed-length record into
 * CurrentDataBuffer until the disk header's record count is reached. The file is reopened with
 * shared read-write access for every read, so no handle stays open between calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TellaVik.Utils;
using System.IO.Abstractions;

namespace TellaVik.Utils.IRSdk
{
    public sealed class IRSdkTelemetryFileAccess : IRSdkTelemetryAccess
    {
        private IFileSystem FileSystem { get; }

        #region Properties
        public string FilePath { get; }
        private int LastSessionUpdate { get; set; }

        override public int CurrentBufferNumber { get; protected set; }
        public IRSdkDiskSubHeader DiskHeader { get; private set; }

        override public DateTime LastUpdate { get; protected set; }
        override public bool IsNewDataAvailable { get; protected set; }
        override public byte[] CurrentDataBuffer { get; protected set; }
        override public bool IsNullBuffer { get; protected set; }
        #endregion

        #region Constructor
        public IRSdkTelemetryFileAccess(string filePath, IFileSystem fileSystem = null)
        {
            // Without an IFileSystem argument the real file system is used.
            FileSystem = fileSystem ?? new FileSystem();
            FilePath = filePath;

            CurrentDataBuffer = null;
            CurrentBufferNumber = 0;
            // -1 lies below any non-negative session info update counter, so the first UpdateData
            // reads the session info.
            LastSessionUpdate = -1;
        }
        #endregion

        #region Overridden Functions
        protected override Stream CreateViewStream(int pos, int size)
        {
            using (var stream = FileSystem.FileStream.Create(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // A negative position or size, or one beyond the file length, throws; the bytes
                // are copied into a MemoryStream so the file is closed before the caller parses
                // them.
                if (pos < 0 || size < 0 || pos > stream.Length || size > stream.Length)
                {
                    throw new InvalidOperationException($"Requested range at position {pos} with size {size} lies outside the telemetry file");
                }

                byte[] data = new byte[size];
                stream.Position = pos;
                stream.Read(data, 0, size);

                return new MemoryStream(data);
            }
        }

        public override void UpdateData()
        {
            using (var byteStream = CreateViewStream(0, Marshal.SizeOf<IRSdkHeader>()))
            {
                Header = ReadHeader(byteStream);
            }

            // The disk sub-header sits directly after the main header, so its position is the
            // header's marshalled size.
            using (var diskHeaderStream = CreateViewStream(Marshal.SizeOf<IRSdkHeader>(), Marshal.SizeOf<IRSdkDiskSubHeader>()))
            {
                DiskHeader = ReadDiskHeader(diskHeaderStream);
            }

            // Multiplying in long lets an oversized or negative numVars be caught here instead of
            // overflowing int.
            long varHeaderSize = (long)Header.numVars * Marshal.SizeOf<IRSdkVarHeader>();
            if (varHeaderSize < 0 || varHeaderSize > int.MaxValue)
            {
                throw new InvalidOperationException($"Invalid variable header count {Header.numVars} in telemetry file");
            }

            using (var byteStream = CreateViewStream(Header.varHeaderOffset, (int)varHeaderSize))
            {
                VariableHeaders = ReadVariableHeaders(byteStream);
            }

            // Session info is re-read only when the header's update counter exceeds the last one
            // read.
            if (Header.sessionInfoUpdate > LastSessionUpdate)
            {
                using (var byteStream = CreateViewStream(Header.sessionInfoOffset, Header.sessionInfoLen))
                {
                    SessionInfo = ReadSessionInfo(byteStream);
                }

                LastSessionUpdate = Header.sessionInfoUpdate;
            }

            // Computed after DiskHeader is loaded, so NextBuffer knows whether records remain.
            IsNewDataAvailable = CheckNewDataAvailable();
        }

        public static IRSdkDiskSubHeader ReadDiskHeader(Stream byteStream)
        {
            try
            {
                return (new BinaryReader(byteStream))
                    .ReadBytes(Marshal.SizeOf<IRSdkDiskSubHeader>())
                    .ByteArrayToStructure<IRSdkDiskSubHeader>();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                throw new InvalidOperationException("Failed to read the disk header - see inner exception", ex);
            }
        }

        public override void ReadBuffers()
        {
        }

        /// <summary>
        /// Loads the buffer at CurrentBufferNumber, located from the first varBuf offset plus
        /// bufLen per record, and moves CurrentBufferNumber on to the next record.
        /// </summary>
        public override bool NextBuffer()
        {
            // Before UpdateData, or after the last record, nothing is read and false is returned.
            if(!IsNewDataAvailable)
            {
                return false;
            }

            try
            {
                // The long cast avoids int overflow; with bufOffset 4096 and bufLen 512, record 3
                // starts at 4096 + 3 × 512 = 5632.
                long offset = Header.varBuf[0].bufOffset + ((long)CurrentBufferNumber * Header.bufLen);
                byte[] data;

                using (var accessor = FileSystem.FileStream.Create(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (Header.bufLen < 0 || Header.bufLen > accessor.Length || offset < 0 || offset > accessor.Length)
                    {
                        throw new InvalidOperationException($"Buffer at offset {offset} with length {Header.bufLen} lies outside the telemetry file");
                    }

                    data = new byte[Header.bufLen];
                    accessor.Position = offset;
                    accessor.Read(data, 0, Header.bufLen);
                }

                CurrentDataBuffer = data;
                // Advancing after the read makes CurrentBufferNumber count the records read; once
                // it equals SessionRecordCount, IsNewDataAvailable turns false.
                CurrentBufferNumber++;
                IsNewDataAvailable = CheckNewDataAvailable();
                return true;
            }
            catch(Exception ex) when (ex is ArgumentException || ex is IOException || ex is ObjectDisposedException)
            {
                throw new InvalidOperationException($"Failed to forward buffer to next entry - see inner exception", ex);
            }
        }
        #endregion

        #region Functions
        private bool CheckNewDataAvailable()
        {
            return DiskHeader.SessionRecordCount > CurrentBufferNumber;
        }
        #endregion
    }
}
