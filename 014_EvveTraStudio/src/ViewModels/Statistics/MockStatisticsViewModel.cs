/*
 * Design-time statistics with every count and limit fixed at 10, giving texts like "10/10 (100%)".
 * It uses the base constructor that wires no main window or messages.
 */
namespace EvveTra.Studio.ViewModels.Statistics
{
    public class MockStatisticsViewModel : StatisticsViewModel
    {
        public MockStatisticsViewModel()
        {
            MaxNumberOfComponents = 10;
            CurrentNumberOfComponents = 10;
            MaxMemoryUsage = 10;
            CurrentMemoryUsage = 10;
            SetStatisticsText();
        }

        public int Key { get; set; }
        public int Value { get; set; }

    }
}
