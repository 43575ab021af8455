namespace IntegracoesDeDados.E360ListStudent {
  using System;
  using System.Web.Services;
  using System.Diagnostics;
  using System.Web.Services.Protocols;
  using System.Xml.Serialization;
  using System.ComponentModel;
  
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Web.Services.WebServiceBindingAttribute(Name="ListarCodigosAlunosBinding", Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
  public class ListarCodigosAlunosBindingQSService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private HeaderMessage inputHeaderField;
    
    private OutputHeader outputHeaderValueField;
    
    private System.Threading.SendOrPostCallback ListarCodigosAlunosOperationCompleted;
    
    private bool useDefaultCredentialsSetExplicitly;
    
    public ListarCodigosAlunosBindingQSService() {
      this.Url = global::IntegracoesDeDados.Properties.Settings.Default.IntegracoesDeDados_codigosAlunosService_ListarCodigosAlunosBindingQSService;
      if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
        this.UseDefaultCredentials = true;
        this.useDefaultCredentialsSetExplicitly = false;
      }
      else {
        this.useDefaultCredentialsSetExplicitly = true;
      }
    }
    
    public HeaderMessage InputHeader {
      get {
        return this.inputHeaderField;
      }
      set {
        this.inputHeaderField = value;
      }
    }
    
    public OutputHeader OutputHeaderValue {
      get {
        return this.outputHeaderValueField;
      }
      set {
        this.outputHeaderValueField = value;
      }
    }

    public new string Url {
      get {
        return base.Url;
      }
      set {
        if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                    && (this.useDefaultCredentialsSetExplicitly == false)) 
                    && (this.IsLocalFileSystemWebService(value) == false))) {
          base.UseDefaultCredentials = false;
        }
        base.Url = value;
      }
    }
    
    public new bool UseDefaultCredentials {
      get {
        return base.UseDefaultCredentials;
      }
      set {
        base.UseDefaultCredentials = value;
        this.useDefaultCredentialsSetExplicitly = true;
      }
    }
    
    public event ListarCodigosAlunosCompletedEventHandler ListarCodigosAlunosCompleted;
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("InputHeader")]
    [System.Web.Services.Protocols.SoapHeaderAttribute("OutputHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("ListarCodigosAlunos", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
    [return: System.Xml.Serialization.XmlElementAttribute("ListarCodigosAlunosResponse", Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
    public ListarCodigosAlunosResponse ListarCodigosAlunos([System.Xml.Serialization.XmlElementAttribute("ListarCodigosAlunos", Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")] ListarCodigosAlunos ListarCodigosAlunos1) {
      object[] results = this.Invoke("ListarCodigosAlunos", new object[] {
                    ListarCodigosAlunos1});
      return ((ListarCodigosAlunosResponse)(results[0]));
    }
    
    public void ListarCodigosAlunosAsync(ListarCodigosAlunos ListarCodigosAlunos1) {
      this.ListarCodigosAlunosAsync(ListarCodigosAlunos1, null);
    }
    
    public void ListarCodigosAlunosAsync(ListarCodigosAlunos ListarCodigosAlunos1, object userState) {
      if ((this.ListarCodigosAlunosOperationCompleted == null)) {
        this.ListarCodigosAlunosOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListarCodigosAlunosOperationCompleted);
      }
      this.InvokeAsync("ListarCodigosAlunos", new object[] {
                    ListarCodigosAlunos1}, this.ListarCodigosAlunosOperationCompleted, userState);
    }
    
    private void OnListarCodigosAlunosOperationCompleted(object arg) {
      if ((this.ListarCodigosAlunosCompleted != null)) {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.ListarCodigosAlunosCompleted(this, new ListarCodigosAlunosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    public new void CancelAsync(object userState) {
      base.CancelAsync(userState);
    }
    
    private bool IsLocalFileSystemWebService(string url) {
      if (((url == null) 
                  || (url == string.Empty))) {
        return false;
      }
      System.Uri wsUri = new System.Uri(url);
      if (((wsUri.Port >= 1024) 
                  && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
        return true;
      }
      return false;
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.novabase.pt/Caravela/Oracle/Header")]
  [System.Xml.Serialization.XmlRootAttribute("InputHeader", Namespace="http://www.novabase.pt/Caravela/Oracle/Header", IsNullable=false)]
  public class HeaderMessage : System.Web.Services.Protocols.SoapHeader {
    
    private string messageTrackIdField;
    
    private string sessionTrackIdField;
    
    private string sourceField;
    
    private string usernameField;
    
    private string profileField;
    
    public string messageTrackId {
      get {
        return this.messageTrackIdField;
      }
      set {
        this.messageTrackIdField = value;
      }
    }
    
    public string sessionTrackId {
      get {
        return this.sessionTrackIdField;
      }
      set {
        this.sessionTrackIdField = value;
      }
    }
    
    public string source {
      get {
        return this.sourceField;
      }
      set {
        this.sourceField = value;
      }
    }
    
    public string username {
      get {
        return this.usernameField;
      }
      set {
        this.usernameField = value;
      }
    }
    
    public string profile {
      get {
        return this.profileField;
      }
      set {
        this.profileField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
  public class OperationResult {
    
    private string estadoOperacaoField;
    
    private string codigoErroField;
    
    private string mensagemErroField;
    
    public string EstadoOperacao {
      get {
        return this.estadoOperacaoField;
      }
      set {
        this.estadoOperacaoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string CodigoErro {
      get {
        return this.codigoErroField;
      }
      set {
        this.codigoErroField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string MensagemErro {
      get {
        return this.mensagemErroField;
      }
      set {
        this.mensagemErroField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
  public class Identificacao {
    
    private IdentificacaoTipoDocumento tipoDocumentoField;
    
    private string numeroDocumentoField;
    
    public IdentificacaoTipoDocumento TipoDocumento {
      get {
        return this.tipoDocumentoField;
      }
      set {
        this.tipoDocumentoField = value;
      }
    }
    
    public string NumeroDocumento {
      get {
        return this.numeroDocumentoField;
      }
      set {
        this.numeroDocumentoField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.novabase.pt/Caravela/Oracle/Header")]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.novabase.pt/Caravela/Oracle/Header", IsNullable=false)]
  public class OutputHeader : System.Web.Services.Protocols.SoapHeader {
    
    private string messageUUIDField;
    
    private status statusCodeField;
    
    private string errorCodeField;
    
    private string descriptionField;
    
    public string messageUUID {
      get {
        return this.messageUUIDField;
      }
      set {
        this.messageUUIDField = value;
      }
    }
    
    public status statusCode {
      get {
        return this.statusCodeField;
      }
      set {
        this.statusCodeField = value;
      }
    }
    
    public string errorCode {
      get {
        return this.errorCodeField;
      }
      set {
        this.errorCodeField = value;
      }
    }
    
    public string description {
      get {
        return this.descriptionField;
      }
      set {
        this.descriptionField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
  public class ListarCodigosAlunos {
    
    private object itemField;
    
    [System.Xml.Serialization.XmlElementAttribute("ChaveSeguinte", typeof(string))]
    [System.Xml.Serialization.XmlElementAttribute("DadosPesquisa", typeof(ListarCodigosAlunosDadosPesquisa))]
    public object Item {
      get {
        return this.itemField;
      }
      set {
        this.itemField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
  public class ListarCodigosAlunosDadosPesquisa {
    
    private string anoLetivoField;
    
    private long codigoAgrupamentoField;
    
    private long codigoEscolaField;
    
    private bool codigoEscolaFieldSpecified;
    
    private Identificacao identificaoAlunoField;
    
    private System.Nullable<long> numeroProcessoInternoAlunoField;
    
    private bool numeroProcessoInternoAlunoFieldSpecified;
    
    public string AnoLetivo {
      get {
        return this.anoLetivoField;
      }
      set {
        this.anoLetivoField = value;
      }
    }
    
    public long CodigoAgrupamento {
      get {
        return this.codigoAgrupamentoField;
      }
      set {
        this.codigoAgrupamentoField = value;
      }
    }
    
    public long CodigoEscola {
      get {
        return this.codigoEscolaField;
      }
      set {
        this.codigoEscolaField = value;
      }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CodigoEscolaSpecified {
      get {
        return this.codigoEscolaFieldSpecified;
      }
      set {
        this.codigoEscolaFieldSpecified = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public Identificacao IdentificaoAluno {
      get {
        return this.identificaoAlunoField;
      }
      set {
        this.identificaoAlunoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<long> NumeroProcessoInternoAluno {
      get {
        return this.numeroProcessoInternoAlunoField;
      }
      set {
        this.numeroProcessoInternoAlunoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NumeroProcessoInternoAlunoSpecified {
      get {
        return this.numeroProcessoInternoAlunoFieldSpecified;
      }
      set {
        this.numeroProcessoInternoAlunoFieldSpecified = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
  public class ListarCodigosAlunosResponse {
    
    private OperationResult resultadoOperacaoField;
    
    private string[] numerosUnicosAlunosField;
    
    private string chaveSeguinteField;
    
    public OperationResult ResultadoOperacao {
      get {
        return this.resultadoOperacaoField;
      }
      set {
        this.resultadoOperacaoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("NumeroUnicoAluno", IsNullable=false)]
    public string[] NumerosUnicosAlunos {
      get {
        return this.numerosUnicosAlunosField;
      }
      set {
        this.numerosUnicosAlunosField = value;
      }
    }
    
    public string ChaveSeguinte {
      get {
        return this.chaveSeguinteField;
      }
      set {
        this.chaveSeguinteField = value;
      }
    }
  }
}
