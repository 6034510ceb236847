using System.Windows;
using EvveTra.Studio.Controls.SchemaDesigner;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class DefaultPasteStartPositionQuery
    {
        public SchemaDesigner SchemaDesigner { get; }

        public DefaultPasteStartPositionQuery(SchemaDesigner schemaDesigner)
        {
            SchemaDesigner = schemaDesigner;
        }
    }

    /// <summary>
    /// Where a paste goes when no position is given: just inside the top left corner of the part
    /// of the schema that the designer shows, in schema coordinates.
    /// </summary>
    public class DefaultPasteStartPositionQueryHandler : Query<Point>
    {
        private const double Margin = 20;
        private readonly DefaultPasteStartPositionQuery _query;

        public DefaultPasteStartPositionQueryHandler(DefaultPasteStartPositionQuery query)
        {
            _query = query;
        }

        public override void Execute()
        {
            var designer = _query.SchemaDesigner;
            Result = designer.Scroller.TranslatePoint(new Point(Margin, Margin), designer.Schema.ContentCanvas);
        }
    }
}
