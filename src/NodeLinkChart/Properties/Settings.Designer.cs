namespace NodeLinkChart.Properties
{
    /// <summary>
    /// Provides application settings for the library.
    /// </summary>
    /// 
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Provides access the an instance of the Settings class with default
        /// values loaded.
        /// </summary>
        /// 
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
