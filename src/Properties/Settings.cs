/*
 * Gives the application one shared settings instance, Settings.Default, wrapped by
 * ApplicationSettingsBase.Synchronized so calls from several threads are serialized.
 */
using System.Configuration;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace Stimergy.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once when the class is first used; the Default getter returns this same object
        /// every time.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
