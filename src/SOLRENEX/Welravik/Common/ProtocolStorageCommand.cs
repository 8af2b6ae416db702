/*
 * Defines command codes 500 to 502 for storing one slot and reading one or all slots.
 */
namespace SOLRENEX.Welravik.Common
{
    public static class ProtocolStorageCommand
    {
        public const int StoreSlot = 500;
        public const int ReadSlot = 501;
        public const int ReadSlots = 502;
    }
}
