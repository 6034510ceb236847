/*
 * Steps reported while configuring Evvetra ids; there is only one.
 */
namespace EvveTra.Switching.Services.EvveTraId
{
    public enum ConfigureEvvetraIdsStep
    {
        ConfigureEvvetraIds,
    }
}
