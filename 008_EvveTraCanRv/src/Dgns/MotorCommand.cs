/*
 * Motor command bytes are sums of bit values; for example, ToggleForward is 0x80 + 0x04 + 0x01 =
 * 0x85.
 */
namespace EvveTra.Can.Rv.Dgns
{
    public enum MotorCommand : byte
    {
        NoCommand = 0,
        Stop = 0x04,
        Forward = 0x80 + 0x01,
        Reverse = 0x40 + 0x01,
        ToggleForward = 0x80 + 0x04 + 0x01,
        ToggleReverse = 0x40 + 0x04 + 0x01,
        TiltForward = 0x10,
        Lock = 0x20 + 0x01,
        UnLock = 0x20 + 0x02
    }
}
