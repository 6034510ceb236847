/*
 * Moves a selection of schema items so that its top-left corner lands on NewOrigo while every item
 * keeps its offset from the others. Execute first collects the breakpoints on connections attached
 * to the selected components and portals. It then finds the smallest X and Y over all selected
 * items and those breakpoints. It then shifts every item by the same amount. The breakpoint array
 * and the computed origin are held in fields, so the three steps must run in that order and within
 * one Execute call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    using Math = System.Math;
    /// <summary>
    /// All five collections and NewOrigo must be set before Execute; an empty collection is fine,
    /// but each one is enumerated.
    /// </summary>
    public class TransposeSchemaItemPositionsCommand : Command
    {
        public IEnumerable<ComponentNodeViewModel> Components { get; set; }
        public IEnumerable<PortalNodeViewModel> Portals { get; set; }
        public IEnumerable<ConnectionSplitterNodeViewModel> ConnectionSplitters { get; set; }
        public IEnumerable<RectangleNodeViewModel> Rectangles { get; set; }
        public IEnumerable<TextBoxNodeViewModel> TextBoxes { get; set; }

        public Point NewOrigo { get; set; }

        /// <summary>
        /// Filled by GetBreakpointsToTranspose and read both when finding the origin and when
        /// moving items.
        /// </summary>
        private BreakpointViewModel[] _breakpointsToTranspose;
        /// <summary>
        /// Top-left corner of the current selection, computed before anything moves so that every
        /// item is shifted by the same amount.
        /// </summary>
        private Point _currentOrigoPoint;

        public override void Execute()
        {
            // With nothing selected there is no minimum to compute, so the command does nothing.
            if (!this.Components.Any() && !Portals.Any() && !Rectangles.Any() && !TextBoxes.Any() && !ConnectionSplitters.Any())
                return;

            // Breakpoints must be gathered first because GetCurrentOrigo includes them in the
            // minimum. The origin must be fixed before any item moves, or later items would be
            // measured against a changed corner.
            GetBreakpointsToTranspose();
            GetCurrentOrigo();
            TransposePositions();
        }

        private void GetBreakpointsToTranspose()
        {
            // Breakpoints are reached only through the signals of components and portals. Distinct
            // keeps a connection between two selected nodes from contributing its breakpoints
            // twice.
            _breakpointsToTranspose = this.Components.Cast<ConnectableSchemaNodeViewModel>().Union(Portals.Cast<ConnectableSchemaNodeViewModel>())
                .SelectMany(x=>x.Signals)
                .SelectMany(x=>x.Connections).Distinct()
                .SelectMany(x=>x.Breakpoints).ToArray();
        }

        private void GetCurrentOrigo()
        {
            // Starts at MaxValue so that the first non-empty collection sets the minimum. Execute
            // guarantees at least one collection has items.
            double minX = double.MaxValue;
            double minY = double.MaxValue;

            if (this.Components.Any())
            {
                // Search for components for min values
                minX = Math.Min(minX, this.Components.Min(x => x.X));
                minY = Math.Min(minY, this.Components.Min(x => x.Y));
            }

            if (Portals.Any())
            {
                // Search for portals for min values
                minX = Math.Min(minX, Portals.Min(x => x.X));
                minY = Math.Min(minY, Portals.Min(x => x.Y));
            }
            
            if (ConnectionSplitters.Any())
            {
                // Search for connection splitters for min values
                minX = Math.Min(minX, ConnectionSplitters.Min(x => x.X));
                minY = Math.Min(minY, ConnectionSplitters.Min(x => x.Y));
            }

            // Search for breakpoints for min values
            if (_breakpointsToTranspose.Any())
            {
                minX = Math.Min(minX, _breakpointsToTranspose.Min(x => x.X));
                minY = Math.Min(minY, _breakpointsToTranspose.Min(x => x.Y));
            }

            if (Rectangles.Any())
            {
                // Search for rectangles for min values
                minX = Math.Min(minX, Rectangles.Min(x => x.X));
                minY = Math.Min(minY, Rectangles.Min(x => x.Y));
            }

            if (TextBoxes.Any())
            {
                // Search for text boxes for min values
                minX = Math.Min(minX, TextBoxes.Min(x => x.X));
                minY = Math.Min(minY, TextBoxes.Min(x => x.Y));
            }

            // X and Y minima are taken independently, so the corner may belong to no single item.
            // Casting to int truncates toward zero, for example 12.7 becomes 12 and -3.5 becomes
            // -3.
            _currentOrigoPoint = new Point((int)minX, (int)minY);
        }

        private void TransposePositions()
        {
            TransposeComponentPositions();
            TransposePortalPositions();
            TransposeConnectionSplitterPositions();
            // Each Transpose method applies new = NewOrigo + (old - current origin). With origin
            // (40,30), NewOrigo (100,100) and an item at (55,30), the item moves to (115,100).
            TransposeBreakpointPositions();
            TransposeRectanglePositions();
            TransposeTextBoxPositions();
        }

        private void TransposePortalPositions()
        {
            foreach (var component in Portals)
            {
                var lastOrigoDistance = new Point(component.X - _currentOrigoPoint.X, component.Y - _currentOrigoPoint.Y);
                component.X = NewOrigo.X + lastOrigoDistance.X;
                component.Y = NewOrigo.Y + lastOrigoDistance.Y;
            }
        }
        
        private void TransposeConnectionSplitterPositions()
        {
            foreach (var component in ConnectionSplitters)
            {
                var lastOrigoDistance = new Point(component.X - _currentOrigoPoint.X, component.Y - _currentOrigoPoint.Y);
                component.X = NewOrigo.X + lastOrigoDistance.X;
                component.Y = NewOrigo.Y + lastOrigoDistance.Y;
            }
        }

        private void TransposeComponentPositions()
        {
            foreach (var component in Components)
            {
                var lastOrigoDistance = new Point(component.X - _currentOrigoPoint.X, component.Y - _currentOrigoPoint.Y);
                component.X = NewOrigo.X + lastOrigoDistance.X;
                component.Y = NewOrigo.Y + lastOrigoDistance.Y;
            }
        }

        private void TransposeBreakpointPositions()
        {
            foreach (var breakPoint in _breakpointsToTranspose)
            {
                var lastOrigoDistance = new Point(breakPoint.X - _currentOrigoPoint.X, breakPoint.Y - _currentOrigoPoint.Y);
                // Breakpoint coordinates are cast to int, so fractional results are truncated, for
                // example 115.6 becomes 115.
                breakPoint.X = (int)(NewOrigo.X + lastOrigoDistance.X);
                breakPoint.Y = (int)(NewOrigo.Y + lastOrigoDistance.Y);
            }
        }

        private void TransposeRectanglePositions()
        {
            foreach (var rectangle in Rectangles)
            {
                var lastOrigoDistance = new Point(rectangle.X - _currentOrigoPoint.X, rectangle.Y - _currentOrigoPoint.Y);
                rectangle.X = NewOrigo.X + lastOrigoDistance.X;
                rectangle.Y = NewOrigo.Y + lastOrigoDistance.Y;
            }
        }

        private void TransposeTextBoxPositions()
        {
            foreach (var textBox in TextBoxes)
            {
                var lastOrigoDistance = new Point(textBox.X - _currentOrigoPoint.X, textBox.Y - _currentOrigoPoint.Y);
                textBox.X = NewOrigo.X + lastOrigoDistance.X;
                textBox.Y = NewOrigo.Y + lastOrigoDistance.Y;
            }
        }
        
    }
}
