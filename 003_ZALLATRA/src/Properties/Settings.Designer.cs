namespace ZALLATRA.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool configHelpTipSkipped {
            get {
                return ((bool)(this["configHelpTipSkipped"]));
            }
            set {
                this["configHelpTipSkipped"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.0.0")]
        public string minimumSupportVersion {
            get {
                return ((string)(this["minimumSupportVersion"]));
            }
            set {
                this["minimumSupportVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool indicateElementTipSkipped {
            get {
                return ((bool)(this["indicateElementTipSkipped"]));
            }
            set {
                this["indicateElementTipSkipped"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool pauseStateEnabled {
            get {
                return ((bool)(this["pauseStateEnabled"]));
            }
            set {
                this["pauseStateEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool runInNxtLaunch {
            get {
                return ((bool)(this["runInNxtLaunch"]));
            }
            set {
                this["runInNxtLaunch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool autoUpdateIntimateFormSkipped {
            get {
                return ((bool)(this["autoUpdateIntimateFormSkipped"]));
            }
            set {
                this["autoUpdateIntimateFormSkipped"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastMigrationFailed {
            get {
                return ((bool)(this["lastMigrationFailed"]));
            }
            set {
                this["lastMigrationFailed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool preventScreenLock {
            get {
                return ((bool)(this["preventScreenLock"]));
            }
            set {
                this["preventScreenLock"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool schedulerRunning {
            get {
                return ((bool)(this["schedulerRunning"]));
            }
            set {
                this["schedulerRunning"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Tk5pNEFPNFhEMmMzYlBFYkprWFh6UzQydTRRQmJIcXk=")]
        public string masterEncryptionKey {
            get {
                return ((string)(this["masterEncryptionKey"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("dDMwUExZcDA5OGdMUEJtamhZYVNzajhQd2ExcHUyeHM=")]
        public string devMasterEncryptionKey {
            get {
                return ((string)(this["devMasterEncryptionKey"]));
            }
        }
    }
}
