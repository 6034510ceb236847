using System.Windows;
using EvveTra.Infrastructure.Cloud.Common;

namespace EvveTra.Studio
{
    public partial class App : Application
    {
        /// <summary>The environment, or the mode (Flashing, CommandLine), that the Studio runs in.</summary>
        public static TargetEnvironment CurrentTargetEnvironment { get; private set; }
    }
}
