/*
 * Carries one integer card id for an NFC message.
 */
namespace Evrovo.Xamarin.Shared.DTO.NFC
{
    public class NFCMessage
    {
        public int cardID { get; set; }
    }
}
