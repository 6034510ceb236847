using System;
using System.Linq;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// One schema of the project: its name, its place in the tab order and its nodes. Unit and
    /// channel nodes are the ones their unit and channel view models own; connections and portals
    /// come from the project's lookups; every other node gets its own view model.
    /// </summary>
    public class SchemaViewModel : ViewModelBase
    {
        public SchemaViewModel(Schema model, ProjectViewModel project,
            Func<Connection, ConnectionViewModel> getConnectionVm, Func<PortalInfo, PortalInfoViewModel> getPortalVm)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Project = project;
            Parent = project;

            var designer = project.SchemaDesigners?.FirstOrDefault(sd => sd.SchemaId == model.Id);

            SchemaNodes = new ViewModelCollectionProxy<SchemaItemViewModel, SchemaItem>(
                model.SchemaItems, vm => vm.SchemaItem, item => CreateNode(item, designer, getConnectionVm, getPortalVm));

            // The statistics tool window recounts the project's components on this message.
            SchemaNodes.CollectionChanged += (_, _) => SendMessage(new SchemaNodeCollectionChangedMessage());
        }

        public Schema Model { get; }

        public ProjectViewModel Project { get; }

        public ViewModelCollectionProxy<SchemaItemViewModel, SchemaItem> SchemaNodes { get; }

        [UserProperty(NameResourceString = nameof(CommonRes.Name),
            CategoryResourceString = nameof(CommonRes.Information),
            ResourceContainerType = typeof(CommonRes),
            SortOrder = 0)]
        public string Name
        {
            get { return Model.Name; }
            set
            {
                if (Model.Name == value)
                {
                    return;
                }

                Model.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// The schema's place among the tabs, counted from 1 (the model's SortIndex counts from 0).
        /// </summary>
        [UserProperty(Description = nameof(SortOrder),
            CategoryResourceString = nameof(CommonRes.Information),
            ResourceContainerType = typeof(CommonRes),
            SortOrder = 1)]
        public int SortOrder
        {
            get { return Model.SortIndex + 1; }
            set
            {
                if (Model.SortIndex == value - 1)
                {
                    return;
                }

                Model.SortIndex = value - 1;
                RaisePropertyChanged(() => SortOrder);
            }
        }

        /// <summary>
        /// Tombstones the schema's own node view models; unit and channel nodes belong to their
        /// units and are left to them.
        /// </summary>
        public void Tombstone()
        {
            foreach (var node in SchemaNodes.Where(n => n is not UnitNodeViewModel && n is not ChannelNodeViewModel).ToArray())
            {
                node.Tombstone();
            }
        }

        private SchemaItemViewModel CreateNode(SchemaItem item, SchemaDesignerViewModel designer,
            Func<Connection, ConnectionViewModel> getConnectionVm, Func<PortalInfo, PortalInfoViewModel> getPortalVm)
        {
            SchemaItemViewModel node;
            switch (item)
            {
                case Connection connection:
                    return getConnectionVm(connection);
                case UnitNode unitNode:
                    node = Project.Units.First(u => u.Model == unitNode.Unit).UnitNode;
                    break;
                case ChannelNode channelNode:
                    var channel = Project.Units
                        .SelectMany(u => u.ChannelGroups)
                        .SelectMany(g => g.Channels)
                        .First(c => c.Channel == channelNode.Channel);
                    node = channelNode.Direction == ChannelDirection.Input ? channel.InChannelNode : channel.OutChannelNode;
                    break;
                case PortalNode portalNode:
                    return new PortalNodeViewModel(designer, portalNode, getPortalVm(portalNode.Info), getConnectionVm);
                case ComponentNode componentNode:
                    var info = Project.CurrentFirmware.Components
                        .Single(c => c.Id == componentNode.Info.Id && c.Revision == componentNode.Info.Revision);
                    return new ComponentNodeViewModel(designer, componentNode, info, getConnectionVm);
                case ConnectionSplitterNode splitterNode:
                    return new ConnectionSplitterNodeViewModel(designer, splitterNode, getConnectionVm);
                case RectangleNode rectangleNode:
                    return new RectangleNodeViewModel(designer, rectangleNode);
                case TextBoxNode textBoxNode:
                    return new TextBoxNodeViewModel(designer, textBoxNode);
                case PrintableAreaNode printableAreaNode:
                    return new PrintableAreaNodeViewModel(designer, printableAreaNode);
                case CommentNode commentNode:
                    return new CommentNodeViewModel(designer, commentNode);
                default:
                    throw new NotSupportedException(item.GetType().Name);
            }

            // The unit and channel nodes were made for the default schema's designer.
            if (designer != null)
            {
                node.Schema = designer;
            }

            return node;
        }
    }
}
