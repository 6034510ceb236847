/*
 * Schema node that carries a piece of free text.
 */
namespace EvveTra.Studio.Model
{
    public class CommentNode : SchemaNode
    {
        public CommentNode(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }
}
