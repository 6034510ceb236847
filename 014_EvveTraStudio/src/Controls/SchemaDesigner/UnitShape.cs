/*
 * Component shape for unit nodes with a blue border. Its 10 by 6 minimum size makes the base
 * bounds calculation enlarge any smaller preferred bounds.
 */
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls;
using System.Windows;
using System.Windows.Media;

namespace EvveTra.Studio.Controls.SchemaDesigner
{
    class UnitShape : ComponentShape
    {
        public UnitShape(UnitNodeViewModel unit, VirtualCanvas parent)
            : base(unit, parent)
        {
            //Set default values of Unit
            this.BorderBrush = Brushes.Blue;
        }

        protected override Size MinSize
        {
            get
            {
                return new Size(10, 6);
            }
        }

    }
}
