/*
 * Wraps a CommentNode schema item and exposes its text for binding, raising a change notification
 * only when the text actually changes.
 */
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class CommentNodeViewModel : SchemaNodeViewModel
    {
        /// <summary>
        /// An as cast: null if SchemaItem holds another type, which makes Text throw.
        /// </summary>
        internal CommentNode CommentNode { get { return SchemaItem as CommentNode; } }

        public string Text
        {
            get { return CommentNode.Text; }
            set
            {
                if (CommentNode.Text == value)
                {
                    return;
                }

                CommentNode.Text = value;
                RaisePropertyChanged("Text");
            }
        }

        public CommentNodeViewModel(SchemaDesignerViewModel schemaDesigner, CommentNode model)
            : base(schemaDesigner)
        {
            SchemaItem = model;
        }
    }
}
