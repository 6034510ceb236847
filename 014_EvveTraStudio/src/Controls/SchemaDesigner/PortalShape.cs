using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    using Math = System.Math;

    /// <summary>
    /// A portal node: a box with the portal's name. Expanded portals show one entry per visible
    /// signal (inputs left, outputs right); collapsed ones one entry per side. The view model
    /// places the entries (AdjustRelativePositionsForEntries).
    /// </summary>
    internal class PortalShape : NodeShape
    {
        public PortalNodeViewModel PortalNode => Item as PortalNodeViewModel;

        protected override Size MinSize => new Size(6, 3);

        public PortalShape(PortalNodeViewModel node, VirtualCanvas parent) : base(node, parent)
        {
            node.AdjustRelativePositionsForEntries();
        }

        /// <summary>
        /// Expansion is a project-wide setting. A node without a schema or project counts as
        /// collapsed.
        /// </summary>
        private bool IsExpanded => PortalNode.Schema?.Project?.Project != null && PortalNode.Schema.Project.Project.ExpandedPortals;

        protected override Rect GetPreferredBounds()
        {
            var bounds = base.GetPreferredBounds();
            if (!IsExpanded)
            {
                return bounds;
            }

            // Outputs are counted by distinct signal guid, matching the grouping in
            // InternalCreateVisual. Each entry takes 2 units plus 1 overall, e.g. 3 inputs and 2
            // distinct outputs give 3 × 2 + 1 = 7, but never less than the base height.
            var signals = Math.Max(PortalNode.VisibleInputSignals.Count(), PortalNode.VisibleOutputSignals.Select(s => s.Info.Guid).Distinct().Count());
            var size = new Size(bounds.Width, Math.Max(signals * 2.0 + 1.0, bounds.Height));
            // The computed size is written back to the view model for the code that places the
            // entries.
            PortalNode.BoundingWidth = size.Width;
            PortalNode.BoundingHeight = size.Height;
            return new Rect(bounds.Location, size);
        }

        protected override bool PropertyChangeAffectsBounds(string propertyName)
        {
            var dependsOnEntries = propertyName == nameof(PortalNodeViewModel.VisibleInputSignals)
                                   || propertyName == nameof(PortalNodeViewModel.VisibleOutputSignals)
                                   || propertyName == nameof(PortalNodeViewModel.Name);
            if (dependsOnEntries)
            {
                // Entries are repositioned before the new bounds are computed, so they match the
                // changed signal list or name.
                PortalNode.AdjustRelativePositionsForEntries();
            }

            return base.PropertyChangeAffectsBounds(propertyName) | dependsOnEntries;
        }

        protected override UIElement InternalCreateVisual(VirtualCanvas parent)
        {
            var container = new Canvas();
            // Unclipped, so entry visuals may sit outside the box edges.
            container.SetValue(UIElement.ClipToBoundsProperty, false);

            if (IsExpanded)
            {
                var i = 0;
                // Only signals that have an entry are drawn. The index counts drawn entries,
                // giving offsets 0, 2, 4, and so on.
                foreach (var signal in PortalNode.VisibleInputSignals.Where(s => s.Entry != null))
                {
                    container.Children.Add(new EntryVisual(this, parent, signal, signal.Entry, SignalType.Input, 2 * i++));
                }

                i = 0;
                // One entry per output signal guid, using the first signal of each group.
                foreach (var signal in PortalNode.VisibleOutputSignals.Where(s => s.Entry != null).GroupBy(s => s.Info.Guid).Select(g => g.First()))
                {
                    container.Children.Add(new EntryVisual(this, parent, signal, signal.Entry, SignalType.Output, 2 * i++));
                }
            }
            else
            {
                if (PortalNode.InputEntry != null)
                {
                    // A null signal and a null offset make this the single entry for the whole
                    // side.
                    container.Children.Add(new EntryVisual(this, parent, null, PortalNode.InputEntry, SignalType.Input, null));
                }

                if (PortalNode.OutputEntry != null)
                {
                    container.Children.Add(new EntryVisual(this, parent, null, PortalNode.OutputEntry, SignalType.Output, null));
                }
            }

            // The body is added after the entries, so it is drawn above them where they overlap.
            var body = base.InternalCreateVisual(parent);
            Canvas.SetLeft(body, 0);
            Canvas.SetTop(body, 0);
            container.Children.Add(body);

            return container;
        }

        protected override string GetNodeText()
        {
            return PortalNode.Name;
        }
    }
}
