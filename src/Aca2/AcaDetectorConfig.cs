/*
 * Wraps a single unsigned 32-bit value in a fixed memory layout and prints it as text.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Aca2
{
    /// <summary>
    /// With one UInt32 field and Pack = 1, the struct occupies exactly four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AcaDetectorConfig
    {
        private UInt32 Detector;

        public override string ToString()
        {
            return $"Detector flag: {this.Detector}";
        }
    }

}
