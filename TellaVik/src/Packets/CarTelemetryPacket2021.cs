using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// The per-car array sits between the header and the trailing single-byte fields. Those
    /// trailing fields start right after all 22 car entries, so their offsets depend on the size of
    /// CarTelemetryData2021.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTelemetryPacket2021
    {
        public PacketHeader2021 m_header;	// Header

        /// <summary>
        /// The array always has 22 entries, one per car slot; the header's m_playerCarIndex selects
        /// the player's entry.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarTelemetryData2021[] m_carTelemetryData;

        /// <summary>
        /// 255 is the closed value and is outside the 0–4 panel range.
        /// </summary>
        public byte m_mfdPanelIndex;			// Index of MFD panel open - 255 = MFD closed
										        // Single player, race – 0 = Car setup, 1 = Pits
										        // 2 = Damage, 3 =  Engine, 4 = Temperatures
										        // May vary depending on game mode
        public ButtonFlag m_buttonStatus;			// Bit flags specifying which buttons are being pressed
										        // currently - see appendices
        public byte m_mfdPanelIndexSecondaryPlayer;	// Index of MFD panel open - 255 = MFD closed
                                                    // Single player, race – 0 = Car setup, 1 = Pits
                                                    // 2 = Damage, 3 =  Engine, 4 = Temperatures
                                                    // May vary depending on game mode
        public byte m_suggestedGear;			// Suggested gear for the player (1-8)
										        // 0 if no gear suggested
    }
}
