/*
 * Exposes the simulator name and the version string of a session.
 */
using System;

namespace TellaVik.Utils
{
    public interface IDravevioSession
    {
        public string SimName { get; }
        public string Version { get; }
    }
}
