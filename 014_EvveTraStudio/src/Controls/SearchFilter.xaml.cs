/*
 * Gives the search box two bindable dependency properties, the filter text and a clear command, so
 * a host can bind both through the control; the code-behind holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for SearchFilter.xaml
    /// </summary>
    public partial class SearchFilter : UserControl
    {
        public SearchFilter()
        {
            InitializeComponent();
        }


        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }
        /// <summary>
        /// The registered name must match the CLR property for XAML and bindings; the default ""
        /// makes the getter return empty rather than null until a value is set.
        /// </summary>
        public static readonly DependencyProperty FilterTextProperty =
            DependencyProperty.Register("FilterText", typeof(string), typeof(SearchFilter), new PropertyMetadata(""));

        public ICommand ClearFilterCommand
        {
            get { return (ICommand)GetValue(ClearFilterCommandProperty); }
            set { SetValue(ClearFilterCommandProperty, value); }
        }

        /// <summary>
        /// No default is given, so ClearFilterCommand stays null until a host binds or sets it.
        /// </summary>
        public static readonly DependencyProperty ClearFilterCommandProperty =
           DependencyProperty.Register("ClearFilterCommand", typeof(ICommand), typeof(SearchFilter), new UIPropertyMetadata());

    }
}
