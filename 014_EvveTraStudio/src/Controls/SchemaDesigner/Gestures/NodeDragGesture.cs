/*
 * Connects the generic drag gesture to a schema node by forwarding move, completion, click and
 * double-click to the node's view model. Dragging is turned off while the schema has a connection
 * in progress.
 */
using System.Windows;
using System.Windows.Input;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Controls.SchemaDesigner.Gestures
{
    class NodeDragGesture : DragGesture
    {
        public SchemaShape Node { get; private set; }
        public SchemaNodeViewModel NodeVm { get; private set; }

        public NodeDragGesture(SchemaShape node, FrameworkElement target) : base(target)
        {
            Node = node;
            // The shape's Item must be a SchemaNodeViewModel; otherwise the as-cast leaves NodeVm
            // null.
            NodeVm = Node.Item as SchemaNodeViewModel;
        }

        public override bool IsDragEnabled => !NodeVm.Schema.IsConnectionInProgress;

        public override void MoveBy(Vector v, ModifierKeys modifierKeys)
        {
            NodeVm.OnDragMove(v, modifierKeys);
        }

        public override void OnDragComplete(Vector v, ModifierKeys modifierKeys)
        {
            NodeVm.OnDragComplete(v, modifierKeys);
        }

        public override void OnClick(ModifierKeys modifierKeys)
        {
            NodeVm.HandleClick(modifierKeys);
        }

        public override void OnDoubleClick()
        {
            NodeVm.HandleDoubleClick();
        }
    }
}
