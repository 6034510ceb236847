using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EvveTra.Wpf.Controls
{
    /// <summary>
    /// Lists the [UserProperty] properties of its DataContext, grouped by category and ordered by
    /// SortOrder, each with an editor bound to it: a check box for bool, a combo box for an enum,
    /// a text box otherwise; read-only when IsReadOnly is set or the property has no public setter.
    /// </summary>
    public class PropertyGrid : ContentControl
    {
        public PropertyGrid()
        {
            // Only a new DataContext rebuilds the grid. Changed values flow through the bindings,
            // but the property list of an object is read once.
            DataContextChanged += (s, e) => Rebuild();
        }

        private void Rebuild()
        {
            var source = DataContext;
            if (source == null)
            {
                Content = null;
                return;
            }

            // Inherited attributes count, so an override of a marked property is listed. Rows are
            // sorted by category, with null first, then SortOrder, then name, so each category's
            // rows are adjacent.
            var properties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (Property: p, Attribute: p.GetCustomAttribute<UserPropertyAttribute>(true)))
                .Where(p => p.Attribute != null)
                .Select(p => (p.Property, p.Attribute, Category: Text(p.Attribute, p.Attribute.CategoryResourceString, p.Attribute.Category)))
                .OrderBy(p => p.Category)
                .ThenBy(p => p.Attribute.SortOrder)
                .ThenBy(p => p.Property.Name);

            var grid = new Grid { Margin = new Thickness(2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            string category = null;
            foreach (var (property, attribute, propertyCategory) in properties)
            {
                // Properties with no category add no header; they sort first, so they stand above
                // every header. Equal categories are adjacent, so each header appears once.
                if (!string.IsNullOrEmpty(propertyCategory) && propertyCategory != category)
                {
                    category = propertyCategory;
                    AddRow(grid, new TextBlock { Text = category, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 6, 0, 2) }, null);
                }

                // The label is the resource string, else Description, else the property name.
                var label = new TextBlock
                {
                    Text = Text(attribute, attribute.NameResourceString, attribute.Description) ?? property.Name,
                    Margin = new Thickness(0, 2, 8, 2),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // A property is read-only when the attribute says so, or when it has no setter or
                // a non-public one, such as private set.
                AddRow(grid, label, CreateEditor(property, attribute.IsReadOnly || property.SetMethod == null || !property.SetMethod.IsPublic));
            }

            Content = new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private static FrameworkElement CreateEditor(PropertyInfo property, bool isReadOnly)
        {
            // The path is relative to the DataContext that the editors inherit from this control.
            // ValidatesOnExceptions shows setter and conversion errors as validation errors.
            var binding = new Binding(property.Name)
            {
                Mode = isReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                ValidatesOnExceptions = true
            };
            // Nullable types are unwrapped, so bool? gets a check box too, and its null shows as
            // the indeterminate state.
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

            FrameworkElement editor;
            if (type == typeof(bool))
            {
                editor = new CheckBox { IsEnabled = !isReadOnly, VerticalAlignment = VerticalAlignment.Center };
                editor.SetBinding(ToggleButton.IsCheckedProperty, binding);
            }
            else if (type.IsEnum)
            {
                // The list holds every defined value. A null nullable enum shows as no selection.
                editor = new ComboBox { ItemsSource = Enum.GetValues(type), IsEnabled = !isReadOnly };
                editor.SetBinding(Selector.SelectedItemProperty, binding);
            }
            else
            {
                // The value is written back when focus is lost, so partly typed text is not
                // converted on every keystroke.
                binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                editor = new TextBox { IsReadOnly = isReadOnly };
                editor.SetBinding(TextBox.TextProperty, binding);
            }

            editor.Margin = new Thickness(0, 2, 0, 2);
            return editor;
        }

        private static void AddRow(Grid grid, FrameworkElement label, FrameworkElement editor)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The row just added is the last one.
            var row = grid.RowDefinitions.Count - 1;

            Grid.SetRow(label, row);
            // A header row has no editor, so its label spans both columns.
            Grid.SetColumnSpan(label, editor == null ? 2 : 1);
            grid.Children.Add(label);

            if (editor == null)
                return;

            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            grid.Children.Add(editor);
        }

        /// <summary>
        /// The resource string named by resourceName in the attribute's ResourceContainerType; the
        /// fallback when there is none.
        /// </summary>
        private static string Text(UserPropertyAttribute attribute, string resourceName, string fallback)
        {
            // NonPublic is needed because resource classes generated from .resx files have
            // internal properties. A missing resource, or one whose value is not a string, falls
            // back.
            if (attribute.ResourceContainerType != null && !string.IsNullOrEmpty(resourceName))
            {
                var resource = attribute.ResourceContainerType.GetProperty(resourceName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (resource?.GetValue(null) is string text)
                    return text;
            }

            return fallback;
        }
    }
}
