using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// With Pack = 1, each car's status entry is laid out back to back inside the 22-entry array.
    /// Changing any field size shifts every later car.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarStatusData2021
    {

        public byte m_tractionControl;				// 0 (off) - 2 (high)
        public byte m_antiLockBrakes;				// 0 (off) - 1 (on)
        public byte m_fuelMix;						// Fuel mix - 0 = lean, 1 = standard, 2 = rich, 3 = max
        public byte m_frontBrakeBias;					// Front brake bias (percentage)
        public byte m_pitLimiterStatus;				// Pit limiter status - 0 = off, 1 = on
        /// <summary>
        /// The fuel mass and capacity are in the same unit, so their ratio gives the tank fraction.
        /// </summary>
        public float m_fuelInTank;			            // Current fuel mass
        public float m_fuelCapacity;		            // Fuel capacity
        public float m_fuelRemainingLaps;		        // Fuel remaining in terms of laps (value on MFD)
        public UInt16 m_maxRPM;						    // Cars max RPM, point of rev limiter
        public UInt16 m_idleRPM;						// Cars idle RPM
        public byte m_maxGears;						// Maximum number of gears
        /// <summary>
        /// This is an unsigned byte, so it cannot hold the -1 noted in the comment.
        /// </summary>
        public byte m_drsAllowed;					    // 0 = not allowed, 1 = allowed, -1 = unknown

        /// <summary>
        /// This is a 2-byte distance in metres. 0 means unavailable, so a car 0 metres from
        /// activation cannot be told apart from "not available".
        /// </summary>
        public UInt16 m_drsActivationDistance;			// 0 = DRS not available, non-zero - DRS will be available
                                                        // in [X] metres

        public byte m_actualTyreCompound;				// F1 Modern - 16 = C5, 17 = C4, 18 = C3, 19 = C2, 20 = C1
                                                        // F1 Classic - 7 = soft, 8 = medium, 9 = hard
                                                        // 10 = wet, 19 = dry
                                                        // F2 – 11 = super soft, 12 = soft, 13 = medium, 14 = hard
                                                        // 15 = wet, 19 = dry
        public byte m_visualTyreCompound;				// F1 visual (can be different from actual compound)
                                                        // 16 = soft, 17 = medium, 18 = hard, 7 = inter, 8 = wet
                                                        // F1 Classic – same as above
                                                        // F2 ‘19, 15 = wet, 19 = dry, 20 = super soft, 21 = soft
                                                        // 22 = medium, 23 = hard
        public byte m_tyresAgeLaps;					    // Age in laps of the current set of tyres
        /// <summary>
        /// This is signed so that -1 can mark an unknown flag.
        /// </summary>
        public sbyte m_vehicleFiaFlags;				// -1 = invalid/unknown, 0 = none, 1 = green
                                                        // 2 = blue, 3 = yellow, 4 = red
        /// <summary>
        /// This is a 4-byte float in Joules.
        /// </summary>
        public float m_ersStoreEnergy;				    // ERS energy store in Joules
        public byte m_ersDeployMode;					// ERS deployment mode, 0 = none, 1 = medium
                                                        // 2 = overtake, 3 = hotlap
        public float m_ersHarvestedThisLapMGUK;		// ERS energy harvested this lap by MGU-K
        public float m_ersHarvestedThisLapMGUH;		// ERS energy harvested this lap by MGU-H
        public float m_ersDeployedThisLap;				// ERS energy deployed this lap
        /// <summary>
        /// This is the last field, so the entry ends right after this byte.
        /// </summary>
        public byte m_networkPaused;					// Whether the car is paused in a network game
    }
}
