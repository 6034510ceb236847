/*
 * Leveling operation mode byte values, mixing implicit numbering with explicit jumps that start
 * numbered groups.
 */
namespace EvveTra.Can.Rv.Dgns.LevelingControl
{
    public enum LevelingStatusOperationMode: byte
    {
        Inactive = 0,
        /// <summary>
        /// Implicit numbering runs from here, 1, up to Squat at 14.
        /// </summary>
        SuspensionRaise, //00001
        SuspensionDump,
        StoreActive,
        ManualAirLeveling, // 2Bias,3point, or multipoint
        AutomaticAirLevelingStarted,
        StartDeployKickDownJacks,
        ManualHydraulicLeveling,
        AutomaticHydraulicElectricLevelingStarted,
        KneelStarted,
        AutoHitchHeight,
        AbortFunction,
        CareenLeft,
        CareenRight,
        Squat,
        /// <summary>
        /// After 34, the explicit starts 41, 51, 71 and 81 each begin a run of four, such as
        /// ManualAirLevelingBiaxMode at 42 and AutomaticHydraulicLevelingMultiPoint5Mode at 84.
        /// </summary>
        JackCalibrationMode = 34,
        ManualAirLeveling4Point = 41,
        ManualAirLevelingBiaxMode,
        ManualAirLeveling3PointMode,
        ManualAirLevelingMultiPointMode5,
        AutomaticAirLeveling4Point = 51,
        AutomaticAirLeveling,
        AutomaticAirLeveling3PointMode,
        AutomaticAirLevelingMultiPointMode5,
        ManualHydraulicElectricLeveling4Point = 71,
        ManualHydraulicElectricLevelingBiaxMode,
        ManualHydraulicElectricLeveling3PointMode,
        ManualHydraulicElectricLevelingMultiPointMode5,
        AutomaticHydraulicLeveling4PointMode = 81,
        AutomaticHydraulicLevelingBiaxMode,
        AutomaticHydraulicLeveling3PointMode,
        AutomaticHydraulicLevelingMultiPoint5Mode,
        ClearJackError = 99
    }
}
