/*
 * Reads telemetry from a memory-mapped file and exposes it through the IRSdkTelemetryAccess base.
 * UpdateData reads the header first. It re-reads variable headers when the header version rises,
 * and starts a background session-info read when the session counter rises. ReadBuffers then uses
 * that header to copy each newer variable buffer into a queue in ascending tick order. NextBuffer
 * hands them out one at a time, tracking skipped ticks and all-zero buffers. Callers therefore
 * need UpdateData, then ReadBuffers, then NextBuffer until it returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace TellaVik.Utils.IRSdk
{
	public class IRSdkSharedMemoryAccess : IRSdkTelemetryAccess, IDisposable
	{
		private bool disposedValue;

		private MemoryMappedFile MappedFile { get; }

		private int CurrentHeaderVersion { get; set; }

		private int CurrentBufferTickCount { get; set; }

		private int SessionInfoUpdate { get; set; }

		public override DateTime LastUpdate { get; protected set; }
		/// <summary>
		/// This is computed from the last header read on each access, checking only the first
		/// numBuf entries. Assignments are ignored.
		/// </summary>
		public override bool IsNewDataAvailable
		{
			get => Header.varBuf
				.Take(Header.numBuf)
				.Any(x => x.tickCount > CurrentBufferTickCount);
			protected set { }
		}

		private Queue<(IRSdkVarBuf, byte[])> BufferQueue { get; }

		public override byte[] CurrentDataBuffer { get; protected set; }

		public override bool IsNullBuffer { get; protected set; }

		public int SkippedFrames { get; private set; }

		/// <summary>
		/// Despite the name, this is the tick count of the last consumed buffer, not a buffer
		/// index.
		/// </summary>
		public override int CurrentBufferNumber
		{
			get
			{
				return CurrentBufferTickCount;
			}

			protected set
			{
				CurrentBufferTickCount = value;
			}
		}

		public IRSdkSharedMemoryAccess(MemoryMappedFile memoryMappedFile)
		{
			MappedFile = memoryMappedFile;
			BufferQueue = new Queue<(IRSdkVarBuf, byte[])>();
			// Starting at -1 means the first UpdateData loads variable headers for any header
			// version of zero or more.
			CurrentHeaderVersion = -1;
			VariableHeaders = new Dictionary<string, IRSdkVarHeader>();
			SessionInfo = new Dictionary<string, object>();
		}

		/// <summary>
		/// The finalizer only logs the skipped-frame total. Dispose suppresses finalization, so the
		/// total is logged only for instances that were never disposed.
		/// </summary>
		~IRSdkSharedMemoryAccess()
		{
			DravevioLogger.Debug($"Skipped frames from iRacing: {SkippedFrames}");
		}

		protected override System.IO.Stream CreateViewStream(int offset, int size)
		{
			return MappedFile.CreateViewStream(offset, size);
		}

		public override void UpdateData()
		{
			using (var headerStream = CreateViewStream())
			{
				Header = ReadHeader(headerStream);
			}
			if (Header.ver > CurrentHeaderVersion) // Update only when new version is found
			{
				try
				{
					using (var stream = CreateViewStream(Header.varHeaderOffset, Marshal.SizeOf(typeof(IRSdkVarHeader)) * Header.numVars))
					{
						VariableHeaders = ReadVariableHeaders(stream);
					}
				}
				catch (InvalidOperationException ex)
				{
					DravevioLogger.Error("Error while updating variable headers - skipping update");
					var ctx = new Dictionary<string, string>
					{
						{ "HeaderVersion", Header.ver.ToString() },
						{ "CurrentHeaderVersion", CurrentHeaderVersion.ToString() },
						{ "HeaderNumVars", Header.numVars.ToString() },
						{ "HeaderVarHeaderOffset", Header.varHeaderOffset.ToString() },
						{ "VarHeadersSize", (Marshal.SizeOf(typeof(IRSdkVarHeader)) * Header.numVars).ToString() }
					};
					using (var stream = CreateViewStream(Header.varHeaderOffset, Marshal.SizeOf(typeof(IRSdkVarHeader)) * Header.numVars))
					{
						byte[] rawHeaders = new byte[stream.Length];
						stream.Read(rawHeaders, 0, rawHeaders.Length);
						Microsoft.AppCenter.Crashes.Crashes.TrackError(
							ex,
							ctx,
							Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithBinary(
								rawHeaders,
								"VarHeadersDump",
								$"IRSdkVarHeader[{Header.numVars}]"
							)
						);
					}

				}
				// This is set even after a failure, so the same version is not retried until the
				// header version rises again.
				CurrentHeaderVersion = Header.ver;
			}

			LastUpdate = DateTime.Now;
			// This is replaced with a zeroed array of the current buffer length. NextBuffer later
			// swaps in the real data.
			CurrentDataBuffer = new byte[Header.bufLen];

			if (Header.sessionInfoUpdate > SessionInfoUpdate)
			{
				SessionInfoUpdate = Header.sessionInfoUpdate;
				// This runs concurrently with the telemetry loop. UpdateSessionData reads Header
				// when it actually runs, which may be after a later UpdateData.
				Task.Run(UpdateSessionData);
			}
		}

		private void UpdateSessionData()
		{

			using (var stream = CreateViewStream(Header.sessionInfoOffset, Header.sessionInfoLen))
			{
				SessionInfo = ReadSessionInfo(stream);
			}
			// Listeners receive the counter value current at this point.
			this.OnSessionDataUpdated(SessionInfoUpdate);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				// The mapped file is released only on an explicit Dispose. disposedValue makes
				// repeated calls do nothing.
				if (disposing)
				{
					MappedFile.Dispose();
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		public override void ReadBuffers()
		{
			// Buffers queued earlier but never consumed through NextBuffer are dropped here.
			BufferQueue.Clear();
			// Foreach ordered buffer
			var result = from x in Header.varBuf.Take(Header.numBuf)
						 where x.tickCount > CurrentBufferTickCount
						 orderby x.tickCount
						 select x;
			// Count() enumerates the query, and the foreach below enumerates it again against the
			// same Header.
			if (result.Count() > 2)
			{
				DravevioLogger.Info("Reading more than two buffers at once - maybe telemetry loop is running to slow");
			}
			foreach (var vbuf in result)
			{
				// Initialize data buffer
				var dataBuffer = new byte[Header.bufLen];
				// Read from memory
				using (var dataStream = MappedFile.CreateViewStream(vbuf.bufOffset, Header.bufLen))
				{
					dataStream.Read(dataBuffer, 0, Header.bufLen);
				}
				BufferQueue.Enqueue((vbuf, dataBuffer));
			}
		}

		public override bool NextBuffer()
		{
			if (BufferQueue.Count == 0)
				return false;

			var (vbuf, dataBuffer) = BufferQueue.Dequeue();

			if (vbuf.tickCount < CurrentBufferTickCount)
			{
				DravevioLogger.Info($"Buffer reset detected! Current buffer {CurrentBufferTickCount} - shared mem buffer {vbuf.tickCount}");
			}
			else if (vbuf.tickCount > CurrentBufferTickCount + 1)
			{
				DravevioLogger.Error($"Buffer skipped betweens ticks {CurrentBufferTickCount} and {vbuf.tickCount}");
				SkippedFrames += vbuf.tickCount - (CurrentBufferTickCount + 1);
			}
			// Older and newer ticks are both accepted as the new position. The checks above only
			// log and count.
			CurrentBufferTickCount = vbuf.tickCount;
			CurrentDataBuffer = dataBuffer;

			// An all-zero buffer is still consumed and NextBuffer still returns true, so callers
			// must check IsNullBuffer.
			if (CurrentDataBuffer.All(x => x == 0))
			{
				DravevioLogger.Error($"Buffer {CurrentBufferTickCount} was empty");
				IsNullBuffer = true;
			}
			else
			{
				IsNullBuffer = false;
			}

			return true;
		}
	}
}
