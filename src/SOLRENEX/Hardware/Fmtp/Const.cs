/*
 * Shared constants; FmtpSerializer writes PACKET_HDR at the start of each frame.
 */
namespace SOLRENEX.Hardware.Fmtp
{
    public class Const
    {
        public const int PACKET_HDR = 0x50544D46;

        public const uint DEFAULT_DEVICE_ID = 1;

    }
}
