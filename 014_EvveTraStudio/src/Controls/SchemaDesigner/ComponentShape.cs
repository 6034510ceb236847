/*
 * Draws a component node as a canvas holding its signal entry visuals plus the body built by
 * NodeShape, and keeps the entry positions and the node size in step with the visible input and
 * output signals. Input entries sit two units left of the body and output entries two units beyond
 * its width, spaced two units apart downward. The height grows with the longer signal list, and
 * each computed width and height is copied to the view model. A change to either visible signal
 * list repositions the entries and marks the bounds as affected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    using Math = System.Math;
    internal class ComponentShape : NodeShape
    {
        public ComponentNodeViewModel ComponentNode => Item as ComponentNodeViewModel;

        protected override Size MinSize
        {
            get { return new Size(6, 3); }
        }

        public ComponentShape(ComponentNodeViewModel node, VirtualCanvas parent) : base(node, parent)
        {
            UpdateRelativePositionsForEntries(node);
        }

        protected override Rect GetPreferredBounds()
        {
            ComponentNodeViewModel componentNode = (ComponentNodeViewModel)Item;

            // Each signal needs two units of height plus one overall. With 3 inputs and 2 outputs
            // the height is at least 3 * 2 + 1 = 7, unless the base height is already larger.
            int maxNoOfSignals = Math.Max(componentNode.VisibleInputSignals.Count(), componentNode.VisibleOutputSignals.Count());
            var bounds = base.GetPreferredBounds();
            var size = new Size(bounds.Width, Math.Max(maxNoOfSignals * 2.0 + 1.0, bounds.Height));
            componentNode.BoundingWidth = size.Width;
            componentNode.BoundingHeight = size.Height;
            return new Rect(bounds.Location, size);
        }

        protected override bool PropertyChangeAffectsBounds(string propertyName)
        {
            // When a visible signal list changes, the entries are repositioned at once. The
            // non-short-circuit | still evaluates the base check.
            bool dependsOnEntries = propertyName == "VisibleInputSignals" || propertyName == "VisibleOutputSignals";
            if (dependsOnEntries)
            {
                UpdateRelativePositionsForEntries(Item as ComponentNodeViewModel);
            }
            return base.PropertyChangeAffectsBounds(propertyName) | dependsOnEntries;
        }

        protected override UIElement InternalCreateVisual(VirtualCanvas parent)
        {
            var container = new Canvas();
            container.SetValue(UIElement.ClipToBoundsProperty, false);

            var component = (ComponentNodeViewModel)Item;
            // Both entry lists are drawn only when InputEntries is non-null. The body is added
            // after them, so it is drawn above the entries.
            if (component.InputEntries != null)
            {
                CreateEntries(parent, container, component.VisibleInputSignals);
                CreateEntries(parent, container, component.VisibleOutputSignals);
            }

            var body = base.InternalCreateVisual(parent);
            Canvas.SetLeft(body, 0);
            Canvas.SetTop(body, 0);
            container.Children.Add(body);

            return container;
        }

        private void UpdateRelativePositionsForEntries(ComponentNodeViewModel node)
        {
            int i = 0;
            // Inputs get y = 2, 4, 6 for i = 0, 1, 2 at x = -2. Outputs use the same y values at x
            // = Bounds.Width + 2.
            foreach (SignalViewModel signal in node.VisibleInputSignals)
            {
                signal.Entry.RelativePosition = new Point(-2, 2 * i++ + 2);
            }

            i = 0;
            foreach (var signal in node.VisibleOutputSignals)
            {
                signal.Entry.RelativePosition = new Point(Bounds.Width + 2, 2 * i++ + 2);
            }
        }

        private void CreateEntries(VirtualCanvas parent, Canvas c, System.Collections.Generic.IEnumerable<SignalViewModel> signals)
        {
            int i = 0;
            foreach (SignalViewModel signal in signals)
            {
                // Each entry gets the offset 2 * i, which matches the spacing used in
                // UpdateRelativePositionsForEntries.
                c.Children.Add(new EntryVisual(this, parent, signal, null, null, 2 * i++));
            }
        }

        protected override string GetNodeText()
        {
            return ComponentNode.BoxText;
        }
        protected override string GetTooltipText()
        {
            return ComponentNode.BoxDescription;
        }
        public override void PrepareVisualForPrint()
        {
            // Acts only when BodyElement, cast to Decorator, holds a TextBlock. The exact-type
            // check below skips view models derived from ComponentNodeViewModel. The printed text
            // adds the component Id on a second line.
            if (((Decorator)BodyElement)?.Child == null || ((Decorator)BodyElement).Child.GetType() != typeof(TextBlock)) return;
            if (Item.GetType() == typeof(ComponentNodeViewModel))
            {
                ((Decorator)BodyElement).Child = new TextBlock()
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Text = ComponentNode.BoxText + "\nId: " + ComponentNode.ComponentNode.Id
                };
            }
        }
    }
}
