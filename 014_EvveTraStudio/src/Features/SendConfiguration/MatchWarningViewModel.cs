/*
 * Describes one matching warning: its text, a fixed level, and a status icon path built from that
 * level.
 */
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.SendConfiguration
{
    public class MatchWarningViewModel : InfrastructureViewModel
    {
        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                Set(() => Text, ref _text, value);
            }
        }

        public MatchWarningLevel Level { get; }

        public string ImageSource
        {
            // The enum member name is lowercased, so a level named Error would give
            // "/Images/Status/16x16/error.png".
            get { return "/Images/Status/16x16/" + Level.ToString().ToLower() + ".png"; }
        }

        public MatchWarningViewModel(string text, MatchWarningLevel level)
        {
            Text = text;
            Level = level;
        }
    }
}
