namespace IntegracoesDeDados.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.edu.gov.pt/services/e360/studentDetails")]
        public string IntegracoesDeDados_dadosAlunoService_DetalheDadosAlunoBindingQSService {
            get {
                return ((string)(this["IntegracoesDeDados_dadosAlunoService_DetalheDadosAlunoBindingQSService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.edu.gov.pt/services/e360/listStudentCodes")]
        public string IntegracoesDeDados_codigosAlunosService_ListarCodigosAlunosBindingQSService {
            get {
                return ((string)(this["IntegracoesDeDados_codigosAlunosService_ListarCodigosAlunosBindingQSService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://wseducaint.educa.example/wseducaint/intwseduca.asmx")]
        public string IntegracoesDeDados_MedidataEduca_IntWsEduca {
            get {
                return ((string)(this["IntegracoesDeDados_MedidataEduca_IntWsEduca"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://presencas.example:9008/sil-webconsole/presencas")]
        public string IntegracoesDeDados_SIGES_PresencasService {
            get {
                return ((string)(this["IntegracoesDeDados_SIGES_PresencasService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://cartoes.example/Cartao_WS.asmx")]
        public string IntegracoesDeDados_NorlaRio_CartaoIMS_WS {
            get {
                return ((string)(this["IntegracoesDeDados_NorlaRio_CartaoIMS_WS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://servicos.portaldasfinancas.gov.pt:422/SeriesWSService")]
        public string IntegracoesDeDados_AT_SeriesWSService {
            get {
                return ((string)(this["IntegracoesDeDados_AT_SeriesWSService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RELAY_USERNAME")]
        public string ATRelayUtilizador {
            get {
                return ((string)(this["ATRelayUtilizador"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RELAY_PASSWORD")]
        public string ATRelaySenha {
            get {
                return ((string)(this["ATRelaySenha"]));
            }
        }
    }
}
