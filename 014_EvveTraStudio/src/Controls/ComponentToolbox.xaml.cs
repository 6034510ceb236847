using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.ViewModels.ComponentToolbox;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// A tool box for components.
    /// </summary>
    public partial class ComponentToolbox : ExtendedUserControl
    {

        ComponentToolboxViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the ComponentToolbox class.
        /// </summary>
        public ComponentToolbox()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.ComponentToolbox_DataContextChanged;
        }

        private void ComponentToolbox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as ComponentToolboxViewModel;

            if (viewModel != null)
            {
                _viewModel = viewModel;
            }
        }

        /// <summary>
        /// Registers for requests to refresh the component toolbox.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Refresh requests only call into a view model that has arrived through
            // DataContextChanged; a message received before that would fail on a null view model.
            this.RegisterMessage<RefreshComponentToolboxMessage>(RefreshComponentToolbox);
        }


        // Workaround to detect dragging state.
        bool IsInDrag { get; set; }

        // Fires when mouse is pressed and moved within the ListBox, initializes DoDragDrop if mouse action matches an item.
        private void ListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Check for drag event.
            if (e.LeftButton == MouseButtonState.Pressed && !IsInDrag)
            {
                // Check which ListBox triggered drag event, get item data under cursor (if any) and start the drag/drop operation.
                var listbox = sender as ListBox;
                if (listbox != null)
                {
                    object data = GetObjectDataFromPoint(listbox, e.GetPosition(listbox));

                    if (data is not null)
                    {
                        // The flag is set before DoDragDrop, which blocks until the drop ends, so
                        // that further mouse moves with the button still held do not start another
                        // drag. It is cleared only by a later move with the button released.
                        IsInDrag = true;
                        System.Windows.DragDrop.DoDragDrop(listbox, data, DragDropEffects.Move);
                    }
                }

            }
            else if (e.LeftButton == MouseButtonState.Released && IsInDrag)
            {
                // Clear drag state.
                IsInDrag = false;
            }
        }

        // Retrives object data from underlying ListBox at given cursor (point).
        private static object GetObjectDataFromPoint(ListBox source, Point point)
        {
            // Hit testing returns the innermost element under the cursor, such as a text block
            // inside the item template, so the loop walks up to the item container.
            UIElement element = source.InputHitTest(point) as UIElement;

            if (element is not null)
            {
                // Remark: Based on this cast, this component is intended to be used with ListBoxes based on ItemControl objects.
                //         Hence the cast to a UIElement and then ItemsControl below (from within the while-loop).
                object data = DependencyProperty.UnsetValue;

                // ItemFromContainer returns UnsetValue for anything that is not an item container,
                // so each step moves to the visual parent until a container is found.
                while (data == DependencyProperty.UnsetValue)
                {
                    // Retrieves the item (based on the ListBox's element (container) which equals the mouse cursor at the actual point.
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    // No item for this element, then keep looking...
                    if (data == DependencyProperty.UnsetValue)
                    {
                        // Repeat one step up in hierarchy (ListBoxItem).
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }

                    // Arrived back at the ListBox element - failed.
                    if (element == source)
                    {
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    // Returns the data item under the given cursor.
                    return data;
                }
            }

            return null;
        }

        private void RefreshComponentToolbox(RefreshComponentToolboxMessage msg)
        {
            _viewModel.EvaluateMasterCompatibility();
        }

    }
}
