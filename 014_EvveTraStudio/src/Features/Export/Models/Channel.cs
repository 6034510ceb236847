/*
 * A serializable record for one exported channel: its number and name, plus main and sub settings,
 * each of which may be null.
 */
using System;

namespace EvveTra.Studio.Features.Export.Models
{
    [Serializable]
    public class Channel
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public MainSetting MainSetting { get; set; }
        public SubSetting SubSetting { get; set; }
    }
}
