// Stand-in for AvalonDock (Xceed.Wpf.AvalonDock), not served by the package feed: its XAML
// namespace, mapped to the stand-in's namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/avalondock", "avalonDock")]
