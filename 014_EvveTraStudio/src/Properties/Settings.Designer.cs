namespace EvveTra.Studio.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.1.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ToolWindowLayout {
            get {
                return ((string)(this["ToolWindowLayout"]));
            }
            set {
                this["ToolWindowLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowLayout {
            get {
                return ((string)(this["WindowLayout"]));
            }
            set {
                this["WindowLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-GB")]
        public string Culture {
            get {
                return ((string)(this["Culture"]));
            }
            set {
                this["Culture"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StandardUnits {
            get {
                return ((string)(this["StandardUnits"]));
            }
            set {
                this["StandardUnits"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("254")]
        public byte StudioEvveTraAddress {
            get {
                return ((byte)(this["StudioEvveTraAddress"]));
            }
            set {
                this["StudioEvveTraAddress"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600,601")]
        public string BannedComponentsComponentInfoCSV {
            get {
                return ((string)(this["BannedComponentsComponentInfoCSV"]));
            }
            set {
                this["BannedComponentsComponentInfoCSV"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultStrokeColor {
            get {
                return ((string)(this["DefaultStrokeColor"]));
            }
            set {
                this["DefaultStrokeColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HasReadVersionChangesInVersion {
            get {
                return ((string)(this["HasReadVersionChangesInVersion"]));
            }
            set {
                this["HasReadVersionChangesInVersion"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.youtube.com/watch?v=VIDEO_ID")]
        public string VersionUpdateInfoLink {
            get {
                return ((string)(this["VersionUpdateInfoLink"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.youtube.com/channel/CHANNEL_ID")]
        public string EvveTraSupportChannelLink {
            get {
                return ((string)(this["EvveTraSupportChannelLink"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ToolboxExpanded {
            get {
                return ((bool)(this["ToolboxExpanded"]));
            }
            set {
                this["ToolboxExpanded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%USERPROFILE%\\Documents\\EvveTraStudio\\Projects\\")]
        public string StandardPathSaveLoad {
            get {
                return ((string)(this["StandardPathSaveLoad"]));
            }
            set {
                this["StandardPathSaveLoad"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int DragToScrollSpeed {
            get {
                return ((int)(this["DragToScrollSpeed"]));
            }
            set {
                this["DragToScrollSpeed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ScrollWheelZoomSensitivity {
            get {
                return ((int)(this["ScrollWheelZoomSensitivity"]));
            }
            set {
                this["ScrollWheelZoomSensitivity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("254")]
        public byte MaxStudioEvveTraAddress {
            get {
                return ((byte)(this["MaxStudioEvveTraAddress"]));
            }
            set {
                this["MaxStudioEvveTraAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("251")]
        public byte MaxStudioNMEAAddress {
            get {
                return ((byte)(this["MaxStudioNMEAAddress"]));
            }
            set {
                this["MaxStudioNMEAAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DockWindowLayout {
            get {
                return ((string)(this["DockWindowLayout"]));
            }
            set {
                this["DockWindowLayout"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\"?>\r\n<LayoutRoot>\r\n  <RootPanel Orientation=\"Vertical\">\r\n    <" +
            "LayoutPanel Orientation=\"Horizontal\" DockHeight=\"0.992196383581191*\">\r\n      <Layo" +
            "utPanel Orientation=\"Horizontal\">\r\n        <LayoutPanel Orientation=\"Horizontal\"" +
            " DockHeight=\"1.69883716525889*\">\r\n          <LayoutAnchorablePaneGroup Orientatio" +
            "n=\"Vertical\" DockWidth=\"315\">\r\n            <LayoutAnchorablePane DockWidth=\"315\" D" +
            "ockHeight=\"1.3634514707544*\" FloatingWidth=\"960\" FloatingHeight=\"1160\" FloatingLeft=" +
            "\"-478\" FloatingTop=\"597\">\r\n              <LayoutAnchorable AutoHideMinWidth=\"100\"" +
            " AutoHideMinHeight=\"100\" Title=\"Components\" IsSelected=\"True\" ContentId=\"ComponentTo" +
            "ol\" FloatingLeft=\"-478\" FloatingTop=\"597\" FloatingWidth=\"960\" FloatingHeight=\"1160\" L" +
            "astActivationTimeStamp=\"02/27/2018 10:53:49\" PreviousContainerId=\"13c0e006-c39b-4f0f-" +
            "9093-41cbd94cb08c\" PreviousContainerIndex=\"0\" />\r\n            </LayoutAnchorablePan" +
            "e>\r\n            <LayoutAnchorablePaneGroup Orientation=\"Horizontal\" DockHeight=\"0.6" +
            "36548529245603*\" FloatingWidth=\"960\" FloatingHeight=\"1160\" FloatingLeft=\"-2\" Floatin" +
            "gTop=\"630\">\r\n              <LayoutAnchorablePane FloatingWidth=\"960\" FloatingHeigh" +
            "t=\"1160\" FloatingLeft=\"-2\" FloatingTop=\"630\">\r\n                <LayoutAnchorable Aut" +
            "oHideMinWidth=\"100\" AutoHideMinHeight=\"100\" Title=\"Statistics\" IsSelected=\"True\" Con" +
            "tentId=\"StatisticsTool\" FloatingLeft=\"-2\" FloatingTop=\"630\" FloatingWidth=\"960\" Floati" +
            "ngHeight=\"1160\" LastActivationTimeStamp=\"02/27/2018 10:53:58\" PreviousContainerId=\"13" +
            "c0e006-c39b-4f0f-9093-41cbd94cb08c\" PreviousContainerIndex=\"0\" />\r\n              </La" +
            "youtAnchorablePane>\r\n            </LayoutAnchorablePaneGroup>\r\n          </LayoutAnchor" +
            "ablePaneGroup>\r\n          <LayoutPanel Orientation=\"Vertical\">\r\n            <LayoutD" +
            "ocumentPaneGroup Orientation=\"Vertical\">\r\n              <LayoutDocumentPane DockHeig" +
            "ht=\"1.3634514707544*\">\r\n                <LayoutDocument Title=\"Logic Schema\" IsSelecte" +
            "d=\"True\" IsLastFocusedDocument=\"True\" ContentId=\"SchemaDesigner\" CanClose=\"False\" LastAc" +
            "tivationTimeStamp=\"02/27/2018 16:29:27\" />\r\n              </LayoutDocumentPane>\r\n     " +
            "       </LayoutDocumentPaneGroup>\r\n    <LayoutAnchorablePaneGroup Orientation=\"Horizont" +
            "al\" DockHeight=\"172.02\" FloatingWidth=\"960\" FloatingHeight=\"1160\" FloatingLeft=\"466\" Fl" +
            "oatingTop=\"1121\">\r\n      <LayoutAnchorablePane DockHeight=\"172.02\" FloatingWidth=\"96" +
            "0\" FloatingHeight=\"1160\" FloatingLeft=\"466\" FloatingTop=\"1121\">\r\n          <LayoutAn" +
            "chorable AutoHideMinWidth=\"100\" AutoHideMinHeight=\"100\" Title=\"Log Viewer\" IsSelected" +
            "=\"True\" ContentId=\"LogViewerTool\" FloatingLeft=\"466\" FloatingTop=\"1121\" FloatingWidth" +
            "=\"960\" FloatingHeight=\"1160\" LastActivationTimeStamp=\"02/27/2018 16:29:27\" />\r\n      " +
            "    <LayoutAnchorable AutoHideMinWidth=\"100\" AutoHideMinHeight=\"100\" Title=\"Search re" +
            "sults\" ContentId=\"SearchResultTool\" FloatingLeft=\"466\" FloatingTop=\"1121\" FloatingWidt" +
            "h=\"960\" FloatingHeight=\"1160\" LastActivationTimeStamp=\"02/27/2018 15:57:01\" />\r\n     " +
            " </LayoutAnchorablePane>\r\n    </LayoutAnchorablePaneGroup>\t\t\t\r\n          </LayoutP" +
            "anel>\r\n          <LayoutAnchorablePaneGroup Orientation=\"Vertical\" DockWidth=\"290\" D" +
            "ockHeight=\"150\" FloatingWidth=\"960\" FloatingHeight=\"1160\" FloatingLeft=\"960\">\r\n      " +
            "      <LayoutAnchorablePane Id=\"13c0e006-c39b-4f0f-9093-41cbd94cb08c\" DockWidth=\"290\" " +
            "FloatingWidth=\"960\" FloatingHeight=\"1160\" FloatingLeft=\"960\">\r\n              <Layout" +
            "Anchorable AutoHideMinWidth=\"100\" AutoHideMinHeight=\"100\" Title=\"Project Explorer\" IsS" +
            "elected=\"True\" ContentId=\"ProjectExplorerTool\" FloatingLeft=\"960\" FloatingWidth=\"960" +
            "\" FloatingHeight=\"1160\" LastActivationTimeStamp=\"02/27/2018 10:54:19\" />\r\n            " +
            "</LayoutAnchorablePane>\r\n            <LayoutAnchorablePane DockHeight=\"0.450063679023361" +
            "*\" FloatingWidth=\"960\" FloatingHeight=\"1160\" FloatingLeft=\"1293\" FloatingTop=\"624\">\r" +
            "\n              <LayoutAnchorable AutoHideMinWidth=\"100\" AutoHideMinHeight=\"100\" Title=" +
            "\"Properties\" IsSelected=\"True\" ContentId=\"PropertyEditorTool\" FloatingLeft=\"1293\" Flo" +
            "atingTop=\"624\" FloatingWidth=\"960\" FloatingHeight=\"1160\" LastActivationTimeStamp=\"02/" +
            "27/2018 10:53:45\" PreviousContainerId=\"13c0e006-c39b-4f0f-9093-41cbd94cb08c\" Previous" +
            "ContainerIndex=\"1\" />\r\n            </LayoutAnchorablePane>\r\n          </LayoutAnchorab" +
            "lePaneGroup>\r\n\t\t  </LayoutPanel>\r\n\r\n\r\n\t\t</LayoutPanel>\r\n\r\n\t  </LayoutPanel>\r\n " +
            " </RootPanel>\r\n  <TopSide />\r\n  <RightSide />\r\n  <LeftSide />\r\n  <BottomSide />\r\n" +
            "  <FloatingWindows />\r\n  <Hidden />\r\n</LayoutRoot>")]
        public string DefaultDockWindowLayout {
            get {
                return ((string)(this["DefaultDockWindowLayout"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50348")]
        public int CanTapStartAdress {
            get {
                return ((int)(this["CanTapStartAdress"]));
            }
            set {
                this["CanTapStartAdress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50355")]
        public int CanTapEndAdress {
            get {
                return ((int)(this["CanTapEndAdress"]));
            }
            set {
                this["CanTapEndAdress"] = value;
            }
        }
    }
}
