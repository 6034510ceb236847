using System.ComponentModel;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// How far a firmware bundle is released: built on this machine only, or published to the
    /// cloud as beta, release candidate or final release.
    /// </summary>
    public enum ReleaseType
    {
        [Description("Local")]
        Local,
        [Description("Beta")]
        Beta,
        [Description("Release candidate")]
        Rc,
        [Description("Final release")]
        Final
    }
}
