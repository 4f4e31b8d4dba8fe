namespace Mu.Properties {
    /// <summary>
    ///   Mu's user settings, kept between runs in the user's configuration file.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportDirectory {
            get { return ((string)(this["ImportDirectory"])); }
            set { this["ImportDirectory"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportDirectory {
            get { return ((string)(this["ExportDirectory"])); }
            set { this["ExportDirectory"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Csv")]
        public global::Mu.Exporter Exporter {
            get { return ((global::Mu.Exporter)(this["Exporter"])); }
            set { this["Exporter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Units {
            get { return ((int)(this["Units"])); }
            set { this["Units"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoEnableTelemetry {
            get { return ((bool)(this["AutoEnableTelemetry"])); }
            set { this["AutoEnableTelemetry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExtractFastLap {
            get { return ((bool)(this["ExtractFastLap"])); }
            set { this["ExtractFastLap"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowSettingsOnStartup {
            get { return ((bool)(this["ShowSettingsOnStartup"])); }
            set { this["ShowSettingsOnStartup"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveSetup {
            get { return ((bool)(this["SaveSetup"])); }
            set { this["SaveSetup"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Never")]
        public global::Mu.TelemetryDeleteOption RemoveImportTelemetry {
            get { return ((global::Mu.TelemetryDeleteOption)(this["RemoveImportTelemetry"])); }
            set { this["RemoveImportTelemetry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ExportLapThreshold {
            get { return ((int)(this["ExportLapThreshold"])); }
            set { this["ExportLapThreshold"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ApplicationVersion {
            get { return ((string)(this["ApplicationVersion"])); }
            set { this["ApplicationVersion"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size SettingsFormSize {
            get { return ((global::System.Drawing.Size)(this["SettingsFormSize"])); }
            set { this["SettingsFormSize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point SettingsFormLocation {
            get { return ((global::System.Drawing.Point)(this["SettingsFormLocation"])); }
            set { this["SettingsFormLocation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.Forms.FormWindowState SettingsFormWindowState {
            get { return ((global::System.Windows.Forms.FormWindowState)(this["SettingsFormWindowState"])); }
            set { this["SettingsFormWindowState"] = value; }
        }
    }
}
