namespace EvveTra.Studio.Features.ProjectExplorer {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ProjectExplorerRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProjectExplorerRes() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvveTra.Studio.Features.ProjectExplorer.ProjectExplorerRes", typeof(ProjectExplorerRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddChannelCommand {
            get {
                return ResourceManager.GetString("AddChannelCommand", resourceCulture);
            }
        }
        
        public static string AddFullyEquippedUnitLabelText {
            get {
                return ResourceManager.GetString("AddFullyEquippedUnitLabelText", resourceCulture);
            }
        }
        
        public static string AddUnitLabelText {
            get {
                return ResourceManager.GetString("AddUnitLabelText", resourceCulture);
            }
        }
        
        public static string AddUnitToolTip {
            get {
                return ResourceManager.GetString("AddUnitToolTip", resourceCulture);
            }
        }
        
        public static string ChangeStandardUnitLabelText {
            get {
                return ResourceManager.GetString("ChangeStandardUnitLabelText", resourceCulture);
            }
        }
        
        public static string ChangeStandardUnitWarning_Title {
            get {
                return ResourceManager.GetString("ChangeStandardUnitWarning_Title", resourceCulture);
            }
        }
        
        public static string ChannelsWithChangedDirectionsWarning_Message {
            get {
                return ResourceManager.GetString("ChannelsWithChangedDirectionsWarning_Message", resourceCulture);
            }
        }
        
        public static string ConfirmRemoveHiddenSignals_Message {
            get {
                return ResourceManager.GetString("ConfirmRemoveHiddenSignals_Message", resourceCulture);
            }
        }
        
        public static string CreateNewPortalHeader {
            get {
                return ResourceManager.GetString("CreateNewPortalHeader", resourceCulture);
            }
        }
        
        public static string DefaultNewPortalName {
            get {
                return ResourceManager.GetString("DefaultNewPortalName", resourceCulture);
            }
        }
        
        public static string DefaultNewSignalName {
            get {
                return ResourceManager.GetString("DefaultNewSignalName", resourceCulture);
            }
        }
        
        public static string FindChannelInSchemaMenuItem {
            get {
                return ResourceManager.GetString("FindChannelInSchemaMenuItem", resourceCulture);
            }
        }
        
        public static string FindInChannelInSchemaMenuItem {
            get {
                return ResourceManager.GetString("FindInChannelInSchemaMenuItem", resourceCulture);
            }
        }
        
        public static string FindOutChannelInSchemaMenuItem {
            get {
                return ResourceManager.GetString("FindOutChannelInSchemaMenuItem", resourceCulture);
            }
        }
        
        public static string FindUnitInSchemaMenuItem {
            get {
                return ResourceManager.GetString("FindUnitInSchemaMenuItem", resourceCulture);
            }
        }
        
        public static string HeaderText {
            get {
                return ResourceManager.GetString("HeaderText", resourceCulture);
            }
        }
        
        public static string NumberOfNodesText {
            get {
                return ResourceManager.GetString("NumberOfNodesText", resourceCulture);
            }
        }
        
        public static string NumberOfPortalsText {
            get {
                return ResourceManager.GetString("NumberOfPortalsText", resourceCulture);
            }
        }
        
        public static string NumberOfSignalsHeader {
            get {
                return ResourceManager.GetString("NumberOfSignalsHeader", resourceCulture);
            }
        }
        
        public static string NumberOfSignalsText {
            get {
                return ResourceManager.GetString("NumberOfSignalsText", resourceCulture);
            }
        }
        
        public static string PortalsHeader {
            get {
                return ResourceManager.GetString("PortalsHeader", resourceCulture);
            }
        }
        
        public static string ProjectFirmwareVersionHeader {
            get {
                return ResourceManager.GetString("ProjectFirmwareVersionHeader", resourceCulture);
            }
        }
        
        public static string RemoveToolTip {
            get {
                return ResourceManager.GetString("RemoveToolTip", resourceCulture);
            }
        }
        
        public static string SaveStandardUnitMenuItem {
            get {
                return ResourceManager.GetString("SaveStandardUnitMenuItem", resourceCulture);
            }
        }
        
        public static string SetFirmwareVersionHeader {
            get {
                return ResourceManager.GetString("SetFirmwareVersionHeader", resourceCulture);
            }
        }
        
        public static string SignalsHeader {
            get {
                return ResourceManager.GetString("SignalsHeader", resourceCulture);
            }
        }
    }
}
