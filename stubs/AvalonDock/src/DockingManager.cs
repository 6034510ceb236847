// Stand-in for AvalonDock's DockingManager (Xceed.Wpf.AvalonDock), not served by the package feed.
// It shows its Layout: panels as grids with splitters, document and anchorable panes as tab
// controls (anchorable tabs at the bottom; empty anchorable panes are not shown). The items of
// DocumentsSource and AnchorablesSource become LayoutDocuments and LayoutAnchorables whose Content
// is the item, shown through the DataTemplate for the item's type; an anchorable of the layout
// whose ContentId equals the item's ContentId property takes the item. ActiveContent is the item
// of the selected tab that was activated last.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register(
            nameof(Layout), typeof(LayoutRoot), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnLayoutChanged((LayoutRoot)e.OldValue)));

        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e, true)));

        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
            nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e, false)));

        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
            nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DockingManager)d).OnActiveContentChanged()));

        private readonly Dictionary<LayoutContent, ContentPresenter> _presenters = new Dictionary<LayoutContent, ContentPresenter>();
        private readonly Dictionary<LayoutContent, TabItem> _tabs = new Dictionary<LayoutContent, TabItem>();
        private bool _building;

        public DockingManager()
        {
            Layout = new LayoutRoot();
        }

        public LayoutRoot Layout
        {
            get => (LayoutRoot)GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        public IEnumerable DocumentsSource
        {
            get => (IEnumerable)GetValue(DocumentsSourceProperty);
            set => SetValue(DocumentsSourceProperty, value);
        }

        public IEnumerable AnchorablesSource
        {
            get => (IEnumerable)GetValue(AnchorablesSourceProperty);
            set => SetValue(AnchorablesSourceProperty, value);
        }

        public object ActiveContent
        {
            get => GetValue(ActiveContentProperty);
            set => SetValue(ActiveContentProperty, value);
        }

        public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }

        private void OnLayoutChanged(LayoutRoot oldLayout)
        {
            if (oldLayout != null)
                oldLayout.Updated -= Build;

            Layout.Updated += Build;
            _presenters.Clear();
            Sync(DocumentsSource, true);
            Sync(AnchorablesSource, false);
            Build();
        }

        private void OnSourceChanged(DependencyPropertyChangedEventArgs e, bool documents)
        {
            if (e.OldValue is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= documents ? DocumentsSource_CollectionChanged : AnchorablesSource_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += documents ? DocumentsSource_CollectionChanged : AnchorablesSource_CollectionChanged;

            Sync((IEnumerable)e.NewValue, documents);
            Build();
        }

        private void DocumentsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync(DocumentsSource, true);

        private void AnchorablesSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync(AnchorablesSource, false);

        /// <summary>
        /// Makes the layout's contents of one kind match the source: items that left it lose
        /// their content, new items are placed.
        /// </summary>
        private void Sync(IEnumerable source, bool documents)
        {
            var layout = Layout;
            var items = source?.Cast<object>().ToList() ?? new List<object>();
            var contents = layout.Descendents().OfType<LayoutContent>().Where(c => c is LayoutDocument == documents).ToList();

            foreach (var content in contents.Where(c => c.Content != null && !items.Contains(c.Content)))
            {
                // An anchorable whose item left the source stays in the layout with no content, so
                // that a later item with the same ContentId takes it back; AvalonDock removes the
                // anchorable instead.
                if (content is LayoutDocument)
                    ((LayoutGroup)content.Parent)?.RemoveChild(content);
                else
                    content.Content = null;
            }

            foreach (var item in items.Where(i => contents.All(c => c.Content != i)))
            {
                var contentId = item.GetType().GetProperty("ContentId")?.GetValue(item) as string;
                var saved = documents || contentId == null
                    ? null
                    : contents.FirstOrDefault(c => c.Content == null && c.ContentId == contentId);
                if (saved != null)
                {
                    saved.Content = item;
                    continue;
                }

                if (documents)
                    InsertDocument(new LayoutDocument { Content = item, ContentId = contentId });
                else
                    InsertAnchorable(new LayoutAnchorable { Content = item, ContentId = contentId });
            }

            Build();
        }

        private void InsertDocument(LayoutDocument document)
        {
            var layout = Layout;
            var pane = layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (LayoutUpdateStrategy?.BeforeInsertDocument(layout, document, pane) != true)
            {
                if (pane == null)
                {
                    pane = new LayoutDocumentPane();
                    layout.RootPanel.AddChild(pane);
                }

                pane.AddChild(document);
            }

            LayoutUpdateStrategy?.AfterInsertDocument(layout, document);
        }

        private void InsertAnchorable(LayoutAnchorable anchorable)
        {
            var layout = Layout;
            var pane = layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (LayoutUpdateStrategy?.BeforeInsertAnchorable(layout, anchorable, pane) != true)
            {
                if (pane == null)
                {
                    pane = new LayoutAnchorablePane { DockWidth = new GridLength(250) };
                    layout.RootPanel.AddChild(pane);
                }

                pane.AddChild(anchorable);
            }

            LayoutUpdateStrategy?.AfterInsertAnchorable(layout, anchorable);
        }

        private void OnActiveContentChanged()
        {
            var content = Layout.Descendents().OfType<LayoutContent>().FirstOrDefault(c => c.Content != null && c.Content == ActiveContent);
            Layout.ActiveContent = content;
            if (content == null || _building)
                return;

            content.Select();
            if (_tabs.TryGetValue(content, out var tab))
                tab.IsSelected = true;
        }

        /// <summary>
        /// Builds the visual tree anew from the layout; the view of each content is kept.
        /// </summary>
        private void Build()
        {
            if (_building)
                return;

            _building = true;
            try
            {
                _tabs.Clear();
                // Only the root panel is built, so floating windows and auto-hide side panels
                // never show in this stub, unlike AvalonDock.
                Content = Build(Layout.RootPanel);
            }
            finally
            {
                _building = false;
            }
        }

        private FrameworkElement Build(LayoutElement element)
        {
            switch (element)
            {
                case LayoutPanel panel:
                    return BuildPanel(panel);
                case LayoutDocumentPane documentPane:
                    return BuildPane(documentPane, Dock.Top);
                case LayoutAnchorablePane anchorablePane:
                    return anchorablePane.Children.OfType<LayoutContent>().Any(c => c.Content != null)
                        ? BuildPane(anchorablePane, Dock.Bottom)
                        : null;
                default:
                    return null;
            }
        }

        private FrameworkElement BuildPanel(LayoutPanel panel)
        {
            var horizontal = panel.Orientation == Orientation.Horizontal;
            var grid = new Grid();
            var parts = panel.Children.OfType<LayoutGroup>()
                .Select(child => (Child: child, Element: Build(child)))
                .Where(p => p.Element != null)
                .ToList();

            for (var i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                {
                    var splitter = new GridSplitter
                    {
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };
                    splitter.DragCompleted += (s, e) => StoreSizes(grid, parts.Select(p => p.Child).ToList(), horizontal);
                    AddCell(grid, splitter, 2 * i - 1, new GridLength(4), horizontal);
                }

                var (child, element) = parts[i];
                AddCell(grid, element, 2 * i, horizontal ? child.DockWidth : child.DockHeight, horizontal);
            }

            return grid;
        }

        private static void AddCell(Grid grid, UIElement element, int index, GridLength size, bool horizontal)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(element, index);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(element, index);
            }

            grid.Children.Add(element);
        }

        /// <summary>
        /// Keeps the sizes that the user dragged, so that the serializer saves them.
        /// </summary>
        private static void StoreSizes(Grid grid, IList<LayoutGroup> children, bool horizontal)
        {
            for (var i = 0; i < children.Count; i++)
            {
                if (horizontal)
                    children[i].DockWidth = grid.ColumnDefinitions[2 * i].Width;
                else
                    children[i].DockHeight = grid.RowDefinitions[2 * i].Height;
            }
        }

        private FrameworkElement BuildPane(LayoutGroup pane, Dock tabPlacement)
        {
            var tabControl = new TabControl { TabStripPlacement = tabPlacement };
            foreach (var content in pane.Children.OfType<LayoutContent>().Where(c => c.Content != null))
            {
                if (!_presenters.TryGetValue(content, out var presenter))
                    _presenters[content] = presenter = new ContentPresenter();
                presenter.Content = content.Content;
                if (presenter.Parent is TabItem oldTab)
                    oldTab.Content = null;

                var tab = new TabItem { Content = presenter, Tag = content };
                // The tab header binds straight to the item's own Title property. AvalonDock shows
                // LayoutContent.Title, which follows the item only through
                // LayoutItemContainerStyle.
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Title") { Source = content.Content, FallbackValue = content.Title });
                tabControl.Items.Add(tab);
                _tabs[content] = tab;
                if (content.IsSelected)
                    tabControl.SelectedItem = tab;
            }

            tabControl.SelectionChanged += (s, e) =>
            {
                if (_building || e.OriginalSource != tabControl || !(tabControl.SelectedItem is TabItem { Tag: LayoutContent selected }))
                    return;

                selected.Select();
                ActiveContent = selected.Content;
            };
            return tabControl;
        }
    }
}
