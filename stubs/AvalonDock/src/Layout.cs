// Stand-in for AvalonDock (Xceed.Wpf.AvalonDock.Layout), not served by the package feed: the layout
// model that DockingManager shows and XmlLayoutSerializer saves. Panels split their children
// side by side (Orientation, each child sized by DockWidth or DockHeight), panes hold contents as
// tabs, LayoutRoot.Hidden holds anchorables that are not shown.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }

        LayoutRoot Root { get; }
    }

    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
    }

    public interface ILayoutUpdateStrategy
    {
        /// <summary>Returns true when it has placed the anchorable itself.</summary>
        bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);

        void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);

        /// <summary>Returns true when it has placed the document itself.</summary>
        bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);

        void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
    }

    public abstract class LayoutElement : ILayoutElement
    {
        public ILayoutContainer Parent { get; internal set; }

        public LayoutRoot Root => this as LayoutRoot ?? Parent?.Root;

        protected void NotifyUpdated() => Root?.OnUpdated();
    }

    /// <summary>
    /// An element that holds other elements.
    /// </summary>
    public abstract class LayoutGroup : LayoutElement, ILayoutContainer
    {
        private readonly List<LayoutElement> _children = new List<LayoutElement>();

        public IReadOnlyList<LayoutElement> Children => _children;

        IEnumerable<ILayoutElement> ILayoutContainer.Children => _children;

        public string Id { get; set; }

        public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);

        public GridLength DockHeight { get; set; } = new GridLength(1, GridUnitType.Star);

        public void InsertChildAt(int index, LayoutElement child)
        {
            (child.Parent as LayoutGroup)?.RemoveChild(child);
            child.Parent = this;
            _children.Insert(index, child);
            NotifyUpdated();
        }

        public void AddChild(LayoutElement child) => InsertChildAt(_children.Count, child);

        public void RemoveChild(LayoutElement child)
        {
            if (!_children.Remove(child))
                return;

            NotifyUpdated();
            child.Parent = null;
        }
    }

    public class LayoutPanel : LayoutGroup
    {
        public Orientation Orientation { get; set; }
    }

    public class LayoutDocumentPaneGroup : LayoutPanel
    {
    }

    public class LayoutAnchorablePaneGroup : LayoutPanel
    {
    }

    public class LayoutDocumentPane : LayoutGroup
    {
        /// <summary>
        /// Whether the user may drag the tabs to another order (this stand-in never reorders).
        /// </summary>
        public bool CanRepositionItems { get; set; } = true;
    }

    public class LayoutAnchorablePane : LayoutGroup
    {
    }

    /// <summary>
    /// A document or tool window; Content is the view model that the DockingManager shows.
    /// </summary>
    public abstract class LayoutContent : LayoutElement
    {
        public string Title { get; set; }

        public string ContentId { get; set; }

        public object Content { get; set; }

        /// <summary>
        /// The selected tab of its pane.
        /// </summary>
        public bool IsSelected { get; set; }

        internal void Select()
        {
            if (Parent is LayoutGroup pane)
            {
                foreach (var content in pane.Children.OfType<LayoutContent>())
                    content.IsSelected = content == this;
            }
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutAnchorable : LayoutContent
    {
        /// <summary>
        /// The pane it was in before it was hidden.
        /// </summary>
        public LayoutAnchorablePane PreviousContainer { get; set; }

        /// <summary>
        /// Brings a hidden anchorable back into its previous pane (else the first anchorable pane,
        /// else a new pane at the right) and selects it.
        /// </summary>
        public void Show()
        {
            var root = Root;
            if (root != null && Parent == root)
            {
                root.Hidden.Remove(this);
                Parent = null;

                var pane = PreviousContainer != null && PreviousContainer.Root == root
                    ? PreviousContainer
                    : root.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
                if (pane == null)
                {
                    pane = new LayoutAnchorablePane { DockWidth = new GridLength(250) };
                    root.RootPanel.AddChild(pane);
                }

                pane.AddChild(this);
            }

            Select();
            root?.OnUpdated();
        }
    }

    public class LayoutRoot : LayoutElement, ILayoutContainer
    {
        private LayoutPanel _rootPanel;

        public LayoutRoot()
        {
            var documentPane = new LayoutDocumentPane();
            RootPanel = new LayoutPanel();
            RootPanel.AddChild(documentPane);
        }

        public LayoutPanel RootPanel
        {
            get => _rootPanel;
            set
            {
                _rootPanel = value;
                _rootPanel.Parent = this;
                OnUpdated();
            }
        }

        /// <summary>
        /// Anchorables that are not shown; their Parent is the root.
        /// </summary>
        public List<LayoutAnchorable> Hidden { get; } = new List<LayoutAnchorable>();

        public LayoutContent ActiveContent { get; internal set; }

        IEnumerable<ILayoutElement> ILayoutContainer.Children => new ILayoutElement[] { RootPanel }.Concat(Hidden);

        internal event System.Action Updated;

        internal void OnUpdated() => Updated?.Invoke();
    }

    public static class Extensions
    {
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            if (!(element is ILayoutContainer container))
                yield break;

            foreach (var child in container.Children)
            {
                yield return child;
                foreach (var descendent in child.Descendents())
                    yield return descendent;
            }
        }
    }
}
