// Stand-in for AvalonDock's XmlLayoutSerializer (Xceed.Wpf.AvalonDock.Layout.Serialization), not
// served by the package feed. It writes and reads the layout as XML in AvalonDock's element names
// (LayoutRoot, RootPanel, LayoutPanel, Layout[Document|Anchorable]PaneGroup,
// Layout[Document|Anchorable]Pane, LayoutDocument, LayoutAnchorable, Hidden) and attributes
// (Orientation, DockWidth, DockHeight, Id, Title, ContentId, IsSelected, PreviousContainerId);
// other elements and attributes (side panels, floating windows, floating sizes) are skipped.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private static readonly GridLengthConverter GridLengths = new GridLengthConverter();
        private readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            _manager = manager;
        }

        public void Serialize(Stream stream)
        {
            var layout = _manager.Layout;
            var root = new XElement("LayoutRoot",
                Write(layout.RootPanel, "RootPanel"),
                new XElement("Hidden", layout.Hidden.Select(a => Write(a, null))));
            root.Save(stream);
        }

        public void Deserialize(TextReader reader)
        {
            var element = XElement.Load(reader);
            if (element.Name != "LayoutRoot")
                throw new InvalidOperationException($"A layout starts with LayoutRoot, not {element.Name}.");

            var layout = new LayoutRoot();
            var rootPanel = element.Element("RootPanel");
            if (rootPanel != null)
                layout.RootPanel = (LayoutPanel)Read(rootPanel, new LayoutPanel());

            var panes = layout.Descendents().OfType<LayoutAnchorablePane>().Where(p => p.Id != null).ToList();
            foreach (var hidden in element.Element("Hidden")?.Elements("LayoutAnchorable") ?? Enumerable.Empty<XElement>())
            {
                var anchorable = (LayoutAnchorable)Read(hidden, new LayoutAnchorable());
                anchorable.PreviousContainer = panes.FirstOrDefault(p => p.Id == (string)hidden.Attribute("PreviousContainerId"));
                anchorable.Parent = layout;
                layout.Hidden.Add(anchorable);
            }

            // This stub raises no LayoutSerializationCallback, unlike AvalonDock. Instead, setting
            // Layout makes the manager give each source item to the empty anchorable with the
            // item's ContentId.
            _manager.Layout = layout;
        }

        private static XElement Write(LayoutElement element, string name)
        {
            var xml = new XElement(name ?? element.GetType().Name);
            switch (element)
            {
                case LayoutGroup group:
                    if (group is LayoutPanel panel)
                        xml.SetAttributeValue("Orientation", panel.Orientation);
                    xml.SetAttributeValue("Id", group.Id);
                    xml.SetAttributeValue("DockWidth", GridLengths.ConvertToInvariantString(group.DockWidth));
                    xml.SetAttributeValue("DockHeight", GridLengths.ConvertToInvariantString(group.DockHeight));
                    xml.Add(group.Children.Select(c => Write(c, null)));
                    break;
                case LayoutContent content:
                    xml.SetAttributeValue("Title", content.Title ?? content.Content?.GetType().GetProperty("Title")?.GetValue(content.Content));
                    xml.SetAttributeValue("ContentId", content.ContentId);
                    if (content.IsSelected)
                        xml.SetAttributeValue("IsSelected", true);
                    if (content is LayoutAnchorable { PreviousContainer: { } previous })
                        xml.SetAttributeValue("PreviousContainerId", previous.Id ??= Guid.NewGuid().ToString());
                    break;
            }

            return xml;
        }

        private static LayoutElement Read(XElement xml, LayoutElement element)
        {
            switch (element)
            {
                case LayoutGroup group:
                    if (group is LayoutPanel panel && xml.Attribute("Orientation") is { } orientation)
                        panel.Orientation = (Orientation)Enum.Parse(typeof(Orientation), orientation.Value);
                    group.Id = (string)xml.Attribute("Id");
                    if (xml.Attribute("DockWidth") is { } width)
                        group.DockWidth = (GridLength)GridLengths.ConvertFromInvariantString(width.Value);
                    if (xml.Attribute("DockHeight") is { } height)
                        group.DockHeight = (GridLength)GridLengths.ConvertFromInvariantString(height.Value);

                    foreach (var childXml in xml.Elements())
                    {
                        var child = Create(childXml.Name.LocalName);
                        if (child != null)
                            group.AddChild(Read(childXml, child));
                    }
                    break;
                case LayoutContent content:
                    content.Title = (string)xml.Attribute("Title");
                    content.ContentId = (string)xml.Attribute("ContentId");
                    content.IsSelected = (bool?)xml.Attribute("IsSelected") ?? false;
                    break;
            }

            return element;
        }

        private static LayoutElement Create(string name) => name switch
        {
            "LayoutPanel" => new LayoutPanel(),
            "LayoutDocumentPaneGroup" => new LayoutDocumentPaneGroup(),
            "LayoutAnchorablePaneGroup" => new LayoutAnchorablePaneGroup(),
            "LayoutDocumentPane" => new LayoutDocumentPane(),
            "LayoutAnchorablePane" => new LayoutAnchorablePane(),
            "LayoutDocument" => new LayoutDocument(),
            "LayoutAnchorable" => new LayoutAnchorable(),
            _ => null
        };
    }
}
