/*
 * Layout update strategy for AvalonDock that makes no changes. Returning false from both Before
 * methods leaves anchorable and document placement to the docking manager's default handling, and
 * the After hooks are empty.
 */
using Xceed.Wpf.AvalonDock.Layout;
namespace EvveTra.Studio.Pane {
    class LayoutInitializer : ILayoutUpdateStrategy
    {
        
        public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
        {
            return false;
        }

        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        {
        }

        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
        {
            return false;
        }

        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        {
        }
    }
}
