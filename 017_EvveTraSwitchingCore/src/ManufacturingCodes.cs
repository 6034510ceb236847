/*
 * Declares three integer codes named after manufacturers as compile-time constants.
 */
namespace EvveTra.Switching.Core
{
    public class ManufacturingCodes
    {
        public const int RayMarine = 1851;
        public const int EvveTra = 304;
        public const int Dorleren = 229;
    }
}
