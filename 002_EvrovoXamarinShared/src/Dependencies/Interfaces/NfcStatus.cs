/*
 * NFC capability flags as powers of two, so they combine; e.g. Enabled | BeamDisabled gives 12.
 */
using System;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    [Flags]
    public enum NfcStatus
    {
        None = 0,
        Unsupported = 1,
        Disabled = 2,
        Enabled = 4,
        BeamDisabled = 8,
        BeamUnsupported = 16,
        WriteUnsupported = 32
    }
}
