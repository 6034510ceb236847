/*
 * Declares one byte constant, Marine, with the value 4.
 */
namespace EvveTra.Switching.Core
{
    public static class IndustryGroups
    {
        public const byte Marine = 0x004;
    }
}
