/*
 * A channel's main setting, copied by Id and Name into the export.
 */
namespace EvveTra.Studio.Features.Export.Models
{
    public class MainSetting
    {
        public uint Id { get; set; }
        public string Name { get; set; }
    }
}
