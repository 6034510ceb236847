/*
 * Turns the units listed in a clipboard schema into unit nodes on the target schema designer,
 * keeping only units that still exist in the command's project. Execute first walks the clipboard
 * units in CreateUnits, filling three collections and a missing-unit flag, then GetResult packages
 * that state into CreateResult. Each found node is stored under its clipboard Id and mapped back
 * to its clipboard entry.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste;

public class CreateUnitsFromClipboardCommandHandler : Command<CreateUnitsFromClipboardCommandHandler.CreateResult>
{
    private readonly CreateUnitsFromClipboardCommand _command;
    private readonly List<UnitNodeViewModel> _units;
    private readonly Dictionary<Guid, ConnectableSchemaNodeViewModel> _nodesById;
    private readonly Dictionary<ConnectableSchemaNodeViewModel, UnitNode> _clipboardUnitsByNode;
    private bool _missingUnitsFound;

    public CreateUnitsFromClipboardCommandHandler(CreateUnitsFromClipboardCommand command)
    {
        _command = command;
        _units = new List<UnitNodeViewModel>();
        _nodesById = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
        _clipboardUnitsByNode = new Dictionary<ConnectableSchemaNodeViewModel, UnitNode>();
    }

    public override void Execute()
    {
        CreateUnits();
        GetResult();
    }

    private void CreateUnits()
    {
        foreach (var clipboardUnit in _command.ClipboardSchema.Units)
        {
            // GetUnit runs a UnitQuery scoped to the command's project; a null result means the
            // clipboard refers to a unit this project does not have.
            var unit = GetUnit(clipboardUnit.UnitGuid);//only create nodes for units existing in project
            if (unit == null)
            {
                // The entry is skipped rather than failing the paste; the flag lets callers report
                // that some units were left out.
                _missingUnitsFound = true;
                continue;
            }
            var unitNode = unit.UnitNode;
            // Points the node at the designer being pasted into.
            unitNode.Schema = _command.SchemaDesigner;
            _units.Add(unitNode);
            // Dictionary.Add throws ArgumentException if two clipboard units share an Id, or if
            // the same node object comes back for two entries.
            _nodesById.Add(clipboardUnit.Id, unitNode);
            _clipboardUnitsByNode.Add(unitNode, clipboardUnit);
        }
    }

    private UnitViewModel GetUnit(Guid guid)
    {
        return Query(new UnitQuery
        {
            Guid = guid,
            Project = _command.Project
        });
    }

    private void GetResult()
    {
        // The result holds the handler's own collections, not copies.
        Result = new CreateResult
        {
            Units = _units,
            NodesById = _nodesById,
            ClipboardUnitsByNode = _clipboardUnitsByNode,
            MissingUnitsFound = _missingUnitsFound
        };

    }

    public class CreateResult
    {
        public IEnumerable<UnitNodeViewModel> Units { get; set; }
        public Dictionary<Guid, ConnectableSchemaNodeViewModel> NodesById { get; set; }
        public Dictionary<ConnectableSchemaNodeViewModel, UnitNode> ClipboardUnitsByNode { get; set; }
        public bool MissingUnitsFound { get; set; }

        public CreateResult()
        {
            // Empty defaults keep every property non-null when a result is built without a paste.
            Units = new UnitNodeViewModel[0];
            NodesById = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
            ClipboardUnitsByNode = new Dictionary<ConnectableSchemaNodeViewModel, UnitNode>();
        }
    }
}
