/*
 * Wraps a TextBoxInfoViewModel as a schema designer node and exposes its text, italic, bold and
 * font size as notifying properties whose getters and setters pass straight through to Info. Each
 * setter writes Info only when the value differs and then raises PropertyChanged for itself, so
 * bindings see one notification per real change. The constructors pair Info with a TextBoxNode
 * stored as SchemaItem in one of three ways: building the node from info.Model, taking both as
 * given, or building the info from the node. A double-click hands this view model to
 * Schema.EditTextBox.
 */
namespace EvveTra.Studio.ViewModels
{
    using System;
    using EvveTra.Studio.Model;
    using EvveTra.Wpf.Controls;
    using ViewModels.Resources;    

    public class TextBoxNodeViewModel : SchemaNodeViewModel
    {
        private TextBoxInfoViewModel _info;
        public TextBoxInfoViewModel Info
        {
            get
            {
                return this._info;
            }
            set
            {
                this._info = value;
            }
        }

        /// <summary>
        /// Of the four pass-through properties, only Text is marked as a UserProperty, under the
        /// Information category with sort order 0.
        /// </summary>
        [UserProperty(CategoryResourceString = "Information", NameResourceString = "Text", ResourceContainerType = typeof(Resources.CommonRes), SortOrder = 0)]
        public string Text
        {
            get
            {
                return this.Info.Text;
            }
            set
            {
                if (this.Info.Text == value) return;
                this.Info.Text = value;
                RaisePropertyChanged(() => this.Text);
            }
        }

        public bool IsItalic
        {
            get
            {
                return this.Info.IsItalic;
            }
            set
            {
                if (this.Info.IsItalic == value) return;
                this.Info.IsItalic = value;
                RaisePropertyChanged(() => this.IsItalic);
            }
        }

        public bool IsBold
        {
            get
            {
                return this.Info.IsBold;
            }
            set
            {
                if (this.Info.IsBold == value) return;
                this.Info.IsBold = value;
                RaisePropertyChanged(() => this.IsBold);
            }
        }

        public double FontSize
        {
            get
            {
                return this.Info.FontSize;
            }
            set
            {
                // This is an exact double comparison: assigning 12.0 over 12.0 raises nothing, but
                // NaN never equals itself, so assigning NaN always writes and notifies.
                if (this.Info.FontSize == value) return;
                this.Info.FontSize = value;
                RaisePropertyChanged(() => this.FontSize);
            }
        }

        public TextBoxNodeViewModel() { }

        public TextBoxNodeViewModel(SchemaDesignerViewModel schemaDesigner, TextBoxInfoViewModel info)
            : base(schemaDesigner)
        {
            // The null check runs before info.Model is read on the next line.
            this.Info = info ?? throw new ArgumentNullException("info");
            this.SchemaItem = new TextBoxNode(info.Model);
        }

        public TextBoxNodeViewModel(SchemaDesignerViewModel schemaDesigner, TextBoxNode textBoxNode, TextBoxInfoViewModel info)
            : base(schemaDesigner)
        {
            this.Info = info;
            this.SchemaItem = textBoxNode;
        }

        public TextBoxNodeViewModel(SchemaDesignerViewModel schemaDesigner, TextBoxNode textBoxNode)
            : base(schemaDesigner)
        {
            var info = new TextBoxInfoViewModel(textBoxNode.Info);
            this.Info = info;
            this.SchemaItem = textBoxNode;
        }

        public override void HandleDoubleClick()
        {
            Schema.EditTextBox(this);
        }

    }
}
