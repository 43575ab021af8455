namespace IntegracoesDeDados.E360StudentDetails {
  using System;
  using System.Web.Services;
  using System.Diagnostics;
  using System.Web.Services.Protocols;
  using System.Xml.Serialization;
  using System.ComponentModel;
  
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Web.Services.WebServiceBindingAttribute(Name="DetalheDadosAlunoBinding", Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class DetalheDadosAlunoBindingQSService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private HeaderMessage inputHeaderField;
    
    private OutputHeader outputHeaderValueField;
    
    private System.Threading.SendOrPostCallback DetalheDadosAlunoOperationCompleted;
    
    private bool useDefaultCredentialsSetExplicitly;
    
    public DetalheDadosAlunoBindingQSService() {
      this.Url = global::IntegracoesDeDados.Properties.Settings.Default.IntegracoesDeDados_dadosAlunoService_DetalheDadosAlunoBindingQSService;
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
    
    public event DetalheDadosAlunoCompletedEventHandler DetalheDadosAlunoCompleted;
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("InputHeader")]
    [System.Web.Services.Protocols.SoapHeaderAttribute("OutputHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("DetalheDadosAluno", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
    [return: System.Xml.Serialization.XmlElementAttribute("DetalheDadosAlunoResponse", Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
    public DetalheDadosAlunoResponse DetalheDadosAluno([System.Xml.Serialization.XmlElementAttribute("DetalheDadosAluno", Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")] DetalheDadosAluno DetalheDadosAluno1) {
      object[] results = this.Invoke("DetalheDadosAluno", new object[] {
                    DetalheDadosAluno1});
      return ((DetalheDadosAlunoResponse)(results[0]));
    }
    
    public void DetalheDadosAlunoAsync(DetalheDadosAluno DetalheDadosAluno1) {
      this.DetalheDadosAlunoAsync(DetalheDadosAluno1, null);
    }
    
    public void DetalheDadosAlunoAsync(DetalheDadosAluno DetalheDadosAluno1, object userState) {
      if ((this.DetalheDadosAlunoOperationCompleted == null)) {
        this.DetalheDadosAlunoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDetalheDadosAlunoOperationCompleted);
      }
      this.InvokeAsync("DetalheDadosAluno", new object[] {
                    DetalheDadosAluno1}, this.DetalheDadosAlunoOperationCompleted, userState);
    }
    
    private void OnDetalheDadosAlunoOperationCompleted(object arg) {
      if ((this.DetalheDadosAlunoCompleted != null)) {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.DetalheDadosAlunoCompleted(this, new DetalheDadosAlunoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
  public delegate void DetalheDadosAlunoCompletedEventHandler(object sender, DetalheDadosAlunoCompletedEventArgs e);
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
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
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class Identificacao {
    
    private string numeroDocumentoField;
    
    private System.Nullable<System.DateTime> dataValidadeField;
    
    public string NumeroDocumento {
      get {
        return this.numeroDocumentoField;
      }
      set {
        this.numeroDocumentoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="date", IsNullable=true)]
    public System.Nullable<System.DateTime> DataValidade {
      get {
        return this.dataValidadeField;
      }
      set {
        this.dataValidadeField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class Morada {
    
    private string enderecoField;
    
    private string codigoPostalField;
    
    private string codigoPostalExtField;
    
    private string freguesiaField;
    
    private string localidadeField;
    
    public string Endereco {
      get {
        return this.enderecoField;
      }
      set {
        this.enderecoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string CodigoPostal {
      get {
        return this.codigoPostalField;
      }
      set {
        this.codigoPostalField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string CodigoPostalExt {
      get {
        return this.codigoPostalExtField;
      }
      set {
        this.codigoPostalExtField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Freguesia {
      get {
        return this.freguesiaField;
      }
      set {
        this.freguesiaField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Localidade {
      get {
        return this.localidadeField;
      }
      set {
        this.localidadeField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class EncarregadoEducacao {
    
    private string nomeField;
    
    public string Nome {
      get {
        return this.nomeField;
      }
      set {
        this.nomeField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class Filiacao {
    
    private string parentescoField;
    
    private string nomeField;
    
    private Morada moradaField;
    
    private string emailField;
    
    private string nIFField;
    
    private string telefoneField;
    
    private string telemovelField;
    
    public string Parentesco {
      get {
        return this.parentescoField;
      }
      set {
        this.parentescoField = value;
      }
    }
    
    public string Nome {
      get {
        return this.nomeField;
      }
      set {
        this.nomeField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public Morada Morada {
      get {
        return this.moradaField;
      }
      set {
        this.moradaField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Email {
      get {
        return this.emailField;
      }
      set {
        this.emailField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string NIF {
      get {
        return this.nIFField;
      }
      set {
        this.nIFField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Telefone {
      get {
        return this.telefoneField;
      }
      set {
        this.telefoneField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Telemovel {
      get {
        return this.telemovelField;
      }
      set {
        this.telemovelField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class AutorizacoesSaida {
    
    private string horaAlmocoField;
    
    private string todosTemposLetivosField;
    
    private string aposUltimaAulaDiaField;
    
    public string HoraAlmoco {
      get {
        return this.horaAlmocoField;
      }
      set {
        this.horaAlmocoField = value;
      }
    }
    
    public string TodosTemposLetivos {
      get {
        return this.todosTemposLetivosField;
      }
      set {
        this.todosTemposLetivosField = value;
      }
    }
    
    public string AposUltimaAulaDia {
      get {
        return this.aposUltimaAulaDiaField;
      }
      set {
        this.aposUltimaAulaDiaField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class Percurso {
    
    private Escola escolaField;
    
    private string anoTipoGrauField;
    
    private string nivelEnsinoField;
    
    private string cicloTipoCursoField;
    
    private string modalidadeEnsinoField;
    
    private Turma[] turmasField;
    
    public Escola Escola {
      get {
        return this.escolaField;
      }
      set {
        this.escolaField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string AnoTipoGrau {
      get {
        return this.anoTipoGrauField;
      }
      set {
        this.anoTipoGrauField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string NivelEnsino {
      get {
        return this.nivelEnsinoField;
      }
      set {
        this.nivelEnsinoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string CicloTipoCurso {
      get {
        return this.cicloTipoCursoField;
      }
      set {
        this.cicloTipoCursoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string ModalidadeEnsino {
      get {
        return this.modalidadeEnsinoField;
      }
      set {
        this.modalidadeEnsinoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("Turmas")]
    public Turma[] Turmas {
      get {
        return this.turmasField;
      }
      set {
        this.turmasField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class Escola {
    
    private string codigoEscolaField;
    
    public string CodigoEscola {
      get {
        return this.codigoEscolaField;
      }
      set {
        this.codigoEscolaField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class Turma {
    
    private string idTurmaField;
    
    private string nomeField;
    
    private Horario[] horarioAlunoField;
    
    public string IdTurma {
      get {
        return this.idTurmaField;
      }
      set {
        this.idTurmaField = value;
      }
    }
    
    public string Nome {
      get {
        return this.nomeField;
      }
      set {
        this.nomeField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("HorarioAluno")]
    public Horario[] HorarioAluno {
      get {
        return this.horarioAlunoField;
      }
      set {
        this.horarioAlunoField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class Horario {
    
    private string disciplinaField;
    
    private HorarioDiaSemana diaSemanaField;
    
    private string horaInicioField;
    
    private string horaFimField;
    
    public string Disciplina {
      get {
        return this.disciplinaField;
      }
      set {
        this.disciplinaField = value;
      }
    }
    
    public HorarioDiaSemana DiaSemana {
      get {
        return this.diaSemanaField;
      }
      set {
        this.diaSemanaField = value;
      }
    }
    
    public string HoraInicio {
      get {
        return this.horaInicioField;
      }
      set {
        this.horaInicioField = value;
      }
    }
    
    public string HoraFim {
      get {
        return this.horaFimField;
      }
      set {
        this.horaFimField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public enum HorarioDiaSemana {
    
    SEG,
    
    TER,
    
    QUA,
    
    QUI,
    
    SEX,
    
    SAB,
    
    DOM,
  }
  
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.novabase.pt/Caravela/Oracle/Header")]
  public enum status {
    
    OK,
    
    ERROR,
  }
}
