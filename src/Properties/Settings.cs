namespace MusicApp.Properties {
    
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowMyWindowAgain {
            get {
                return ((bool)(this["ShowMyWindowAgain"]));
            }
            set {
                this["ShowMyWindowAgain"] = value;
            }
        }
    }
}
