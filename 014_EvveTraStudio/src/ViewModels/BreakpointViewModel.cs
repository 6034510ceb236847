/*
 * Wraps a Breakpoint model for a view. X and Y write through to the model, and only on an actual
 * change do they notify both the coordinate and the derived WinPoint. OriginalPosition is a
 * separately stored point that is not tied to the model.
 */
using System.Windows;
using EvveTra.Studio.Model;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels
{
    public class BreakpointViewModel : ViewModelBase
    {
        public Breakpoint Breakpoint { get; set; }

        public Point OriginalPosition { get; set; }

        /// <summary>
        /// Built fresh on every read from the model, so it has no setter and relies on the X and Y
        /// setters to announce changes.
        /// </summary>
        public Point WinPoint => new Point(Breakpoint.X, Breakpoint.Y);

        public int X
        {
            get => Breakpoint.X;

            set
            {
                if (Breakpoint.X != value)
                {
                    Breakpoint.X = value;

                    RaisePropertyChanged(() => WinPoint);
                    RaisePropertyChanged(() => X);
                }
            }
        }

        public int Y
        {
            get => Breakpoint.Y;

            set
            {
                if (Breakpoint.Y != value)
                {
                    Breakpoint.Y = value;

                    RaisePropertyChanged(() => WinPoint);
                    RaisePropertyChanged(() => Y);
                }
            }
        }

        public BreakpointViewModel(Breakpoint breakpoint)
        {
            Breakpoint = breakpoint;
        }
    }
}
