/*
 * Base class that turns mouse events on one target element into drag, click and double-click
 * callbacks for subclasses. A left press records the point and arms dragging. The first move then
 * captures the mouse, and each move reports the offset from the press point. Release ends a drag
 * through OnDragComplete, or reports a click if the mouse never moved. A right press is reported
 * as a click and a double click is handled in the preview phase. IsDragEnabled can block dragging,
 * and Cancel drops capture and drag state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveTra.Studio.Controls.SchemaDesigner.Gestures
{
    abstract class DragGesture
    {
        private readonly FrameworkElement target;
        /// <summary>
        /// Stored in the target's coordinates; every drag vector is measured from this point.
        /// </summary>
        private Point mouseDownPoint;
        /// <summary>
        /// Set by the first move of a drag and cleared on release or Cancel, so it separates a real
        /// drag from a plain click.
        /// </summary>
        private bool isCaptured;
        private bool isDragging;
        private Cursor oldCursor;


        public abstract void MoveBy(Vector v, ModifierKeys modifierKeys);
        public abstract void OnDragComplete(Vector v, ModifierKeys modifierKeys);
        public abstract void OnClick(ModifierKeys modifierKeys);
        public abstract void OnDoubleClick();

        public DragGesture(FrameworkElement target)
        {

            // The constructor throws on a null target before subscribing. The handlers stay
            // attached for the gesture's lifetime.
            this.target = target;
            if (this.target == null)
            {
                throw new ArgumentException("Target object cannot be null.");
            }

            this.target.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.target.MouseRightButtonDown += OnMouseRightButtonDown;
            this.target.MouseEnter +=  OnMouseEnter;
            this.target.MouseMove += OnMouseMove;
            this.target.MouseLeave += OnMouseLeave;
            this.target.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.target.PreviewMouseLeftButtonDown += OnMouseLeftButtonDownPreview;
        }

        private void OnMouseLeftButtonDownPreview(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview handled keeps the bubbling left-button-down handler from
            // starting a drag on the second click.
            if (e.ClickCount == 2)
            {
                e.Handled = true;
                this.OnDoubleClick();
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Restores only the cursor saved in OnMouseEnter; oldCursor is then cleared so a
            // second leave does nothing.
            if (!e.Handled && (oldCursor != null))
            {
                if (target.Cursor != oldCursor)
                {
                    target.Cursor = oldCursor;
                }
                oldCursor = null;
                e.Handled = true;
            }

        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // When dragging is disabled, the current cursor is saved and the No cursor is shown
            // while the mouse is over the target.
            if (!e.Handled && !IsDragEnabled)
            {
                oldCursor = target.Cursor;
                target.Cursor = Cursors.No;
                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true; //Prevent mouse-down event bubbling to virtual canvas parent. 
                                  //If mouse-down events are not handled, GotFocus events are raised on virtual canvas parent, resulting in itemsSelected collection being modified
                if (IsDragEnabled)
                {
                    mouseDownPoint = e.GetPosition(target);
                    isDragging = true;
                }
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnClick(Keyboard.Modifiers);
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                // Capture is deferred to the first move, so pressing and releasing without moving
                // still counts as a click.
                if (!isCaptured)
                {
                    isCaptured = true;
                    target.Cursor = Cursors.Hand;
                    Mouse.Capture(target, CaptureMode.SubTree);
                }
                // The vector is the total offset, not a per-move step. Pressing at (10,10) and
                // moving to (15,12) gives (5,2), and a further move to (20,12) gives (10,2).
                MoveBy(e.GetPosition(target) - mouseDownPoint, Keyboard.Modifiers);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Process LeftButtonDown, MouseMove and LeftButtonUp events all in a series.

            if (isCaptured)
            {
                Mouse.Capture(target, CaptureMode.None);
                e.Handled = true;
                // After a completed drag the cursor is set to Cross, not back to a saved cursor.
                target.Cursor = Cursors.Cross;
                isCaptured = false;
                OnDragComplete(e.GetPosition(target) - mouseDownPoint, Keyboard.Modifiers);
            }
            else if (isDragging)
            {
                // Reached when the button was pressed on this target but no move followed, so the
                // press counts as a click.
                OnClick(Keyboard.Modifiers);
            }
            // The release is always marked handled and always ends the drag, even when no press
            // was seen.
            isDragging = false;
            e.Handled = true;
        }

        public virtual bool IsDragEnabled => true;
        /// <summary>
        /// Drops capture and drag state without calling OnDragComplete, and leaves the cursor as it
        /// is.
        /// </summary>
        public void Cancel()
        {
            Mouse.Capture(target, CaptureMode.None);
            isCaptured = false;
            isDragging = false;
        }
    }
}
