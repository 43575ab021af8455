#pragma warning disable 1591

namespace IntegracoesDeDados.E360ListStudent {
    using System;
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ListarCodigosAlunosCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ListarCodigosAlunosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ListarCodigosAlunosResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ListarCodigosAlunosResponse)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
