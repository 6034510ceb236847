/*
 * Draws one connection in the schema designer as a polyline made of the start point, the
 * breakpoints and the end point. ConnectionPath is rebuilt whenever an end signal's entry moves or
 * the breakpoint collection or one of its breakpoints changes. Setting StartSignal or EndSignal
 * swaps the observers on that signal's entry position and name. Either end may stay null while a
 * connection is being drawn, and CloseConnection later fills the missing end. Tombstone detaches
 * both ends before it drops the breakpoint proxy.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvveTra.Studio.ViewModels
{
    using Math = System.Math;
    public class ConnectionViewModel : SchemaItemViewModel
    {
        #region Private Fields

        private Brush _stroke;
        private SignalViewModel _startSignal;
        private SignalViewModel _endSignal;
        private Point? _startPoint;
        private Point? _endPoint;
        private PointCollection _connectionPath;
        private PropertyObserver<EntryViewModel> _startPropertyObserver;
        private PropertyObserver<EntryViewModel> _endPropertyObserver;

        #endregion

        #region Properties

        public Connection Model => SchemaItem as Connection;

        public string Text => GetText();

        public Brush Stroke
        {
            // A null brush is stored as black, and the setter writes the brush's string form into
            // Model.StrokeColor so the model carries the colour.
            get => _stroke ?? Brushes.Black;
            set
            {
                _stroke = value ?? Brushes.Black;

                if (_stroke != null && Model != null)
                {
                    Model.StrokeColor = _stroke.ToString();
                }

                RaisePropertyChanged(() => Stroke);
            }
        }

        public bool IsNew { get; set; }

        public SignalViewModel StartSignal
        {
            get => _startSignal;
            set
            {
                SetStartSignal(value);
                RaisePropertyChanged(() => StartSignal);
                RaisePropertyChanged(() => Text);
            }
        }

        public SignalViewModel EndSignal
        {
            get => _endSignal;
            set
            {
                SetEndSignal(value);
                RaisePropertyChanged(() => EndSignal);
                RaisePropertyChanged(() => Text);
            }
        }

        public Point? StartPoint
        {
            get => _startPoint;
            set
            {
                if (_startPoint == value)
                    return;

                _startPoint = value;
                RecreateConnectionPath();
            }
        }

        public Point? EndPoint
        {
            get => _endPoint;
            set
            {
                if (_endPoint == value)
                    return;

                _endPoint = value;
                RecreateConnectionPath();
            }
        }

        public PointCollection ConnectionPath
        {
            get => _connectionPath;
            set
            {
                if (_connectionPath == value)
                {
                    return;
                }

                // A new collection with the same points in the same order counts as unchanged, so
                // rebuilding identical geometry raises no change notification.
                if (_connectionPath != null
                    && value != null
                    && _connectionPath.SequenceEqual(value))
                {
                    return;
                }

                _connectionPath = value;
                RaisePropertyChanged(() => ConnectionPath);
            }
        }

        public ViewModelCollectionProxy<BreakpointViewModel, Breakpoint> Breakpoints { get; set; }

        public PropertyObserver<SignalInfoViewModel> StartSignalObserver { get; private set; }

        public PropertyObserver<SignalInfoViewModel> EndSignalObserver { get; private set; }

        #endregion

        #region Constructors

        public ConnectionViewModel()
        {

        }

        public ConnectionViewModel(SchemaDesignerViewModel schemaDesigner, SignalViewModel startSignal, SignalViewModel endSignal) : base(schemaDesigner)
        {
            SchemaItem = new Connection()
            {
                StartSignal = startSignal.Model,
                EndSignal = endSignal.Model
            };

            // The model must exist before InitBreakpoints, which wraps Model.BreakPoints.
            // Breakpoints must exist before the signal setters run, because their StartPoint and
            // EndPoint assignments rebuild the path by iterating Breakpoints.
            InitBreakpoints();

            startSignal.Connections.Add(this);
            endSignal.Connections.Add(this);

            StartSignal = startSignal;
            EndSignal = endSignal;
        }

        public ConnectionViewModel(SchemaDesignerViewModel schemaDesigner, SignalViewModel signal) : base(schemaDesigner)
        {
            var model = new Connection();
            SchemaItem = model;

            InitBreakpoints();

            // A single signal starts an open connection. An input signal becomes the end and any
            // other type becomes the start; the other end stays null until CloseConnection.
            if (signal.Type == SignalType.Input)
            {
                EndSignal = signal;
                model.EndSignal = signal.Model;
            }
            else
            {
                StartSignal = signal;
                model.StartSignal = signal.Model;
            }
            signal.Connections.Add(this);
        }

        public ConnectionViewModel(SchemaDesignerViewModel schemaDesigner, Connection model) : base(schemaDesigner)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // A converted brush that is not a SolidColorBrush yields null, which the Stroke setter
            // turns into black.
            Stroke = new BrushConverter().ConvertFrom(model.StrokeColor) as SolidColorBrush;
            SchemaItem = model;

            InitBreakpoints();
        }

        #endregion

        #region Methods

        #region Private Methods

        private void SetStartSignal(SignalViewModel value)
        {
            // Removing the old handler stops the previous start entry from moving this connection
            // after the switch.
            if (_startPropertyObserver != null)
            {
                _startPropertyObserver.UnregisterHandler(e => e.AbsolutePosition);
            }

            if (value != null)
            {
                StartSignalObserver = new PropertyObserver<SignalInfoViewModel>(value.Info)
                .RegisterHandler(si => si.Name, si => RaisePropertyChanged(nameof(Text)));

                _startPropertyObserver = new PropertyObserver<EntryViewModel>(value.Entry);
                _startPropertyObserver.RegisterHandler(e => e.AbsolutePosition, e =>
                {
                    StartPoint = e.AbsolutePosition;
                    RecreateConnectionPath();
                });

                // Takes the entry's current position at once, which rebuilds the path through the
                // StartPoint setter.
                StartPoint = value.Entry.AbsolutePosition;
            }
            else
            {
                // Clearing the signal removes the start point, so the path then begins at the
                // first breakpoint.
                StartPoint = null;
            }

            _startSignal = value;
        }

        private void SetEndSignal(SignalViewModel value)
        {
            if (_endPropertyObserver != null)
            {
                _endPropertyObserver.UnregisterHandler(e => e.AbsolutePosition);
            }

            if (value != null)
            {
                EndSignalObserver = new PropertyObserver<SignalInfoViewModel>(value.Info)
                .RegisterHandler(si => si.Name, si => RaisePropertyChanged(() => Text));

                _endPropertyObserver = new PropertyObserver<EntryViewModel>(value.Entry);
                _endPropertyObserver.RegisterHandler(e => e.AbsolutePosition, e =>
                {
                    EndPoint = e.AbsolutePosition;
                    RecreateConnectionPath();
                });

                EndPoint = value.Entry.AbsolutePosition;
            }
            else
            {
                EndPoint = null;
            }

            _endSignal = value;
        }

        /// <summary>
        /// Builds the path in order: start point, each breakpoint in collection order, then end
        /// point, skipping any missing end. For example, start (0,0), one breakpoint (5,0) and no
        /// end give [(0,0),(5,0)]. The result goes through the ConnectionPath setter's equality
        /// check.
        /// </summary>
        private void RecreateConnectionPath()
        {
            var pointCollection = new PointCollection();

            if (StartPoint.HasValue)
            {
                pointCollection.Add(StartPoint.Value);
            }

            foreach (var bp in Breakpoints)
            {
                pointCollection.Add(bp.WinPoint);
            }

            if (EndPoint.HasValue)
            {
                pointCollection.Add(EndPoint.Value);
            }

            ConnectionPath = pointCollection;
        }

        /// <summary>
        /// Joins both signal names with an arrow, putting the CommonRes.NA text in place of a
        /// missing end.
        /// </summary>
        private string GetText()
        {
            return $"{(StartSignal == null ? CommonRes.NA : StartSignal.Name)} -> {(EndSignal == null ? CommonRes.NA : EndSignal.Name)}";
        }

        #endregion

        #region Public Methods

        internal void MoveBreakpoint(BreakpointViewModel breakpoint, System.Drawing.Point point)
        {
            breakpoint.X = point.X;
            breakpoint.Y = point.Y;
            RecreateConnectionPath();
        }

        public void InitBreakpoints()
        {
            Breakpoints = new ViewModelCollectionProxy<BreakpointViewModel, Breakpoint>(
                Model.BreakPoints,
                vm => vm.Breakpoint,
                model => new BreakpointViewModel(model)
                );

            // These handlers rebuild the path when breakpoints are added, removed or moved in the
            // list, and when a breakpoint's own properties change. Calling this method again
            // builds a new proxy with its own handlers.
            Breakpoints.CollectionChanged += (s, e) => RecreateConnectionPath();
            Breakpoints.CollectionItemPropertyChanged += (bp, e) => RecreateConnectionPath();
        }

        public BreakpointViewModel TrySelectBreakpoint(Point point)
        {
            // Rounding matches the integer coordinates that AddBreakPoint stores. Math.Round
            // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            point.X = Math.Round(point.X);
            point.Y = Math.Round(point.Y);

            return Breakpoints.FirstOrDefault(p => p.WinPoint.Equals(point));
        }

        public void AddBreakPoint(Point mousePosition)
        {
            var breakpoint = new Breakpoint()
            {
                X = (int)Math.Round(mousePosition.X),
                Y = (int)Math.Round(mousePosition.Y)
            };

            // With the end open, the breakpoint is appended; with the start open, it is put first.
            // Only a connection with both ends searches the path for the clicked segment.
            if (EndSignal == null)
            {
                Breakpoints.Add(new BreakpointViewModel(breakpoint));
            }
            else if (StartSignal == null)
            {
                Breakpoints.Insert(0, new BreakpointViewModel(breakpoint));
            }
            else
            {
                // With both ends set, path index i matches breakpoint index i - 1, so a hit on the
                // segment ending at path[i] inserts before that point. For [start, b0, b1, end], a
                // click on the b0 to b1 segment stops at i = 2 and inserts at index 1. A click on
                // no segment leaves i equal to Count, and nothing is added.
                Point start = ConnectionPath[0];
                int i = 1;
                for (; i < ConnectionPath.Count; i++)
                {
                    Point end = ConnectionPath[i];
                    if (IntersectsLine(start, end, mousePosition))
                    {
                        break;
                    }

                    start = end;
                }

                if (i < ConnectionPath.Count)
                {
                    Breakpoints.Insert(i - 1, new BreakpointViewModel(breakpoint));
                }
            }
        }

        private bool IntersectsLine(Point p1, Point p2, Point point)
        {
            // The segment's bounding box is widened by 0.2 on each side, because a horizontal or
            // vertical segment has a box of zero height or width. The box also limits the hit to
            // the segment, since the distance test measures to the infinite line.
            double minX = Math.Min(p1.X, p2.X) - 0.2;
            double maxX = Math.Max(p1.X, p2.X) + 0.2;
            double minY = Math.Min(p1.Y, p2.Y) - 0.2;
            double maxY = Math.Max(p1.Y, p2.Y) + 0.2;

            if (point.X < minX || point.X > maxX
                || point.Y < minY || point.Y > maxY)
            {
                return false;
            }

            double distance = GetPerpendicularDistance(p1, p2, point);

            return distance <= 0.2;
        }

        /// <summary>
        /// Divides twice the shoelace triangle area by the segment length to get the point's
        /// distance from the line through p1 and p2. For p1 (0,0), p2 (10,0) and point (5,0.1), the
        /// area is 0.5, the base is 10 and the height is 0.1.
        /// </summary>
        private double GetPerpendicularDistance(Point p1, Point p2, Point point)
        {
            double area = Math.Abs(0.5 * (p1.X * p2.Y + p2.X * point.Y + point.X * p1.Y - p2.X * p1.Y - point.X * p2.Y - p1.X * point.Y));
            double bottom = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
            double height = area / bottom * 2;
            return height;
        }

        /// <summary>
        /// Only a breakpoint at exactly the rounded mouse coordinates is removed. A miss does
        /// nothing, and with duplicates only the first match goes.
        /// </summary>
        public void RemoveBreakPoint(Point mousePosition)
        {
            mousePosition.X = Math.Round(mousePosition.X);
            mousePosition.Y = Math.Round(mousePosition.Y);

            var bp = Breakpoints.FirstOrDefault(p => p.X == mousePosition.X && p.Y == mousePosition.Y);
            if (bp != null)
            {
                Breakpoints.Remove(bp);
            }
        }

        /// <summary>
        /// Finishes an open connection with closingEndPoint, filling the start if it is null and
        /// otherwise the end. When a portal node is involved, the portal signal gets a clone of the
        /// DataType from the signal at the other end. This is checked both for the closing signal
        /// and for the end already in place.
        /// </summary>
        internal void CloseConnection(SignalViewModel closingEndPoint)
        {
            if (closingEndPoint.ConnectableSchemaNode is PortalNodeViewModel)
            {
                SetNewPortalSignalInfo(StartSignal ?? EndSignal, closingEndPoint);
            }

            if (StartSignal == null)
            {
                StartSignal = closingEndPoint;
                Model.StartSignal = closingEndPoint.Model;

                if (EndSignal?.ConnectableSchemaNode is PortalNodeViewModel)
                {
                    SetNewPortalSignalInfo(StartSignal, EndSignal);
                }
            }
            else
            {
                EndSignal = closingEndPoint;
                Model.EndSignal = closingEndPoint.Model;

                if (StartSignal.ConnectableSchemaNode is PortalNodeViewModel)
                {
                    SetNewPortalSignalInfo(EndSignal, StartSignal);
                }
            }

            closingEndPoint.Connections.Add(this);
        }

        /// <summary>
        /// Returns without change when either side is null, as when the closing signal is a portal
        /// and both ends were still empty.
        /// </summary>
        private static void SetNewPortalSignalInfo(SignalViewModel source, SignalViewModel destination)
        {
            if (source == null
                || destination == null)
            {
                return;
            }

            destination.Info.DataType = (DataType)source.Info.DataType.Clone();
        }

        /// <summary>
        /// The ends are cleared before Breakpoints is dropped, because clearing a set end resets
        /// its point and that rebuild iterates Breakpoints. Clearing the ends also unregisters
        /// their entry position handlers.
        /// </summary>
        internal void Tombstone()
        {
            OnTombstoning();

            EndSignal = null;
            StartSignal = null;
            SchemaItem = null;

            if (Breakpoints != null)
            {
                Breakpoints.Tombstone();
                Breakpoints = null;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the model, the signals, the observers and
        /// the breakpoint proxy with this instance.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public void HandleClick(Point mousePosition, ModifierKeys modifierKeys, MouseButtonEventArgs e)
        {
            Schema.HandleConnectionClicked(this, mousePosition, modifierKeys, e);
        }

        #endregion

        #endregion
    }
}
