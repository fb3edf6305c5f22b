/*
 * Carries one integer card identifier, which is 0 when never set.
 */
namespace ralriNia.DTO.NFC
{
    public class NFCMessage
    {
        public int cardID { get; set; }
    }
}
