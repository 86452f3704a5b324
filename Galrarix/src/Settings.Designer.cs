namespace Galrarix {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("示例科技")]
        public string dwgtemplateCompanyName {
            get {
                return ((string)(this["dwgtemplateCompanyName"]));
            }
            set {
                this["dwgtemplateCompanyName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8000/")]
        public string PartsServiceUrl {
            get {
                return ((string)(this["PartsServiceUrl"]));
            }
            set {
                this["PartsServiceUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("data")]
        public string LocalDataPath {
            get {
                return ((string)(this["LocalDataPath"]));
            }
            set {
                this["LocalDataPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SolidWorksModel")]
        public global::Galrarix.CreateModelType CreateModelType {
            get {
                return ((global::Galrarix.CreateModelType)(this["CreateModelType"]));
            }
            set {
                this["CreateModelType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveModelPath {
            get {
                return ((string)(this["SaveModelPath"]));
            }
            set {
                this["SaveModelPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsNeedTipModelSavePath {
            get {
                return ((bool)(this["IsNeedTipModelSavePath"]));
            }
            set {
                this["IsNeedTipModelSavePath"] = value;
            }
        }
    }
}
