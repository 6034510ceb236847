/*
 * Builds the visual for one connection entry point on a schema shape: a small canvas holding a
 * short horizontal line and, for component and portal signals, a name label. The constructor
 * checks its arguments for the kind of parent shape, picks the entry view model, then sizes and
 * places the canvas. It also turns the line red in some portal and splitter cases. Mouse events go
 * to the entry view model, whose events start or stop a blinking opacity animation on the line and
 * switch the cursor to a no-entry sign.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

using Line = System.Windows.Shapes.Line;
using SignalType = EvveTra.Studio.Model.SignalType;


namespace EvveTra.Studio.Controls.SchemaDesigner
{
    public class EntryVisual : Canvas
    {
        /// <summary>
        /// The 2-unit-wide stroke that marks the entry; the animation and the red highlighting act
        /// on it, not on the canvas.
        /// </summary>
        private readonly Line _line;
        /// <summary>
        /// Stays null unless the entry view model has animation settings, and then the begin and
        /// end handlers are never subscribed.
        /// </summary>
        private readonly DoubleAnimation _animation;
        private readonly EntryViewModel _entryVm;
        /// <summary>
        /// Stroke captured when an animation begins, so ending it can restore the red or black line
        /// it replaced.
        /// </summary>
        private Brush _orginStrokeValue;

        /// <summary>
        /// Leaves the line, animation and view model unset and attaches no handlers.
        /// </summary>
        public EntryVisual()
        {
        }

        public EntryVisual(SchemaShape parent, VirtualCanvas canvas, SignalViewModel signal, EntryViewModel entry, SignalType? direction, double? yPos)
        {
            // Without an explicit direction, the signal's own type decides which side the entry
            // and its label sit on.
            if (!direction.HasValue && signal != null)
            {
                direction = signal.Type;
            }

            // Component entries need a signal and a vertical position. Portal and splitter entries
            // need an entry and a direction, and need a position only when a signal is given.
            if (parent is ComponentShape)
            {
                if (signal == null)
                {
                    throw new ArgumentNullException("signal");
                }
                if (!yPos.HasValue)
                {
                    throw new ArgumentNullException("yPos");
                }
            }
            else if (parent is PortalShape || parent is ConnectionSplitterShape)
            {
                if (entry == null)
                {
                    throw new ArgumentNullException("entry");
                }
                if (!direction.HasValue)
                {
                    throw new ArgumentNullException("direction");
                }
                if (!yPos.HasValue && signal != null)
                {
                    throw new ArgumentNullException("yPos");
                }

            }

            this.Width = 2;

            // Component and portal entries are a 2x2 canvas that does not clip, so the label and
            // line can draw outside it. A signal supplies both the tooltip and the entry view
            // model.
            if (parent is ComponentShape || parent is PortalShape)
            {
                this.Height = 2;
                this.SetValue(UIElement.ClipToBoundsProperty, false);

                if (signal != null)
                {
                    this.ToolTip = signal.ToolTip;
                    _entryVm = signal.Entry;
                }
                else
                {
                    _entryVm = entry;
                }

            }
            else if (parent is ConnectionSplitterShape)
            {
                // A splitter entry spans the splitter's full height from its top, so the line can
                // be centred vertically later.
                var bounds = parent.Bounds;
                this.Height = bounds.Height;
                Canvas.SetTop(this, 0);
                _entryVm = entry;

            }

            if (_entryVm.AnimationSettings != null)
            {
                // Fades opacity to 0 over 100 ms and back again, so one blink takes 200 ms. A
                // repetition count of 3 blinks three times (600 ms), and 0 means blink until the
                // end request.
                _animation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(100)))
                {
                    AutoReverse = true,
                };

                if (_entryVm.AnimationSettings.Repetitions == 0)
                {
                    _animation.RepeatBehavior = RepeatBehavior.Forever;
                }
                else
                {
                    _animation.RepeatBehavior = new RepeatBehavior(_entryVm.AnimationSettings.Repetitions);
                }

                _entryVm.BeginAnimationRequested += entryVm_BeginAnimationRequested;
                _entryVm.EndAnimationRequested += entryVm_EndAnimationRequested;
            }

            // A transparent rather than null background makes the empty parts of the canvas
            // hit-testable, so mouse enter, leave and click fire across the whole entry.
            this.Background = Brushes.Transparent;
            this.DataContext = _entryVm;

            _line = new Line
            {
                Width = 2,
                X1 = 0,
                X2 = 2,
                Y1 = 0,
                Y2 = 0,
                Stroke = Brushes.Black,
                StrokeThickness = 0.1
            };


            if (parent is ComponentShape || parent is PortalShape)
            {
                if (signal != null)
                {

                    // The label uses three quarters of the virtual canvas font size, for example
                    // 12 becomes 9.
                    var text = new TextBlock
                    {
                        VerticalAlignment = VerticalAlignment.Top,
                        FontSize = (double)canvas.GetValue(TextBlock.FontSizeProperty) * .75,
                        Text = signal.DisplayName
                    };

                    Canvas.SetTop(text, 0);

                    // Input labels are anchored at the right edge and grow leftward, while output
                    // labels are anchored at the left edge and grow rightward.
                    if (direction == SignalType.Input)
                    {
                        text.HorizontalAlignment = HorizontalAlignment.Right;
                        text.Padding = new Thickness(0, 0.6, 0.6, 0);
                        Canvas.SetRight(text, 0);
                    }
                    else
                    {
                        text.HorizontalAlignment = HorizontalAlignment.Left;
                        text.Padding = new Thickness(0.6, 0.6, 0, 0);
                        Canvas.SetLeft(text, 0);

                    }

                    if (parent is PortalShape portal)
                    {
                        var node = (PortalNodeViewModel)portal.Item;

                        // On a portal, the entry turns red when a signal with the same Guid among
                        // the node's signals from all portals, in the signal's direction, already
                        // has connections.
                        if ((signal.Type == SignalType.Input ? node.InputSignalsFromAllPortals.Where(p => p.Info.Guid == signal.Info.Guid).SelectMany(p => p.Connections).ToList().Count > 0
                            : node.OutputSignalsFromAllPortals.Where(p => p.Info.Guid == signal.Info.Guid).SelectMany(p => p.Connections).ToList().Count > 0)
                            || (signal.Type == SignalType.Input && node.InputSignalsFromAllPortals.Where(p => p.Info.Guid == signal.Info.Guid).SelectMany(p => p.Connections).ToList().Count > 0))
                        {
                            text.Foreground = Brushes.Red;
                            _line.Stroke = Brushes.Red;
                            _line.StrokeThickness = 0.3;
                        }

                    }
                    this.Children.Add(text);
                }
            }

            if (parent is ConnectionSplitterShape)
            {
                // An input splitter entry with no signal view model, or whose first signal has no
                // connection, gets a thick red line and a red "!" flush right.
                if (entry.Model.Signals.FirstOrDefault().Type == SignalType.Input)
                {
                    var signalViewModel = entry.Signals.FirstOrDefault();
                    if (signalViewModel?.Connections.FirstOrDefault() == null)
                    {
                        _line.Stroke = Brushes.Red;
                        _line.StrokeThickness = 0.3;
                        var text = new TextBlock
                        {
                            VerticalAlignment = VerticalAlignment.Top,
                            FontSize = (double)canvas.GetValue(TextBlock.FontSizeProperty) * .75,
                            Text = "!",
                            Foreground = Brushes.Red,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Padding = new Thickness(0, 1.2, 1.2, 0),
                        };

                        Canvas.SetRight(text, 0);
                        this.Children.Add(text);
                    }
                }
            }


            if (parent is ComponentShape || parent is PortalShape)
            {
                Canvas.SetBottom(_line, 0);
                Canvas.SetRight(_line, 0);
                _line.HorizontalAlignment = direction == SignalType.Input ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
            else if (parent is ConnectionSplitterShape)
            {
                // Subtracting 0.05, half the default 0.1 stroke thickness, centres the line on the
                // splitter's vertical midpoint.
                Canvas.SetTop(_line, parent.Bounds.Height / 2 - .05);
                Canvas.SetLeft(_line, 0);
                _line.HorizontalAlignment = HorizontalAlignment.Left;
            }
            this.Children.Add(_line);

            if (parent is ComponentShape || parent is PortalShape)
            {
                if (yPos.HasValue)
                {
                    Canvas.SetTop(this, yPos.Value);
                }

                if (signal != null)
                {
                    Canvas.SetTop(this, yPos.Value);
                }

                // Inputs sit flush against the right edge of the containing canvas. Outputs start
                // at x equal to the parent shape's width.
                if (direction == SignalType.Input)
                {
                    Canvas.SetRight(this, 0);
                }
                else
                {
                    Canvas.SetLeft(this, parent.Bounds.Width);

                }
            }
            else if (parent is ConnectionSplitterShape)
            {
                if (direction == SignalType.Input)
                {
                    Canvas.SetRight(this, 0);
                }
                else
                {
                    Canvas.SetLeft(this, parent.Bounds.Width);
                }
            }

            this.MouseLeftButtonDown += entry_MouseLeftButtonDown;
            this.MouseEnter += entry_MouseEnter;
            this.MouseLeave += entry_MouseLeave;

            // These show a no-entry cursor while hovering. The arrow cursor comes back only when
            // the mouse leaves.
            _entryVm.CanNotCloseCurrentConnection += () => SetCursor(this, Cursors.No);
            _entryVm.CanNotStartCurrentConnection += () => SetCursor(this, Cursors.No);
        }

        private void entryVm_BeginAnimationRequested()
        {
            _line.BeginAnimation(OpacityProperty, _animation);

            // The stroke is saved before any colour change so that the end handler can restore it.
            _orginStrokeValue = _line.Stroke;
            var color = _entryVm.AnimationSettings.Color;
            if (!color.IsEmpty)
            {
                // The settings colour is copied channel by channel into a WPF colour. An empty
                // colour keeps the current stroke and only blinks.
                _line.Stroke = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        private void entryVm_EndAnimationRequested()
        {
            // Replaces the running opacity animation with a new, unconfigured animation, then
            // restores the stroke saved by the begin handler.
            _line.BeginAnimation(OpacityProperty, new DoubleAnimation());
            _line.Stroke = _orginStrokeValue;
        }

        private static void SetCursor(Canvas entry, Cursor cursor)
        {
            // Assigns only on change, so repeated no-entry notifications do not set the property
            // again.
            if (entry.Cursor != cursor)
                entry.Cursor = cursor;
        }

        private void entry_MouseLeave(object sender, MouseEventArgs e)
        {
            var canvas = sender as Canvas;
            // Undoes the hover highlight and resets any no-entry cursor set during the hover.
            canvas.Background = Brushes.Transparent;
            _entryVm.HandleMouseLeave();
            SetCursor(canvas, Cursors.Arrow);
        }

        private void entry_MouseEnter(object sender, MouseEventArgs e)
        {
            var canvas = sender as Canvas;
            canvas.Background = Brushes.LightBlue;
            _entryVm.HandleMouseEnter();
        }

        private void entry_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click reports the entry's absolute position from the view model, not the mouse
            // location, so connections attach at the entry point itself.
            var position = new Point(_entryVm.AbsolutePosition.X, _entryVm.AbsolutePosition.Y);
            _entryVm.HandleClicked(position);

            // Marking the event handled stops it from bubbling up to the shape that contains the
            // entry.
            e.Handled = true;
        }
    }
}
