using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// The 7 leading bytes, the 48-entry name and the trailing byte are laid out back to back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantData2021
    {
        public byte m_aiControlled;				// Whether the vehicle is AI (1) or Human (0) controlled
        
        public byte m_driverId;			        // Driver id - see appendix
        
        public byte m_networkId;            		// Network id – unique identifier for network players
        
        public byte m_teamId;						// Team id
        
        public byte m_myTeam;	                // My team flag – 1 = My Team, 0 = otherwise
        
        public byte m_raceNumber;		       		// Race number of the car
        
        public byte m_nationality;					// Nationality of the driver

        /// <summary>
        /// The name is a fixed 48-entry buffer. Text ends at the first null, and the buffer is
        /// filled out to its full size regardless of name length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public char[] m_name;		// Name of participant in UTF-8 format – null terminated
										    // Will be truncated with … (U+2026) if too long
        
        public byte m_yourTelemetry;      // The player's UDP setting, 0 = restricted, 1 = public
    }

    /// <summary>
    /// m_numActiveCars is a count. Entries past it in the 22-slot array are still present and still
    /// marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantsDataPacket2021
    {
        public PacketHeader2021 m_header;			// Header

        /// <summary>
        /// Use this count to limit iteration over m_participants rather than the array length,
        /// which is always 22.
        /// </summary>
        public byte m_numActiveCars;		          // Number of active cars in the data – should match number of
        // cars on HUD

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public ParticipantData2021[] m_participants;
    }
}
