/*
 * Wraps a SymbolInfo model with bindable position, size, border, font, alignment and text. Each
 * property reads and writes the model directly and raises a change only when the value actually
 * differs. GetViewModel picks the concrete subclass that matches the model's runtime type, so
 * callers get a typed view model without testing the type themselves.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.Core;
using System;
using System.Windows;

namespace EvveTra.Studio.ViewModels
{
    public class SymbolInfoViewModel : ViewModelBase
    {
        internal SymbolInfo symbolInfo;

        public SymbolInfoViewModel(SymbolInfo symbolInfo)
        {
            // Rejecting null here lets every property dereference symbolInfo without checks.
            if (symbolInfo == null)
            {
                throw new ArgumentNullException("symbolInfo");
            }
            this.symbolInfo = symbolInfo;
        }

        public static SymbolInfoViewModel GetViewModel(SymbolInfo symbolInfo)
        {
            SymbolInfoViewModel retVal = null;
            // Four cases are checked. A model that matches none leaves retVal null, and null is
            // returned.
            TypeSwitch.Do(
                symbolInfo,
                TypeSwitch.Case<Line>(
                    l =>
                    {
                        retVal = new LineViewModel(l);
                    }),
                TypeSwitch.Case<Square>(
                    s =>
                    {
                        retVal = new SquareViewModel(s);
                    }),
                TypeSwitch.Case<SnappingPoint>(
                    l =>
                    {
                        retVal = new SnappingPointViewModel(l);
                    }),
                TypeSwitch.Case<TextBox>(
                    l =>
                    {
                        retVal = new TextBoxViewModel(l);
                    }));
            return retVal;
        }

        public Point Position
        {
            // The model's integer X and Y become the double coordinates of the Point.
            get { return new Point(symbolInfo.X, symbolInfo.Y); }
            set
            {
                // The comparison uses the incoming doubles before truncation, so a fractional
                // value never counts as equal. For example, setting 10.7 over a stored 10 stores
                // 10 again and still raises a change.
                if (symbolInfo.X == value.X && symbolInfo.Y == value.Y)
                {
                    return;
                }
                // Casting to int truncates toward zero; for example (10.7, -3.9) is stored as X 10
                // and Y -3.
                symbolInfo.X = (int)value.X;
                symbolInfo.Y = (int)value.Y;
                // Only Position is raised, since X and Y are not exposed separately.
                RaisePropertyChanged(nameof(Position));
            }
        }

        public int Width
        {
            get { return symbolInfo.Width; }
            set
            {
                if (symbolInfo.Width == value)
                {
                    return;
                }
                symbolInfo.Width = value;
                RaisePropertyChanged(nameof(Width));
            }
        }
        public int Height
        {
            get { return symbolInfo.Height; }
            set
            {
                if (symbolInfo.Height == value)
                {
                    return;
                }
                symbolInfo.Height = value;
                RaisePropertyChanged(nameof(Height));
            }
        }

        public int BorderThickness
        {
            get { return symbolInfo.BorderThickness; }
            set
            {
                if (symbolInfo.BorderThickness == value)
                {
                    return;
                }
                symbolInfo.BorderThickness = value;
                RaisePropertyChanged(nameof(BorderThickness));
            }
        }

        public int FontSize
        {
            get { return symbolInfo.FontSize; }
            set
            {
                if (symbolInfo.FontSize == value)
                {
                    return;
                }
                symbolInfo.FontSize = value;
                RaisePropertyChanged(nameof(FontSize));
            }
        }

        public string Alignment
        {
            get { return symbolInfo.Alignment; }
            set
            {
                if (symbolInfo.Alignment == value)
                {
                    return;
                }
                symbolInfo.Alignment = value;
                RaisePropertyChanged(nameof(Alignment));
            }
        }

        public string Text
        {
            get { return symbolInfo.Text; }
            set
            {
                if (symbolInfo.Text == value)
                {
                    return;
                }
                symbolInfo.Text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }
    }
}
