/*
 * Holds one recorded telemetry sample: the lap it was recorded on, its frame id, packet type,
 * elapsed time, distance and a name-keyed set of extra values.
 */
using TellaVik;
using TellaVik.Packets;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TellaVik.Utils
{
    public struct DravevioDataPacket
    {
        public int recordedOnLap;
        public uint frameId;
        public PacketTypes packetType;
        public float elapsedTime;
        public float distance;
        /// <summary>
        /// The dictionary is stored by reference, so copies of this struct share the same values.
        /// </summary>
        public Dictionary<string, object> data;

        public DravevioDataPacket(int recordedOnLap, uint frameId, PacketTypes packetType, float elapsedTime, float distance, Dictionary<string, object> data)
        {
            this.recordedOnLap = recordedOnLap;
            this.frameId = frameId;
            this.packetType = packetType;
            this.elapsedTime = elapsedTime;
            this.distance = distance;
            this.data = data;
        }
    }
}
