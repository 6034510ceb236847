/*
 * Marks one signal entry point on a component's visual and reports where that point sits to its
 * EntryViewModel. On load it works out the end of EntryLine in the coordinates of the
 * ComponentTemplate visual and stores it in the view model's RelativePosition. It also turns the
 * view model's begin-animation and end-animation requests into direct routed events, queued on the
 * dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for EntryControl.xaml
    /// </summary>
    public partial class EntryControl : UserControl
    {
        public EntryControl()
            : base()
        {
            // Handlers are attached before InitializeComponent so that a data context set during
            // initialization is still seen.
            Loaded += EntryControl_Loaded;
            DataContextChanged += EntryControl_DataContextChanged;
            
            InitializeComponent();
        }

        private void EntryControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context that is not an EntryViewModel is ignored, and the previous view model
            // stays in use.
            var viewModel = e.NewValue as EntryViewModel;

            if (viewModel != null)
            {
                _viewModel = viewModel;
                _viewModel.BeginAnimationRequested += RaiseBeginAnimationRequestedEvent;
                _viewModel.EndAnimationRequested += RaiseEndAnimationRequestedEvent;
            }
        }

        private void EntryControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateRelativePosition();
        }

        /// <summary>
        /// Desired size returned by MeasureOverride.
        /// </summary>
        private static readonly Size OneByOne = new Size(1, 1);

        // Using a DependencyProperty as the backing store for ComponentTemplate.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ComponentTemplateProperty = DependencyProperty.Register(
            "ComponentTemplate",
            typeof(Object),
            typeof(EntryControl)
        );

        /// <summary>
        /// Expected to hold a Visual that is an ancestor of this control; RelativePosition is
        /// measured against it.
        /// </summary>
        public Object ComponentTemplate
        {
            get { return GetValue(ComponentTemplateProperty); }
            set { SetValue(ComponentTemplateProperty, value); }
        }

        private void UpdateRelativePosition()
        {
            if (ComponentTemplate != null)
            {
                var leftOffset = _viewModel.Type == SignalType.Input ? 0.0 : EntryLine.ActualWidth;
                // With a stroke thickness of 2 this gives y = 0, and with 1 it gives 0.5.
                var verticalOffset = 1 - (EntryLine.StrokeThickness / 2);
        
                var from = this;
                var to = (Visual)ComponentTemplate;
                
                // TransformToAncestor throws when the target is not an ancestor, so the position
                // is only updated when the template visual contains this control.
                if (to.IsAncestorOf(from))
                {
                    var relativePoint = EntryLine.TransformToAncestor((Visual)ComponentTemplate)
                                          .Transform(new Point(leftOffset, verticalOffset));
        
                    _viewModel.RelativePosition = relativePoint;
                }
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Reports a 1x1 desired size whatever the content is, so the entry takes almost no
            // room in its parent's layout.
            return OneByOne;
        }

        private EntryViewModel _viewModel;

        /// <summary>
        /// Direct routing raises the event only on this control, for handlers or triggers attached
        /// to it.
        /// </summary>
        public static readonly RoutedEvent BeginAnimationRequestedEvent = EventManager.RegisterRoutedEvent(
            nameof(BeginAnimationRequested),
            RoutingStrategy.Direct,
            typeof(RoutedEventHandler),
            typeof(EntryControl)
        );

        public event RoutedEventHandler BeginAnimationRequested
        {
            add { AddHandler(BeginAnimationRequestedEvent, value); }
            remove { RemoveHandler(BeginAnimationRequestedEvent, value); }
        }

        void RaiseBeginAnimationRequestedEvent()
        {
            // Queued on the dispatcher, so the view model may make the request from any thread and
            // the event is raised later on the UI thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                var args = new RoutedEventArgs(BeginAnimationRequestedEvent);
                RaiseEvent(args);
            }), DispatcherPriority.Normal);
        }

        public static readonly RoutedEvent EndAnimationRequestedEvent = EventManager.RegisterRoutedEvent(
            nameof(EndAnimationRequested),
            RoutingStrategy.Direct,
            typeof(RoutedEventHandler),
            typeof(EntryControl)
        );

        public event RoutedEventHandler EndAnimationRequested
        {
            add { AddHandler(EndAnimationRequestedEvent, value); }
            remove { RemoveHandler(EndAnimationRequestedEvent, value); }
        }

        void RaiseEndAnimationRequestedEvent()
        {
            // Queued in the same way as the begin request, so the two keep the order in which they
            // were requested.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                var args = new RoutedEventArgs(EndAnimationRequestedEvent);
                RaiseEvent(args);
            }), DispatcherPriority.Normal);
        }
    }
}
