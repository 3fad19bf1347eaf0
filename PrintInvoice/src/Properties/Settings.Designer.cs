namespace PrintInvoice.Properties
{


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string sagawa3_user_id
        {
            get
            {
                return ((string)(this["sagawa3_user_id"]));
            }
            set
            {
                this["sagawa3_user_id"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string sagawa3_user_pass
        {
            get
            {
                return ((string)(this["sagawa3_user_pass"]));
            }
            set
            {
                this["sagawa3_user_pass"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string printer_name_sagawa
        {
            get
            {
                return ((string)(this["printer_name_sagawa"]));
            }
            set
            {
                this["printer_name_sagawa"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string printer_tray_name_sagawa
        {
            get
            {
                return ((string)(this["printer_tray_name_sagawa"]));
            }
            set
            {
                this["printer_tray_name_sagawa"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string printer_name_picking_list
        {
            get
            {
                return ((string)(this["printer_name_picking_list"]));
            }
            set
            {
                this["printer_name_picking_list"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string printer_tray_name_picking_list
        {
            get
            {
                return ((string)(this["printer_tray_name_picking_list"]));
            }
            set
            {
                this["printer_tray_name_picking_list"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string yamato_user_id
        {
            get
            {
                return ((string)(this["yamato_user_id"]));
            }
            set
            {
                this["yamato_user_id"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string yamato_user_pass
        {
            get
            {
                return ((string)(this["yamato_user_pass"]));
            }
            set
            {
                this["yamato_user_pass"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string printer_name_yamato
        {
            get
            {
                return ((string)(this["printer_name_yamato"]));
            }
            set
            {
                this["printer_name_yamato"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string printer_name_yamato_nekopos
        {
            get
            {
                return ((string)(this["printer_name_yamato_nekopos"]));
            }
            set
            {
                this["printer_name_yamato_nekopos"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsWizardExecuted
        {
            get
            {
                return ((bool)(this["IsWizardExecuted"]));
            }
            set
            {
                this["IsWizardExecuted"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUpgraded
        {
            get
            {
                return ((bool)(this["IsUpgraded"]));
            }
            set
            {
                this["IsUpgraded"] = value;
            }
        }
    }
}
