/*
 * Holds the integer command code GetFile as a shared constant.
 */
namespace SOLRENEX.Welravik.Common
{
    public static class DFStoreCommand
    {
        public const int GetFile = 350;
    }
}
