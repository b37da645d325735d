using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{

    /// <summary>
    /// Pack = 1 keeps the fields byte-aligned so the struct matches the packet bytes without
    /// padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventDataPacket2021
    {
        public PacketHeader2021 m_header;               // Header

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] m_eventStringCode;                // Event string code

        /// <summary>
        /// Only a "PENA" code yields details; they are decoded from the full raw packet bytes
        /// passed in, not from this struct.
        /// </summary>
        public PenaltyEventDetails? GetPenaltyEventDetails(Byte[] bytes)
        {
            if(new string(m_eventStringCode) == "PENA")
            {
                return new PenaltyEventDetails().Fill(bytes);
            }

            return null;
        }
    }

    public struct FastestLapEventDetails
    {
        public byte VehicleIdx;
        public float LapTime;

        public FastestLapEventDetails Fill(byte[] bytes)
        {
            using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(bytes)))
            {
                // All Fill methods assume a 24-byte header followed by a 4-character code, with
                // the details starting right after it.
                binaryReader.ReadBytes(24); //Skip header and event code
                // ReadChars uses UTF-8 by default, so this advances 4 bytes only while those bytes
                // are single-byte characters.
                binaryReader.ReadChars(4);

                VehicleIdx = binaryReader.ReadByte();
                LapTime = binaryReader.ReadSingle();

                return this;
            }
        }
    }

    public struct RetirementEventDetails
    {
        public byte VehicleIdx;         // Vehicle index of car retiring

        public RetirementEventDetails Fill(byte[] bytes)
        {
            using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(bytes)))
            {
                binaryReader.ReadBytes(24); //Skip header and event code
                binaryReader.ReadChars(4);

                VehicleIdx = binaryReader.ReadByte();

                return this;
            }
        }
    }

    public struct TeammateInPitsEventDetails
    {
        public byte VehicleIdx;     // Vehicle index of team mate

        public TeammateInPitsEventDetails Fill(byte[] bytes)
        {
            using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(bytes)))
            {
                binaryReader.ReadBytes(24); //Skip header and event code
                binaryReader.ReadChars(4);

                VehicleIdx = binaryReader.ReadByte();

                return this;
            }
        }
    };

    public struct PenaltyEventDetails
    {
        public byte PenaltyType;                // Penalty type – see Appendices
        public byte InfringementType;           // Infringement type – see Appendices
        public byte VehicleIdx;                 // Vehicle index of the car the penalty is applied to
        public byte OtherVehicleIdx;            // Vehicle index of the other car involved
        public byte Time;                       // Time gained, or time spent doing action in seconds
        public byte LapNum;                     // Lap the penalty occurred on
        public byte PlacesGained;               // Number of places gained by this

        public PenaltyEventDetails Fill(byte[] bytes)
        {
            using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(bytes)))
            {
                binaryReader.ReadBytes(24); //Skip header and event code
                binaryReader.ReadChars(4);

                PenaltyType = binaryReader.ReadByte();
                InfringementType = binaryReader.ReadByte();
                VehicleIdx = binaryReader.ReadByte();
                OtherVehicleIdx = binaryReader.ReadByte();
                Time = binaryReader.ReadByte();
                LapNum = binaryReader.ReadByte();
                PlacesGained = binaryReader.ReadByte();

                return this;
            }
        }
    };

    public struct SpeedTrapEventDetails
    {
        public byte VehicleIdx;
        public float Speed;

        public SpeedTrapEventDetails Fill(byte[] bytes)
        {
            using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(bytes)))
            {
                binaryReader.ReadBytes(24); //Skip header and event code
                binaryReader.ReadChars(4);

                VehicleIdx = binaryReader.ReadByte();
                Speed = binaryReader.ReadSingle();

                return this;
            }
        }
    }
}
