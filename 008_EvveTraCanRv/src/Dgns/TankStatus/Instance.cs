/*
 * Tank instance bytes. Each second tank is its first counterpart plus 16, so GrayWaste 2 becomes
 * 18.
 */
namespace EvveTra.Can.Rv.Dgns.TankStatus
{
    public enum Instance : byte
    {
        FreshWater = 0,
        BlackWaste = 1,
        GrayWaste = 2,
        Lpg = 3,
        SecondFreshWater = 16,
        SecondBlackWaste = 17,
        SecondGrayWaste = 18,
        SecondLpg = 19
    }
}
