/*
 * Builds a Project model from a project XML document, read either from a path through the storage
 * adapter or from a caller's stream. The file upgrader runs on the XML first and each of its
 * messages is published as an info notification. The project is then filled in a fixed order: the
 * header (format check, firmware selection, checksum, save time, schema size), units, portals, one
 * or more schemas with their nodes and connections, and copy-paste lookups. Later steps look up
 * what earlier steps created: channel and unit nodes resolve against loaded units, portal nodes
 * against loaded portals, and connections against node positions in each schema. Finally the model
 * is re-serialized to compute a SHA-512 checksum, and a net-list command records the calculated
 * net-list checksum.
 */
using EvveTra.Infrastructure.Cloud.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.IO.ProjectFileConverters;
using EvveTra.Studio.Model;
using EvveTra.Studio.Services;
using Semver;

namespace EvveTra.Studio.IO
{
    public partial class ProjectLoader : IProjectLoader
    {
        /// <summary>
        /// Supplies the firmware bundles; SetProjectFirmware takes the newest installed bundle and
        /// the active bundle from it, and the loaded project gets the active bundle's firmware.
        /// </summary>
        private readonly IFirmwareManager _firmwareManager;
        /// <summary>
        /// Runs on the parsed document before any element is read, so every Load* method sees the
        /// upgraded layout.
        /// </summary>
        private readonly IProjectFileUpgrader _projectFileUpgrader;
        /// <summary>
        /// Receives one info-level NotificationMessage for each message the upgrader returns.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Created here rather than passed to the constructor; its only use is running
        /// CreateNetListDataCommand once the project is built.
        /// </summary>
        private readonly ICommandExecutor _commandExecutor = new CommandExecutor();
        /// <summary>
        /// Used only by the path overload of Load, for the existence check and for opening the
        /// stream.
        /// </summary>
        private readonly IStorageAdapter _storageAdapter;

        /// <summary>
        /// Reported as the supported version in NewerStudioVersionRequiredException; the comparison
        /// that decides whether to throw uses Project.CurrentFileFormatVersion.
        /// </summary>
        public static uint CurrentFileFormatVersion
        {
            get { return 2; }
        }

        /// <summary>
        /// All four collaborators are stored as given; the command executor is the only dependency
        /// not supplied here.
        /// </summary>
        public ProjectLoader(IFirmwareManager firmwareManager, IProjectFileUpgrader projectFileUpgrader, IEventAggregator eventAggregator, IStorageAdapter storageAdapter)
        {
            this._firmwareManager = firmwareManager;
            this._projectFileUpgrader = projectFileUpgrader;
            this._eventAggregator = eventAggregator;
            this._storageAdapter = storageAdapter;
        }

        /// <summary>
        /// Passing true for a confirmation flag suppresses the matching
        /// RequiresConfirmedProjectFirmware...Exception from SetProjectFirmware, so the same file
        /// can be loaded again once the firmware change has been accepted.
        /// </summary>
        public Project Load(string path, bool confirmedFirmwareDowngrade, bool confirmedFirmwareUpgrade)
        {
            // An empty string is reported as ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (!this._storageAdapter.FileExists(path))
            {
                throw new ArgumentException($"There is no project file at {path}.");
            }
            // The stream stays open until the whole project, including checksums, has been built,
            // and is disposed when the method returns or throws.
            using (Stream sharedStream = _storageAdapter.OpenStream(path))
            {
                XDocument xmlDocument = XDocument.Load(sharedStream);
                var project = LoadProjectFromXml(xmlDocument, confirmedFirmwareDowngrade, confirmedFirmwareUpgrade, path);
                return project;
            }
        }

        /// <summary>
        /// Unlike the path overload, this one does not dispose the stream, so the caller keeps
        /// ownership; fileName only supplies the project name.
        /// </summary>
        public Project Load(Stream stream, string fileName, bool confirmedFirmwareDowngrade, bool confirmedFirmwareUpgrade)
        {
            XDocument xmlDocument = XDocument.Load(stream);
            var project = LoadProjectFromXml(xmlDocument, confirmedFirmwareDowngrade, confirmedFirmwareUpgrade, fileName);
            return project;
        }

        /// <summary>
        /// Encodes the text as UTF-8 and hashes it with SHA-512, giving a 64-byte array;
        /// LoadProjectFromXml feeds it the ProjectSaver output so the value describes the model as
        /// it would be saved.
        /// </summary>
        public static byte[] CalculateChecksum(string xml)
        {
            // String.ToString(IFormatProvider) returns the same string, so the invariant culture
            // does not change the bytes that are hashed.
            var bytes = Encoding.UTF8.GetBytes(xml.ToString(System.Globalization.CultureInfo.InvariantCulture));

            SHA512 sha;
            try
            {
                sha = new SHA512CryptoServiceProvider();
            }
            catch (PlatformNotSupportedException)
            {
                //SHA512 cannot be instantiated on machine with FIPS Algorithm enabled.
                sha = SHA512.Create();
            }
            return sha.ComputeHash(bytes);
        }

        /// <summary>
        /// uri only provides the project name: for "Plant.xml" Name becomes "Plant", and for a null
        /// uri GetFileNameWithoutExtension returns null, leaving Name null.
        /// </summary>
        private Project LoadProjectFromXml(XDocument xmlDocument, bool confirmedFirmwareDowngrade, bool confirmedFirmwareUpgrade, string uri = null)
        {
            // Everything below reads the same xmlDocument, so only changes the upgrader makes to
            // it in place reach the loader; the result object is used just for its messages.
            var upgradeResult = this._projectFileUpgrader.Upgrade(xmlDocument);
            foreach (var message in upgradeResult.Messages)
            {
                this._eventAggregator.Publish(new NotificationMessage
                {
                    Severity = Severity.Info,
                    Message = message
                });
            }

            // All later steps read from this root element named "project".
            var projectElement = xmlDocument.Element("project");
            Project newProject = new Project
            {
                //if uri null, filename will be set on save latter
                Name = Path.GetFileNameWithoutExtension(uri),
            };
            // The header must run first: it rejects newer-format files and sets CurrentFirmware,
            // which LoadUnits and LoadSchemaComponentNodes rely on; units and portals must exist
            // before schema nodes refer to them.
            LoadProjectHeader(projectElement, newProject, confirmedFirmwareDowngrade, confirmedFirmwareUpgrade);
            LoadUnits(projectElement, newProject);
            LoadPortals(projectElement, newProject);
            LoadSchemaNodes(projectElement, newProject);
            LoadCopyPasteLookups(projectElement, newProject);
            // A project that came from a file counts as saved once.
            newProject.NeverSaved = false;

            // The checksum is taken from the model re-serialized by ProjectSaver, not from the
            // file bytes, so it matches what saving the unchanged project would produce.
            var projectXml = ProjectSaver.GetProjectXml(newProject).ToString();
            newProject.CheckSum = CalculateChecksum(projectXml);

            // The net list is recalculated from the loaded model; its checksum sits next to
            // OriginDeserializedNetListCheckSum, the value read from the file header.
            NetListData netListData = _commandExecutor.ExecuteCommand(new CreateNetListDataCommand() {Project = newProject});
            newProject.OriginCalculatedNetListCheckSum = netListData.Checksum;

            return newProject;
        }

        /// <summary>
        /// Two layouts are accepted: files without a "schemas" element hold one schema's nodes
        /// directly under the project element, and files with it hold one "schema" element per
        /// schema.
        /// </summary>
        private static void LoadSchemaNodes(XElement projectElement, Project newProject)
        {
            XElement schemasElement = projectElement.Element("schemas");
            //None multischema project
            if (schemasElement == null)
            {
                // The single schema of an older file gets fixed values Id 1, name "Logic Schema"
                // and SortIndex 0, and the project element itself is scanned for its nodes.
                var schema = new Schema() { Id = 1, Name = "Logic Schema", SortIndex = 0 };
                LoadSchema(projectElement, newProject, schema);
            }
            //Multi schema files
            else
            {
                var allSchemas = schemasElement.Elements("schema");
                foreach (var schemaElement in allSchemas)
                {
                    // Each schema's id, name and sortIndex come from its attributes, and schemas
                    // are loaded in document order.
                    var schema = new Schema
                    {
                        Id = schemaElement.GetAttributeValue<int>("id", true),
                        Name = schemaElement.GetAttributeValue<string>("name", true),
                        SortIndex = schemaElement.GetAttributeValue<int>("sortIndex", true)
                    };
                    LoadSchema(schemaElement, newProject, schema);
                }
            }
        }

        /// <summary>
        /// Component, portal and splitter nodes are added before connections because connection
        /// elements name their end nodes by position in SchemaItems as filled so far; changing this
        /// order would shift those positions.
        /// </summary>
        private static void LoadSchema(XElement schemaElement, Project newProject, Schema schema)
        {
            //makes sure the schema gets added to the project, even if there are no nodes in the schema.
            //else when loading the next schema, an Id conflict would come
            newProject.Schemas.Add(schema);
            LoadSchemaComponentNodes(schemaElement, newProject, schema);
            LoadPortalNodes(schemaElement, newProject, schema);
            LoadConnectionSplitterNodes(schemaElement, newProject, schema);
            LoadSchemaConnections(schemaElement, newProject, schema);
            LoadRectangleNodes(schemaElement, schema);
            LoadTextBoxNodes(schemaElement, schema);
        }

        /// <summary>
        /// The format check comes first so files from a newer format are rejected before any
        /// firmware is chosen; firmware must be set before LoadUnits, which reads CurrentFirmware.
        /// </summary>
        private void LoadProjectHeader(XElement projectElement, Project newProject, bool confirmedFirmwareDowngrade, bool confirmedFirmwareUpgrade)
        {
            CheckRequiredStudioVersion(projectElement, newProject);
            SetProjectFirmware(projectElement, newProject, confirmedFirmwareDowngrade, confirmedFirmwareUpgrade);
            ReadFileFormatVersion(projectElement, newProject);
            ReadNetListCheckSum(projectElement, newProject);
            ReadSavedAt(projectElement, newProject);
            ReadSchemaSizeAndLayout(projectElement, newProject);
            LoadExpandedPortals(projectElement, newProject);
        }

        private void ReadNetListCheckSum(XElement projectElement, Project newProject)
        {
            // A file without "netlistChecksum" yields 0.
            newProject.OriginDeserializedNetListCheckSum = projectElement.GetAttributeValue<uint>("netlistChecksum", 0u);
        }

        /// <summary>
        /// A missing fileFormatVersion counts as 1; a value above Project.CurrentFileFormatVersion
        /// aborts loading. Otherwise the running executable's file version is stamped on the
        /// project, except in the Flashing and CommandLine environments, where ProjectStudioVersion
        /// keeps whatever value Project already has.
        /// </summary>
        private static void CheckRequiredStudioVersion(XElement projectElement, Project newProject)
        {
            // Verify if we are loading a project created with a later version of studio
            uint projectFileFormatVersion = projectElement.GetAttributeValue<uint>("fileFormatVersion", defaultValue: 1);
            if (projectFileFormatVersion > Project.CurrentFileFormatVersion)
            {
                // The exception carries the product version, this loader's format version and the
                // file's format version.
                throw new NewerStudioVersionRequiredException(HelpClasses.Helpers.GetProductVersion(), CurrentFileFormatVersion, projectFileFormatVersion);
            }

            // set version in project from exe
            Version fileVersion = HelpClasses.Helpers.GetFileVersion();

            var blockVersionSetting = App.CurrentTargetEnvironment == TargetEnvironment.Flashing ||
                                  App.CurrentTargetEnvironment == TargetEnvironment.CommandLine;

            if (blockVersionSetting == false)
            {
                newProject.ProjectStudioVersion = fileVersion;
            }
        }

        private void SetProjectFirmware(XElement projectElement, Project newProject, bool confirmedFirmwareDowngrade, bool confirmedFirmwareUpgrade)
        {
            // check if firmware version is valid
            Version firmwareVersion = projectElement.GetAttributeValue<Version>("firmware", null);
            // The attribute is parsed as System.Version and then re-parsed from its string form as
            // a semantic version, which is used in every comparison below.
            var projectFirmwareVersion = Semver.SemVersion.Parse(firmwareVersion.ToString(), SemVersionStyles.Any);
            newProject.OriginalFirmwareVersion = projectFirmwareVersion;

            // Sorted newest first by semantic sort order; bundles that are not installed are
            // skipped, so this is the newest installed bundle or null.
            FirmwareBundle latestInstalledFirmware = this._firmwareManager.FirmwareBundles
                .OrderByDescending(fw => fw.Version, SemVersion.SortOrderComparer)
                .FirstOrDefault(f => f.Installed);

            // R180/R182.1-
            // Current project version is higher than latest firmware - we need a firmware bundle upgrade
            // NET LIST firmware is decoupled so require a subset of the system to be matching for good upgrade
            if (latestInstalledFirmware == null)
            {
                // With no installed bundle at all, loading cannot go on; LatestFirmwareVersion
                // stays unset in this case.
                throw new RequiresNewerProjectFirmareInstallationException() { ProjectFirmwareVersion = projectFirmwareVersion };
            }
            // Example: an installed 180.5.0-rc0 becomes 180.5.0, so a project at 180.5.0 passes; a
            // project at 180.6.0 still throws below.
            var latestInstalledFirmwareWithoutPorts = new Semver.SemVersion(latestInstalledFirmware.Version.Major, latestInstalledFirmware.Version.Minor, latestInstalledFirmware.Version.Patch); //remove prerelease tags so 180.4.0-rc0 == 180.4.0
            // The project's firmware must not be newer than the newest installed bundle.
            if (latestInstalledFirmwareWithoutPorts.CompareSortOrderTo(projectFirmwareVersion) < 0)
            {
                throw new RequiresNewerProjectFirmareInstallationException() { ProjectFirmwareVersion = projectFirmwareVersion, LatestFirmwareVersion = latestInstalledFirmware.Version };
            }

            // if we have a later version of the firmware than the project, user must confirm firmware downgrade
            FirmwareBundle selectedFirmwareBundle = this._firmwareManager.ActiveFirmwareBundle;
            // Prerelease parts are dropped from the active bundle too. Example: project 180.4.0
            // with active 180.3.1 needs a confirmed downgrade, with active 180.5.0-rc0 a confirmed
            // upgrade, and with active 180.4.0-rc0 neither.
            var selectedFirmwareBundleWithoutPorts = new Semver.SemVersion(selectedFirmwareBundle.Version.Major, selectedFirmwareBundle.Version.Minor, selectedFirmwareBundle.Version.Patch); //remove prerelease tags so 180.4.0-rc0 == 180.4.0
            // The project's firmware is newer than the active bundle, so loading would move it
            // down to older firmware.
            if (projectFirmwareVersion.CompareSortOrderTo(selectedFirmwareBundleWithoutPorts) > 0 && !confirmedFirmwareDowngrade)
            {
                throw new RequiresConfirmedProjectFirmwareDowngradeException()
                {
                    ProjectFirmwareVersion = projectFirmwareVersion
                };
            }

            // The project's firmware is older than the active bundle, so loading would move it up
            // to newer firmware.
            if (projectFirmwareVersion.CompareSortOrderTo(selectedFirmwareBundleWithoutPorts) < 0 && !confirmedFirmwareUpgrade)
            {
                throw new RequiresConfirmedProjectFirmwareUpgradeException()
                {
                    ProjectFirmwareVersion = projectFirmwareVersion
                };
            }

            // always use the selected firmware bundle for Load even if project is upgraded/downgraded
            newProject.CurrentFirmware = selectedFirmwareBundle.Firmware;
            // The version is parsed from the firmware's own version string, not from the bundle's
            // semantic version.
            newProject.CurrentFirmwareVersion = new Version(selectedFirmwareBundle.Firmware.Version);
        }

        /// <summary>
        /// Reads the same attribute CheckRequiredStudioVersion checked, with 1 again as the
        /// default; later steps compare FileFormatVersion against 2 to scale coordinates.
        /// </summary>
        private static void ReadFileFormatVersion(XElement projectElement, Project newProject)
        {
            uint fileFormatVersion = 1;
            fileFormatVersion = projectElement.GetAttributeValue<uint>("fileFormatVersion", fileFormatVersion);
            newProject.FileFormatVersion = fileFormatVersion;
        }

        private static void ReadSavedAt(XElement projectElement, Project newProject)
        {
            XAttribute savedAtAttribute = projectElement.Attribute("savedAtUtc");
            DateTime savedAt;
            // A missing or unparsable savedAtUtc leaves SavedAt at the value Project already has.
            if (savedAtAttribute != null && DateTime.TryParse(savedAtAttribute.Value, out savedAt))
            {
                newProject.SavedAt = savedAt;
            }
        }

        /// <summary>
        /// A size comes from the "name" attribute of schemasize/size: a name in the predefined list
        /// yields that entry; an unknown name yields a custom size only when both shortside and
        /// longside are present, so "A9" with shortside 400 and longside 600 gives a 400 by 600
        /// size. Any other case leaves SchemaSize null.
        /// </summary>
        private static void ReadSchemaSizeAndLayout(XElement projectElement, Project newProject)
        {
            SchemaSize schemaSize = null;

            XElement schemaSizeElement = projectElement.Element("schemasize");
            XElement sizeElement = (schemaSizeElement != null) ? schemaSizeElement.Element("size") : null;
            string sizeName = (sizeElement != null) ? sizeElement.GetAttributeValue<string>("name", null) : null;
            //size attribute may not have been introduced in a previous release, so not every project will have it.
            if (string.IsNullOrEmpty(sizeName) == false)
            {
                List<SchemaSize> sizeList = SchemaSize.GetSizeList();
                // SingleOrDefault throws if the predefined list holds two sizes with the same
                // name.
                schemaSize = sizeList.SingleOrDefault(p => p.Name == sizeName);

                if (schemaSize == null)
                {
                    int? shortside = sizeElement.GetAttributeValue<int?>("shortside", null);
                    int? longside = sizeElement.GetAttributeValue<int?>("longside", null);
                    if (shortside.HasValue && longside.HasValue)
                    {
                        schemaSize = new SchemaSize { Name = sizeName, ShortSide = shortside.Value, LongSide = longside.Value };
                    }
                }
            }

            // A layout is applied only when a size was resolved and the layout name matches a
            // known layout; unknown names keep the size's existing layout.
            if (schemaSize != null)
            {
                //layout attribute may not have been introduced in a previous release, so not every project will have it.
                string layoutName = sizeElement.GetAttributeValue<string>("layout", null);
                if (string.IsNullOrEmpty(layoutName) == false)
                {
                    List<SchemaLayout> layoutList = SchemaSize.GetSchemaLayouts();
                    SchemaLayout layout = layoutList.SingleOrDefault(p => p.Name == layoutName);

                    if (layout != null)
                    {
                        schemaSize.Layout = layout;
                    }
                }
            }

            // Always assigned, so a project without a usable size element ends with SchemaSize
            // null.
            newProject.SchemaSize = schemaSize;
        }

        /// <summary>
        /// The "units" element is required. Each unit is built against the firmware chosen in the
        /// header, added to the project, given its stored properties on its unit node, and then
        /// completed with missing channel groups.
        /// </summary>
        private static void LoadUnits(XElement projectElement, Project newProject)
        {
            // add units
            IEnumerable<XElement> unitElements = projectElement.Element("units").Elements("unit");

            var firmware = newProject.CurrentFirmware;
            foreach (var unitElement in unitElements)
            {
                Unit unit = Unit.FromXml(unitElement, firmware);
                newProject.Units.Add(unit);
                LoadComponentProperties(unitElement, unit.UnitNode);
                LoadChannelGroups(firmware, unit);
            }
        }

        /// <summary>
        /// Adds a UnitChannelGroup for every channel group of the unit's firmware type that the
        /// unit does not yet have, so the unit ends with all groups of its type.
        /// </summary>
        private static void LoadChannelGroups(Firmware firmware, Unit unit)
        {
            // Single throws unless the firmware defines exactly one unit type with the unit's type
            // id.
            var unitTypeInProject = firmware.UnitTypes
                .Single(ut => ut.Id == unit.UnitType.Id);

            // Evaluated lazily in the loop, so each candidate is checked against UnitChannelGroups
            // as it stands at that moment.
            var missingChannelGroups = unitTypeInProject.ChannelGroups
                .Where(channelGroup => unit.UnitChannelGroups.All(ucg => ucg.ChannelGroup.Id != channelGroup.Id));

            foreach (var missingChannelGroup in missingChannelGroups)
            {
                unit.UnitChannelGroups.Add(new UnitChannelGroup(missingChannelGroup, unit));
            }
        }

        /// <summary>
        /// Each portal keeps its name, id, guid and signal definitions; the "signals" child of each
        /// portal is required.
        /// </summary>
        private static void LoadPortals(XElement projectElement, Project newProject)
        {
            // value might not be defined and thus null (prior to 178.6)
            var portalElement = projectElement.Element("portals");
            if (portalElement != null)
            {
                var xmlPortals = portalElement.Elements("portal");
                foreach (XElement xmlPortal in xmlPortals)
                {
                    // A portal without a guid gets a fresh one, which differs on every load of the
                    // same file.
                    Guid guid = xmlPortal.GetAttributeValue<Guid>("guid", Guid.NewGuid());
                    var portal = new PortalInfo(
                    xmlPortal.GetAttributeValue<string>("name"), xmlPortal.GetAttributeValue<uint>("id"))
                    {
                        Guid = guid,
                        Signals = xmlPortal.Element("signals").Elements().Select(s => SignalInfo.FromXml(s)).ToList()
                    };
                    newProject.Portals.Add(portal);
                }
            }
        }

        /// <summary>
        /// Component elements are resolved by component id plus revision against all component
        /// types the firmware offers: free components, unit components and the in and out
        /// components of every channel group.
        /// </summary>
        private static void LoadSchemaComponentNodes(XElement schemaElement, Project newProject, Schema newSchema)
        {
            // make a dictionary of all possible components in the project with unique id key (composite/primary key in database)
            // concat (zip) unit components and channel components, order doesn't matter
            var components = newProject.CurrentFirmware.Components
                .Concat( // using concat instead of Zip/union since the former enumerates all elements and the latter not, but requires same length and same order
                    newProject.CurrentFirmware.UnitTypes
                        .Select(ut => ut.UnitComponent))
                .Concat(
                    newProject.CurrentFirmware.UnitTypes
                        .SelectMany(ut => ut.ChannelGroups)
                        .SelectMany(cg => new[] { cg.InChannel.Component, cg.OutChannel.Component }));

            var allComponents = new Dictionary<ulong, ComponentInfo>();
            foreach (var component in components)
            {
                // Several channel groups can share a component, so the first occurrence of a
                // UniqueId wins and later ones are skipped instead of throwing on Add.
                if (!allComponents.Keys.Contains(component.UniqueId))
                {
                    allComponents.Add(component.UniqueId, component);
                }
            }

            // Every schema element must have a "components" child, even an empty one.
            var xmlComponents = schemaElement.Element("components").ThrowIfNull("Expected object to not be null.").Elements("component");
            foreach (XElement xmlComponent in xmlComponents)
            {
                uint id = xmlComponent.GetAttributeValue<uint>("componentId");
                int rev = xmlComponent.GetAttributeValue<int>("componentRevision");
                ComponentInfo component;
                // A component type missing from the current firmware aborts loading with its id
                // and revision in the message.
                if (!allComponents.TryGetValue(ComponentInfo.CreateUniqueId(id, rev), out component))
                {
                    throw new Exception($"Could not load project due to unknown component type (id: {id}, rev: {rev}).");
                }

                ComponentNode newComponent;
                // Plain components get a new node; channel and unit components reuse the node
                // already owned by a loaded channel or unit.
                switch (component.Type)
                {
                    case ComponentType.NodeComponent:
                        newComponent = GetComponentNode(component, xmlComponent);
                        break;
                    case ComponentType.ChannelComponent:
                        newComponent = GetChannelComponentNode(newProject, xmlComponent);
                        break;
                    case ComponentType.UnitComponent:
                        newComponent = GetUnitComponentNode(newProject, xmlComponent);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                double x = xmlComponent.GetAttributeValue<double>("x");
                double y = xmlComponent.GetAttributeValue<double>("y");

                // Files below format version 2 store positions at half scale, so x 50 and y 30
                // become 100 and 60.
                if (newProject.FileFormatVersion < 2)
                {
                    x *= 2;
                    y *= 2;
                }

                newComponent.X = x;
                newComponent.Y = y;

                // The exact type test excludes derived node types; only plain component nodes take
                // the stored "id", or get one from SetId when it is missing.
                if (newComponent.GetType() == typeof(ComponentNode))
                {
                    int? parsedId = xmlComponent.GetAttributeValue<int?>("id", null);
                    if (parsedId != null)
                    {
                        newComponent.Id = parsedId.Value;
                    }
                    else
                    {
                        newComponent.SetId(newProject);
                    }
                }

                newSchema.SchemaItems.Add(newComponent);
            }
        }

        /// <summary>
        /// Returns the unit's existing node instead of creating one; the unitId must match exactly
        /// one loaded unit.
        /// </summary>
        private static ComponentNode GetUnitComponentNode(Project newProject, XElement xmlComponent)
        {
            int unitId = xmlComponent.GetAttributeValue<int>("unitId");
            Unit unit = newProject.Units.Single(u => u.Id == unitId);
            return unit.UnitNode;
        }

        private static ComponentNode GetComponentNode(ComponentInfo component, XElement xmlComponent)
        {
            // A fresh node for the component type, then any stored property values are applied to
            // it.
            var newComponent = new ComponentNode(component);
            LoadComponentProperties(xmlComponent, newComponent);
            return newComponent;
        }

        /// <summary>
        /// Finds the channel among all units' channel groups whose id equals "channelGroupId", or
        /// the well-known physical channel group when that attribute is missing; exactly one
        /// channel may carry the stored physical identifier.
        /// </summary>
        private static ComponentNode GetChannelComponentNode(Project newProject, XElement xmlComponent)
        {
            var direction = xmlComponent.GetAttributeValue<ChannelDirection>("direction");
            int channelId = xmlComponent.GetAttributeValue<int>("channelId");

            Channel channel = newProject.Units
                .SelectMany(u => u.UnitChannelGroups)
                .Where(ucg => ucg.ChannelGroupId == (xmlComponent.GetAttributeValue<Guid?>("channelGroupId", true) ?? ChannelGroup.WellKnownId.PhysicalChannels))
                .SelectMany(g => g.Channels)
                .Single(c => ((long)c.PhysicalChannelIdentifier) == channelId);

            // The direction attribute picks between the channel's input and output node; both
            // already exist on the channel.
            ComponentNode newComponent = direction == ChannelDirection.Input ? channel.InChannelNode : channel.OutChannelNode;

            LoadComponentProperties(xmlComponent, newComponent);
            return newComponent;
        }

        /// <summary>
        /// Rectangles default to id 0 when "rectangleId" is missing, and their positions are used
        /// as stored whatever the FileFormatVersion.
        /// </summary>
        private static void LoadRectangleNodes(XElement projectElement, Schema newSchema)
        {
            XElement rectangleNodesElement = projectElement.Element("rectangleNodes");
            if (rectangleNodesElement != null)
            {
                IEnumerable<XElement> rectangleElements = rectangleNodesElement.Elements("rectangleNode");

                foreach (var rectElement in rectangleElements)
                {
                    uint rectangleId = 0;
                    rectangleId = rectElement.GetAttributeValue<uint>("rectangleId", rectangleId);

                    double width = rectElement.GetAttributeValue<double>("width", true);
                    double height = rectElement.GetAttributeValue<double>("height", true);
                    double x = rectElement.GetAttributeValue<double>("x", true);
                    double y = rectElement.GetAttributeValue<double>("y", true);

                    var rectInfo = new RectangleInfo
                    {
                        Width = width,
                        Height = height,
                        Id = rectangleId
                    };

                    var rectNode = new RectangleNode(rectInfo)
                    {
                        X = x,
                        Y = y
                    };

                    newSchema.SchemaItems.Add(rectNode);
                }
            }
        }

        /// <summary>
        /// Text boxes default to id 0 when "textBoxId" is missing; their positions, like those of
        /// rectangles, are not rescaled for older formats.
        /// </summary>
        private static void LoadTextBoxNodes(XElement projectElement, Schema newSchema)
        {
            XElement textBoxNodesElement = projectElement.Element("textBoxNodes");
            if (textBoxNodesElement != null)
            {
                IEnumerable<XElement> textBoxElements = textBoxNodesElement.Elements("textBoxNode");

                foreach (var textBoxElement in textBoxElements)
                {
                    uint textBoxId = 0;
                    textBoxId = textBoxElement.GetAttributeValue<uint>("textBoxId", textBoxId);

                    double x = textBoxElement.GetAttributeValue<double>("x");
                    double y = textBoxElement.GetAttributeValue<double>("y");

                    double fontSize = textBoxElement.GetAttributeValue<double>("fontSize");
                    bool isBold = textBoxElement.GetAttributeValue<bool>("isBold");
                    bool italic = textBoxElement.GetAttributeValue<bool>("isItalic");
                    string text = textBoxElement.GetAttributeValue<string>("text");

                    var textBoxInfo = new TextBoxInfo
                    {
                        Id = textBoxId,
                        Text = text,
                        FontSize = fontSize,
                        IsBold = isBold,
                        IsItalic = italic
                    };

                    var textBoxNode = new TextBoxNode(textBoxInfo)
                    {
                        X = x,
                        Y = y
                    };

                    newSchema.SchemaItems.Add(textBoxNode);
                }
            }
        }

        /// <summary>
        /// Each portal node refers to a project portal by "portalId" and lists signals by index
        /// into that portal's signal definitions. For every listed signal the node gets it in the
        /// stored direction plus a matching signal in the opposite direction.
        /// </summary>
        private static void LoadPortalNodes(XElement projectElement,
            Project newProject, Schema newSchema)
        {
            XElement portalNodesElement = projectElement.Element("portalNodes");
            if (portalNodesElement != null)
            {
                // ToDictionary throws if two loaded portals share an id.
                Dictionary<uint, PortalInfo> portals = newProject.Portals.ToDictionary(p => p.Id);

                IEnumerable<XElement> portalElements = portalNodesElement.Elements("portalNode");

                foreach (var portalElement in portalElements)
                {
                    #region load template Portal
                    uint portalId = portalElement.GetAttributeValue<uint>("portalId");
                    PortalNode newPortal = null;

                    PortalInfo portalInfo;
                    if (!portals.TryGetValue(portalId, out portalInfo))
                    {
                        // A portal node whose portal is not in the project aborts loading.
                        throw new ApplicationException(string.Format("Could not create project due to unknown portal (id: {0}).", portalId));
                    }

                    var x = portalElement.GetAttributeValue<double>("x", true);
                    var y = portalElement.GetAttributeValue<double>("y", true);

                    if (newProject.FileFormatVersion < 2)
                    {
                        x *= 2;
                        y *= 2;
                    }

                    newPortal = new PortalNode(portalInfo)
                    {
                        X = x,
                        Y = y
                    };
                    #endregion

                    // Newer files use signals/signal; files without "signals" must have the
                    // entries/entry form.
                    IEnumerable<XElement> xmlSignals = null;
                    if (portalElement.Element("signals") != null)
                    {
                        xmlSignals = portalElement.Element("signals").Elements("signal");
                    }
                    else
                    {
                        xmlSignals = portalElement.Element("entries").Elements("entry");
                    }
                    int newIndex = 0;
                    // Opposite-direction signals are numbered after all listed ones: with 3 listed
                    // signals the listed ones get 0, 1, 2 and their opposites 3, 4, 5.
                    int newOppositIndex = xmlSignals.Count();
                    foreach (var xmlSignal in xmlSignals)
                    {
                        int infoIndex = xmlSignal.GetAttributeValue<int>("infoIx");
                        // Enum.Parse is case-sensitive and throws on a name that SignalType does
                        // not define.
                        SignalType type = (SignalType)Enum.Parse(typeof(SignalType), xmlSignal.GetAttributeValue<string>("type"));
                        // infoIx is a position in the portal's Signals list, not an id.
                        var signal = new Signal(portalInfo.Signals[infoIndex], type, newIndex)
                        {
                            ConnectableSchemaNode = newPortal //needs a xml field if using instances in this part of file
                        };

                        // If the node already holds a signal with the same info guid and direction
                        // and a higher id, that signal takes the lower index; in every other case
                        // the new signal is added.
                        Signal newPortalFromTemplate = newPortal.Signals.FirstOrDefault(e => (e.Info.Guid == signal.Info.Guid && e.Type == signal.Type));
                        if (newPortalFromTemplate != null && newPortalFromTemplate.Id > newIndex)
                        {
                            newPortalFromTemplate.Id = newIndex;
                        }
                        else
                        {
                            newPortal.AddSignal(signal);
                        }
                        newIndex++;

                        // Add opposite signal
                        SignalType oppositType = signal.Type == SignalType.Input ? SignalType.Output : SignalType.Input;
                        var oppositeSignal = new Signal(signal.Info, oppositType, newOppositIndex)
                        {
                            ConnectableSchemaNode = newPortal //needs a xml field if using instances in this part of file
                        };

                        // The opposite signal is added only when the node has none with that info
                        // guid and direction yet.
                        Signal oldPortalFromTemplate = newPortal.Signals.FirstOrDefault(e => (e.Info.Guid == oppositeSignal.Info.Guid && e.Type == oppositeSignal.Type));
                        if (oldPortalFromTemplate == null)
                        {
                            newPortal.AddSignal(oppositeSignal);
                        }
                        newOppositIndex++;
                    }
                    // The node is registered with its portal as well as added to the schema.
                    portalInfo.Portals.Add(newPortal);
                    newSchema.SchemaItems.Add(newPortal);
                }
            }
        }

        /// <summary>
        /// Splitter nodes carry a position and a data type; positions are doubled for formats below
        /// 2.
        /// </summary>
        private static void LoadConnectionSplitterNodes(XElement projectElement, Project newProject,
            Schema newSchema)
        {
            XElement connectionSplitterNodesElement = projectElement.Element("connectionSplitterNodes");
            if (connectionSplitterNodesElement != null)
            {
                IEnumerable<XElement> connectionSplitterElements = connectionSplitterNodesElement.Elements("connectionSplitterNode");

                foreach (var connectionSplitterElement in connectionSplitterElements)
                {
                    double x = connectionSplitterElement.GetAttributeValue<double>("x");
                    double y = connectionSplitterElement.GetAttributeValue<double>("y");
                    DataType dataType = new UnknownDataType();
                    // The dataType attribute names a type in EvveTra.Studio.Model, which is
                    // created through its parameterless constructor. An empty or missing name
                    // gives UnknownDataType.
                    var dataTypeName = connectionSplitterElement.GetAttributeValue<string>("dataType", null);
                    if (!string.IsNullOrEmpty(dataTypeName))
                    {
                        // If the name matches no type in that assembly, Type.GetType returns null
                        // and CreateInstance throws, aborting the load.
                        dataType =
                            (DataType)Activator.CreateInstance(
                                Type.GetType(string.Format("EvveTra.Studio.Model.{0}, EvveTra.Studio.Model",
                                    dataTypeName)));
                    }

                    if (newProject.FileFormatVersion < 2)
                    {
                        x *= 2;
                        y *= 2;
                    }

                    ConnectionSplitterNode connectionSplitterNode = new ConnectionSplitterNode(dataType)
                    {
                        X = x,
                        Y = y
                    };
                    newSchema.SchemaItems.Add(connectionSplitterNode);
                }
            }
        }

        /// <summary>
        /// For each stored property, the node must have exactly one property with that id,
        /// otherwise Single throws. The value is assigned as a string; numeric types that force
        /// percentage input then get a percentage, either the stored one or one computed from the
        /// value.
        /// </summary>
        private static void LoadComponentProperties(XElement xmlComponent, ComponentNode node)
        {
            // build an array with property types the user cannot change manually
            var noneUserModifiablePropertyTypes = node is ChannelNode ? new[] { 0u, 1u, 2u, 3u } : new uint[] { };

            // add properties with values to component
            var xmlProperties = xmlComponent.Element("properties");
            if (xmlProperties != null)
            {
                foreach (var xmlProperty in xmlProperties.Elements("property"))
                {
                    uint propertyId = xmlProperty.GetAttributeValue<uint>("id");

                    // don't let these property types be overwritten if they exist in the project xml (in case it's tampered with)
                    if (noneUserModifiablePropertyTypes.Contains(propertyId))
                    {
                        continue;
                    }

                    Property property = node.Properties
                        .Where(p => p.PropertyInfo.Id == propertyId)
                        .Single();
                    var stringValue = xmlProperty.GetAttributeValue<string>("value");
                    property.Data.Value = stringValue;

                    var numericType = property.Data.DataType as NumericType;
                    if (numericType?.ForcePercentageInput == true)
                    {
                        var hasValuePercentage = xmlProperty.GetAttributeValue<double?>("valuePercentage", null);
                        if (hasValuePercentage.HasValue)
                        {
                            property.Data.Percentage = hasValuePercentage.Value;
                        }
                        else
                        {
                            // Without a stored "valuePercentage", the percentage is derived from
                            // the value just assigned.
                            property.Data.Percentage =
                                numericType.ConvertValueToPercentage((long)property.Data.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds connections from each "connection" element; an end is found either by node
        /// position plus signal id, or, in older files, by a flat signal index. A connection is
        /// created only when its two ends differ in signal type; a same-type pair is skipped.
        /// </summary>
        private static void LoadSchemaConnections(XElement projectElement, Project newProject, Schema newSchema)
        {
            // make a dictionary of signal info for all signals that connectable schema nodes encapsulate
            var allSignals = newSchema.SchemaItems.OfType<ComponentNode>().Cast<ConnectableSchemaNode>()
                .Union(newSchema.SchemaItems.OfType<PortalNode>())
                .Union(newSchema.SchemaItems.OfType<ConnectionSplitterNode>())
                .SelectMany(csn => csn.Signals)
                .Select((s, ix) => new { Signal = s, SignalIndex = ix })
                .ToDictionary(s => s.SignalIndex, s => s.Signal);

            List<Connection> connections = new List<Connection>();
            // Loop through connections
            var connectionElements = projectElement.Element("connections").Elements("connection").Select((c, ix) => new { Xml = c, Index = ix });
            foreach (var xmlConnection in connectionElements)
            {
                // get stroke color, it was not in until v170
                string strokeColor = xmlConnection.Xml.GetAttributeValue<string>("strokeColor", "Black");
                // Older files name the start node under the attribute names tried next, in this
                // order.
                int? startNodeIx = xmlConnection.Xml.GetAttributeValue<int?>("startNodeIx", null);
                if (startNodeIx == null)
                {
                    startNodeIx = xmlConnection.Xml.GetAttributeValue<int?>("startComponentIx", null);
                }
                if (startNodeIx == null)
                {
                    startNodeIx = xmlConnection.Xml.GetAttributeValue<int?>("inComponentIx", null);
                }
                int? startSignalId = xmlConnection.Xml.GetAttributeValue<int?>("startSignalId", null);
                if (startSignalId == null)
                {
                    startSignalId = xmlConnection.Xml.GetAttributeValue<int?>("startEntryId", null);
                }
                if (startSignalId == null)
                {
                    startSignalId = xmlConnection.Xml.GetAttributeValue<int?>("inEntryId", null);
                }
                int? startSignalIx = xmlConnection.Xml.GetAttributeValue<int?>("startSignalIx", null);

                // first try to load start signal
                // make it nullable to be backward compatible (until 06 Jan 2017)
                Signal startSignal = null;
                if (startSignalId != null)
                {
                    int startSignalId1 = startSignalId.Value;
                    // startNodeIx indexes SchemaItems, which at this point holds only this
                    // schema's component, portal and splitter nodes in load order.
                    var fromComponent = newSchema.SchemaItems[startNodeIx.Value] as ConnectableSchemaNode;
                    // Portal nodes are searched across all their signals; other nodes only among
                    // output signals, since a connection starts at an output.
                    if (fromComponent is PortalNode)
                    {
                        startSignal = fromComponent.Signals.Single(e => e.Id == startSignalId1);
                    }
                    else
                    {
                        startSignal = fromComponent.OutputSignals.Single(e => e.Id == startSignalId1);
                    }
                }
                else if (startSignalIx != null)
                {
                    // signal index, rather than its Id
                    int startSignalIx1 = startSignalIx.Value;
                    startSignal = allSignals[startSignalIx1];
                }

                int? endNodeIx = xmlConnection.Xml.GetAttributeValue<int?>("endNodeIx", null);
                if (endNodeIx == null)
                {
                    endNodeIx = xmlConnection.Xml.GetAttributeValue<int?>("endComponentIx", null);
                }
                if (endNodeIx == null)
                {
                    endNodeIx = xmlConnection.Xml.GetAttributeValue<int?>("outComponentIx", null);
                }

                int? endSignalId = xmlConnection.Xml.GetAttributeValue<int?>("endSignalId", null);
                if (endSignalId == null)
                {
                    endSignalId = xmlConnection.Xml.GetAttributeValue<int?>("endEntryId", null);
                }
                if (endSignalId == null)
                {
                    endSignalId = xmlConnection.Xml.GetAttributeValue<int?>("outEntryId", null);
                }
                int? endSignalIx = xmlConnection.Xml.GetAttributeValue<int?>("endSignalIx", null);

                Signal endSignal = null;
                // The end is resolved like the start, except non-portal nodes are searched among
                // input signals.
                if (endSignalId != null)
                {
                    int endSignalId1 = endSignalId.Value;
                    var toComponent = newSchema.SchemaItems[endNodeIx.Value] as ConnectableSchemaNode;
                    if (toComponent is PortalNode)
                    {
                        endSignal = (toComponent as PortalNode).Signals.Single(e => e.Id == endSignalId1);
                    }
                    else
                    {
                        endSignal = toComponent.InputSignals.Single(e => e.Id == endSignalId1);
                    }
                }
                else if (endSignalIx != null)
                {
                    // signal index, rather than its Id
                    int endSignalIx1 = endSignalIx.Value;
                    endSignal = allSignals[endSignalIx1];
                }

                // An input and an output form a connection; two ends of the same type create
                // nothing and the element is dropped.
                if (startSignal.Type != endSignal.Type)
                {
                    var newConnection = new Connection
                    {
                        StrokeColor = strokeColor,
                        StartSignal = startSignal
                    };
                    // The connection is attached to both signals before it is added to the schema.
                    startSignal.Connections.Add(newConnection);
                    newConnection.EndSignal = endSignal;
                    endSignal.Connections.Add(newConnection);

                    // Every kept connection needs a "breakPoints" element; its points are doubled
                    // for formats below 2, like node positions.
                    var breakPoints = xmlConnection.Xml.Element("breakPoints").Elements("breakPoint");
                    foreach (var xmlBreakPoint in breakPoints)
                    {
                        int x = xmlBreakPoint.GetAttributeValue<int>("x");
                        int y = xmlBreakPoint.GetAttributeValue<int>("y");
                        if (newProject.FileFormatVersion < 2)
                        {
                            x *= 2;
                            y *= 2;
                        }
                        newConnection.BreakPoints.Add(new Breakpoint
                        {
                            X = x,
                            Y = y
                        });
                    }

                    connections.Add(newConnection);
                }
            }
            // Connections are added after the loop so node positions used above stay unchanged
            // while connections are resolved.
            newSchema.SchemaItems.AddRange(connections);

            var signals = newSchema.SchemaItems.OfType<PortalNode>().Cast<ConnectableSchemaNode>()
                .SelectMany(csn => csn.Signals);
            foreach (var signal in signals)
            {
                // Portal signal ids are used only to resolve connections during loading and are
                // reset to 0 afterwards.
                signal.Id = 0;
            }
        }

        /// <summary>
        /// The lookups element is optional; when present, the code reads both its portal and its
        /// signal-info child.
        /// </summary>
        private static void LoadCopyPasteLookups(XElement xml, Project project)
        {
            var lookupsRoot = xml.Element("copyPasteLookups");
            if (lookupsRoot != null)
            {
                LoadCopiedPortalGuidLookup(lookupsRoot.Element("copiedPortalGuidLookup"), project);
                LoadCopiedSignalInfoGuidLookup(lookupsRoot.Element("copiedSignalInfoGuidLookup"), project);
            }
        }

        /// <summary>
        /// Each pair maps a copied portal guid to a project portal guid; pairs whose project portal
        /// is not among the loaded portals are dropped.
        /// </summary>
        private static void LoadCopiedPortalGuidLookup(XElement element, Project project)
        {
            var keyValuePairElements = element.Elements("keyValuePair");
            foreach (var keyValuePair in keyValuePairElements)
            {
                var projectGuid = keyValuePair.GetAttributeValue<Guid>("projectPortalGuid");
                // Load a copied portal GUID only if there's a related portal in the project.
                if (project.Portals.Any(p => p.Guid == projectGuid))
                {
                    project.CopiedPortalGuidLookup.Add(keyValuePair.GetAttributeValue<Guid>("copiedPortalGuid"), keyValuePair.GetAttributeValue<Guid>("projectPortalGuid"));
                }
            }
        }

        private static void LoadCopiedSignalInfoGuidLookup(XElement element, Project project)
        {
            var keyValuePairElements = element.Elements("keyValuePair");
            foreach (var keyValuePair in keyValuePairElements)
            {
                // Unlike portal pairs, signal-info pairs are added without checking that the
                // project signal info exists.
                project.CopiedSignalInfoGuidLookup.Add(keyValuePair.GetAttributeValue<Guid>("copiedSignalInfoGuid"), keyValuePair.GetAttributeValue<Guid>("projectSignalInfoGuid"));
            }
        }
    }
}
