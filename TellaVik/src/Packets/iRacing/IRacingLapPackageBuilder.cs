/*
 * Collects telemetry frames for one lap and turns them into an IRacingLapPackage. Frames arrive
 * through AddFrame after StartLap; the builder marks the lap invalid on any off-track frame,
 * records which source file each frame range came from, and tracks the current and next sector
 * after SetSectors. GetPackage snapshots the result, and Reset prepares the builder for the next
 * lap.
 */
using TellaVik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaVik.Packets.iRacing
{
    public class IRacingLapPackageBuilder
    {
        private readonly Dictionary<string, (int StartFrame, int EndFrame)> _linkedFileSources;
        private List<IRacingTelemetryFrame> TelemetryFrames { get; }
        public IReadOnlyDictionary<string, (int StartFrame, int EndFrame)> LinkedFileSources { get => _linkedFileSources; }

        public IRacingTelemetryFrame LastFrame { get; private set; }

        private List<IRacingSectorTime> SectorTimes { get; }
        public IRacingSectorTime CurrentSector { get; private set; }
        public IRacingSectorTime NextSector { get; private set; }

        public TimeSpan LapStartOffset { get; private set; }

        public bool ValidLap { get; private set; }

        public bool Active { get; private set; }

        public bool DriverTeleported { get; set; }

        public IRacingLapPackageBuilder()
        {
            _linkedFileSources = new Dictionary<string, (int StartFrame, int EndFrame)>();
            TelemetryFrames = new List<IRacingTelemetryFrame>();
            SectorTimes = new List<IRacingSectorTime>();
            ValidLap = true;
        }

        /// <summary>
        /// Clears frames, file ranges and sectors and makes the lap valid and inactive again;
        /// LastFrame, LapStartOffset and both sector pointers keep their values.
        /// </summary>
        public void Reset()
        {
            _linkedFileSources.Clear();
            TelemetryFrames.Clear();
            SectorTimes.Clear();
            ValidLap = true;
            Active = false;
            DriverTeleported = false;
        }

        public void StartLap(TimeSpan lapStartOffset)
        {
            Active = true;
            LapStartOffset = lapStartOffset;
        }

        public void AddFrame(IRacingTelemetryFrame newFrame, string currentFileName)
        {
            if (newFrame == null)
                throw new ArgumentNullException("newFrame");

            int frameNr = TelemetryFrames.Count;
            TelemetryFrames.Add(newFrame);

            // A single frame off the track surface marks the whole lap invalid until Reset.
            if (newFrame.TrackSurface != Utils.IRSdk.IRSdkTrkLoc.OnTrack)
            {
                ValidLap = false;
            }

            // A file's range starts at the first frame added under its name, and its end moves to
            // each later frame; frames 0 to 4 from a and 5 to 7 from b give a (0, 4) and b (5, 7).
            // A null or empty name adds no range.
            if (!string.IsNullOrEmpty(currentFileName))
            {
                if (_linkedFileSources.ContainsKey(currentFileName))
                {
                    _linkedFileSources[currentFileName] = (StartFrame: _linkedFileSources[currentFileName].StartFrame, EndFrame: frameNr);
                }
                else
                {
                    _linkedFileSources.Add(currentFileName, (StartFrame: frameNr, EndFrame: frameNr));
                }
            }

            LastFrame = newFrame;
        }

        public void PatchFrameByNr(IRacingTelemetryFrame patchFrame, int frameNr)
        {
            if (patchFrame == null)
                throw new ArgumentNullException("patchFrame");

            TelemetryFrames[frameNr] = patchFrame;
        }

        public void PatchFrameByNr(IRacingTelemetryFrame patchFrame, Action<IRacingTelemetryFrame, IRacingTelemetryFrame> patchFunc, int frameNr)
        {
            if (patchFrame == null)
                throw new ArgumentNullException("patchFrame");

            if (patchFunc == null)
                throw new ArgumentNullException("patchFunc");

            // The stored frame is passed as the second argument; unlike the other overload, the
            // list entry is not replaced, so any change has to be made to that object in place.
            patchFunc.Invoke(patchFrame, TelemetryFrames[frameNr]);
        }

        public IRacingLapPackage GetPackage()
        {
            // ToArray copies both lists, so a later Reset or AddFrame does not change the returned
            // package; the sector objects themselves are shared.
            return new IRacingLapPackage(TelemetryFrames.ToArray())
            {
                ValidLap = ValidLap,
                SectorTimes = SectorTimes.ToArray(),
                DidTeleport = DriverTeleported
            };
        }

        public IEnumerable<IRacingTelemetryFrame> GetLastFrames(int number)
        {
            return TelemetryFrames.TakeLast(number);
        }

        public IEnumerable<IRacingSectorTime> GetSectorTimes()
        {
            return SectorTimes;
        }

        public void SetSectors(IEnumerable<float> sectorStartPcts)
        {
            SectorTimes.Clear();
            // Sectors are numbered from 1 in input order, so start fractions 0, 0.4 and 0.7 become
            // sectors 1, 2 and 3, each with a zero time.
            foreach (var (Index, StartPct) in sectorStartPcts.Select((x, i) => (i, x)))
            {
                SectorTimes.Add(new IRacingSectorTime
                {
                    SectorNumber = Index + 1,
                    Time = TimeSpan.Zero,
                    StartPct = StartPct
                });
            }

            CurrentSector = null;
            NextSector = SectorTimes.FirstOrDefault();
        }

        public void MoveToNextSector()
        {
            if (NextSector == null)
            {
                CurrentSector = null;
                return;
            }

            // With three sectors, the first call makes sector 1 current and 2 next, the third
            // makes 3 current and none next, and the fourth clears CurrentSector.
            var nextSectorIndex = SectorTimes.IndexOf(NextSector);
            CurrentSector = NextSector;
            NextSector = SectorTimes.ElementAtOrDefault(++nextSectorIndex);
        }
    }
}
