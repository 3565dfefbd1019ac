namespace ToolControlDevice.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// This computer's address on the hardware network, where the camera boards and the lock
        /// board connect.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("172.17.2.2")]
        public string CameraIpAddress {
            get {
                return ((string)(this["CameraIpAddress"]));
            }
        }
        
        /// <summary>
        /// The RFID tag reader's address.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("172.17.2.30")]
        public string TagReaderIpAddress {
            get {
                return ((string)(this["TagReaderIpAddress"]));
            }
        }
    }
}
