/*
 * Builds a clipboard snapshot from a mixed selection of schema items. Execute first sorts Items by
 * view-model type into separate arrays for each kind, then asks NodeIntraconnectionsQuery for the
 * connections among the collected nodes. Finally it packs everything into a
 * ClipboardSchemaPresentationModel that is mapped to the ClipboardSchema result. The private
 * fields carry state between these steps, so every gathering method must run before
 * GetClipboardSchema.
 */
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.Queries;

public class ClipboardSchemaQuery : Query<ClipboardSchema>
{
    private ClipboardSchema _clipboardSchema;

    private ComponentNodeViewModel[] _components;
    private PortalNodeViewModel[] _portals;
    private UnitNodeViewModel[] _units;
    private IEnumerable<ConnectionViewModel> _intraconnections;
    private ChannelNodeViewModel[] _channels;
    private ConnectionSplitterNodeViewModel[] _connectionSplitters;
    private TextBoxNodeViewModel[] _textboxes;
    private RectangleNodeViewModel[] _rectangles;
    
    /// <summary>
    /// Must be set before Execute; a null value makes the first OfType call throw.
    /// </summary>
    public IEnumerable<object> Items { get; set; }

    public override void Execute()
    {
        GetSchemaItems();
        GetClipboardSchema();

        Result = _clipboardSchema;
    }

    private void GetSchemaItems()
    {
        GetComponents();
        GetPortals();
        GetUnits();
        GetChannels();
        GetConnectionSplitters();
        // Runs after the five node arrays are filled because GetConnections unions them; moved
        // earlier, a null array would make Cast or Union throw.
        GetConnections();
        GetTextboxes();
        GetRectangles();
    }

    private void GetRectangles()
    {
        _rectangles = Items.OfType<RectangleNodeViewModel>().ToArray();
    }

    private void GetTextboxes()
    {
        _textboxes = Items.OfType<TextBoxNodeViewModel>().ToArray();
    }

    private void GetComponents()
    {
        // Units and channels that also match ComponentNodeViewModel are dropped here, so each such
        // node lands only in its own array and not in the components list too.
        _components = Items.OfType<ComponentNodeViewModel>()
            .Where(x => x is not UnitNodeViewModel && x is not ChannelNodeViewModel)
            .ToArray();
    }

    private void GetPortals()
    {
        _portals = Items.OfType<PortalNodeViewModel>().ToArray();
    }

    private void GetUnits()
    {
        _units = Items.OfType<UnitNodeViewModel>().ToArray();
    }

    private void GetChannels()
    {
        _channels = Items.OfType<ChannelNodeViewModel>().ToArray();
    }

    private void GetConnections()
    {
        // Cast gives the sequences a common element type so they can be unioned; Union also drops
        // any node that appears in more than one array.
        var allNodesPresentationModels = _components.Cast<ConnectableSchemaNodeViewModel>().Union(_portals)
            .Union(_units)
            .Union(_channels)
            .Union(_connectionSplitters);

        _intraconnections = ExecuteQuery(new NodeIntraconnectionsQuery { Nodes = allNodesPresentationModels });
    }

    private void GetConnectionSplitters()
    {
        _connectionSplitters = Items.OfType<ConnectionSplitterNodeViewModel>().ToArray();
    }

    private void GetClipboardSchema()
    {
        ClipboardSchemaPresentationModel clipboardSchemaPresentationModel = new ClipboardSchemaPresentationModel
        {
            Components = _components,
            Portals = _portals,
            Units = _units,
            Channels = _channels,
            ConnectionSplitters = _connectionSplitters,
            Intraconnections = _intraconnections,
            Rectangles = _rectangles,
            Textboxes = _textboxes
        };
        _clipboardSchema = clipboardSchemaPresentationModel.MapTo<ClipboardSchema>();
    }
}
