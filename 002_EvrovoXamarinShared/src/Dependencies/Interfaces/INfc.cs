using System;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    /// <summary>
    /// An interface for reading, writing and beaming data using NFC
    /// </summary>
    public interface INfc
    {
        void StartBeam(string data);
        /// <summary>
        /// Owner keys the beam data so ClearBeamData removes only that owner's data.
        /// </summary>
        void SetBeamData(object owner, string data);
        void ClearBeamData(object owner);
        /// <summary>
        /// The result is reported through the callback, not returned.
        /// </summary>
        void EnableTagWriting(NfcMessage message, Action<TagWriteResult> callback);

        /// <summary>
        /// Flags: combine and test with bitwise checks, e.g. Enabled | BeamDisabled is 12.
        /// </summary>
        NfcStatus GetNFCStatus();

        /// <summary>
        /// Opens the NFC settings.
        /// </summary>
        void OpenNFCSettings();

        /// <summary>
        /// When once is true, the callback is meant for a single tag read.
        /// </summary>
        void SetTagReadCallback(Func<bool, string, Task> callback, bool once);
    }
}
