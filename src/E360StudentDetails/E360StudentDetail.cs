namespace IntegracoesDeDados.E360StudentDetails {
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class TransporteEscolar {
    
    private string entidadeFinanciadoraField;
    
    private string distanciaField;
    
    private string tipoTransporteField;
    
    private string trajetoField;
    
    private string frequenciaDeslocacaoField;
    
    public string EntidadeFinanciadora {
      get {
        return this.entidadeFinanciadoraField;
      }
      set {
        this.entidadeFinanciadoraField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Distancia {
      get {
        return this.distanciaField;
      }
      set {
        this.distanciaField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string TipoTransporte {
      get {
        return this.tipoTransporteField;
      }
      set {
        this.tipoTransporteField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Trajeto {
      get {
        return this.trajetoField;
      }
      set {
        this.trajetoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string FrequenciaDeslocacao {
      get {
        return this.frequenciaDeslocacaoField;
      }
      set {
        this.frequenciaDeslocacaoField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class ApoioASE {
    
    private string nomeApoioField;
    
    private string valorApoioField;
    
    private TransporteEscolar transporteEscolarField;
    
    private string observacoesField;
    
    public string NomeApoio {
      get {
        return this.nomeApoioField;
      }
      set {
        this.nomeApoioField = value;
      }
    }
    
    public string ValorApoio {
      get {
        return this.valorApoioField;
      }
      set {
        this.valorApoioField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public TransporteEscolar TransporteEscolar {
      get {
        return this.transporteEscolarField;
      }
      set {
        this.transporteEscolarField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Observacoes {
      get {
        return this.observacoesField;
      }
      set {
        this.observacoesField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class DadosASE {
    
    private string escalaoAbonoFamiliaField;
    
    private string dataAtribEscalaoAbonoFamiliaField;
    
    private bool dataAtribEscalaoAbonoFamiliaFieldSpecified;
    
    private string escalaoASEField;
    
    private ApoioASE[] apoiosASEField;
    
    private string reforcoEscalaoField;
    
    private string dataInicioReforcoField;
    
    private bool dataInicioReforcoFieldSpecified;
    
    private string dataFimReforcoField;
    
    private bool dataFimReforcoFieldSpecified;
    
    private ApoioASE[] acoesComplementaresASEField;
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string EscalaoAbonoFamilia {
      get {
        return this.escalaoAbonoFamiliaField;
      }
      set {
        this.escalaoAbonoFamiliaField = value;
      }
    }
    
    public System.Nullable<System.DateTime> DataAtribEscalaoAbonoFamilia {
      get {
        System.Nullable<System.DateTime> __dataRet;
        if ((this.dataAtribEscalaoAbonoFamiliaField != null)) {
          __dataRet = System.DateTime.Parse(this.dataAtribEscalaoAbonoFamiliaField, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
        else {
          __dataRet = default(System.Nullable<System.DateTime>);
        }
        return __dataRet;
      }
      set {
        this.dataAtribEscalaoAbonoFamiliaField = value.HasValue ? value.Value.ToString("o") : null;
      }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DataAtribEscalaoAbonoFamiliaSpecified {
      get {
        return this.dataAtribEscalaoAbonoFamiliaFieldSpecified;
      }
      set {
        this.dataAtribEscalaoAbonoFamiliaFieldSpecified = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string EscalaoASE {
      get {
        return this.escalaoASEField;
      }
      set {
        this.escalaoASEField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("ApoiosASE", IsNullable=true)]
    public ApoioASE[] ApoiosASE {
      get {
        return this.apoiosASEField;
      }
      set {
        this.apoiosASEField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string ReforcoEscalao {
      get {
        return this.reforcoEscalaoField;
      }
      set {
        this.reforcoEscalaoField = value;
      }
    }
    
    public System.Nullable<System.DateTime> DataInicioReforco {
      get {
        System.Nullable<System.DateTime> __dataRet;
        if ((this.dataInicioReforcoField != null)) {
          __dataRet = System.DateTime.Parse(this.dataInicioReforcoField, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
        else {
          __dataRet = default(System.Nullable<System.DateTime>);
        }
        return __dataRet;
      }
      set {
        this.dataInicioReforcoField = value.HasValue ? value.Value.ToString("o") : null;
      }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DataInicioReforcoSpecified {
      get {
        return this.dataInicioReforcoFieldSpecified;
      }
      set {
        this.dataInicioReforcoFieldSpecified = value;
      }
    }
    
    public System.Nullable<System.DateTime> DataFimReforco {
      get {
        System.Nullable<System.DateTime> __dataRet;
        if ((this.dataFimReforcoField != null)) {
          __dataRet = System.DateTime.Parse(this.dataFimReforcoField, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
        else {
          __dataRet = default(System.Nullable<System.DateTime>);
        }
        return __dataRet;
      }
      set {
        this.dataFimReforcoField = value.HasValue ? value.Value.ToString("o") : null;
      }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DataFimReforcoSpecified {
      get {
        return this.dataFimReforcoFieldSpecified;
      }
      set {
        this.dataFimReforcoFieldSpecified = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("AcoesComplementaresASE", IsNullable=true)]
    public ApoioASE[] AcoesComplementaresASE {
      get {
        return this.acoesComplementaresASEField;
      }
      set {
        this.acoesComplementaresASEField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class DadosPessoaisAluno {
    
    private string idAlunoField;
    
    private Identificacao identificacaoAlunoField;
    
    private string numeroUnicoAlunoField;
    
    private string numeroProcessoInternoField;
    
    private string nomeField;
    
    private string dataNascimentoField;
    
    private bool dataNascimentoFieldSpecified;
    
    private string generoField;
    
    private Morada moradaField;
    
    private string emailField;
    
    private string telefoneField;
    
    private string telemovelField;
    
    private string nIFField;
    
    private string nISSField;
    
    private string naturalidadeField;
    
    private string nacionalidadeField;
    
    private string linguaMaternaField;
    
    private string numeroSNSField;
    
    private DadosASE dadosASEField;
    
    private bool nEEField;
    
    private bool nEEFieldSpecified;
    
    private EncarregadoEducacao encarregadoEducacaoField;
    
    private Filiacao filiacao1Field;
    
    private Filiacao filiacao2Field;
    
    private AutorizacoesSaida autorizacoesSaidaField;
    
    public string IdAluno {
      get {
        return this.idAlunoField;
      }
      set {
        this.idAlunoField = value;
      }
    }
    
    public Identificacao IdentificacaoAluno {
      get {
        return this.identificacaoAlunoField;
      }
      set {
        this.identificacaoAlunoField = value;
      }
    }
    
    public string NumeroUnicoAluno {
      get {
        return this.numeroUnicoAlunoField;
      }
      set {
        this.numeroUnicoAlunoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string NumeroProcessoInterno {
      get {
        return this.numeroProcessoInternoField;
      }
      set {
        this.numeroProcessoInternoField = value;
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
    
    public System.DateTime DataNascimento {
      get {
        return this.dataNascimentoField != null ? System.DateTime.Parse(this.dataNascimentoField, null, System.Globalization.DateTimeStyles.RoundtripKind) : default(System.DateTime);
      }
      set {
        this.dataNascimentoField = value.ToString("o");
      }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DataNascimentoSpecified {
      get {
        return this.dataNascimentoFieldSpecified;
      }
      set {
        this.dataNascimentoFieldSpecified = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Genero {
      get {
        return this.generoField;
      }
      set {
        this.generoField = value;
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
    public string NISS {
      get {
        return this.nISSField;
      }
      set {
        this.nISSField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Naturalidade {
      get {
        return this.naturalidadeField;
      }
      set {
        this.naturalidadeField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string Nacionalidade {
      get {
        return this.nacionalidadeField;
      }
      set {
        this.nacionalidadeField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string LinguaMaterna {
      get {
        return this.linguaMaternaField;
      }
      set {
        this.linguaMaternaField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string NumeroSNS {
      get {
        return this.numeroSNSField;
      }
      set {
        this.numeroSNSField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public DadosASE DadosASE {
      get {
        return this.dadosASEField;
      }
      set {
        this.dadosASEField = value;
      }
    }
    
    public bool NEE {
      get {
        return this.nEEField;
      }
      set {
        this.nEEField = value;
      }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NEESpecified {
      get {
        return this.nEEFieldSpecified;
      }
      set {
        this.nEEFieldSpecified = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public EncarregadoEducacao EncarregadoEducacao {
      get {
        return this.encarregadoEducacaoField;
      }
      set {
        this.encarregadoEducacaoField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public Filiacao Filiacao1 {
      get {
        return this.filiacao1Field;
      }
      set {
        this.filiacao1Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public Filiacao Filiacao2 {
      get {
        return this.filiacao2Field;
      }
      set {
        this.filiacao2Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public AutorizacoesSaida AutorizacoesSaida {
      get {
        return this.autorizacoesSaidaField;
      }
      set {
        this.autorizacoesSaidaField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class DadosAluno {
    
    private DadosPessoaisAluno dadosPessoaisField;
    
    private Percurso[] percursosEscolaresField;
    
    public DadosPessoaisAluno DadosPessoais {
      get {
        return this.dadosPessoaisField;
      }
      set {
        this.dadosPessoaisField = value;
      }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("PercursosEscolares")]
    public Percurso[] PercursosEscolares {
      get {
        return this.percursosEscolaresField;
      }
      set {
        this.percursosEscolaresField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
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
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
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
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class DetalheDadosAluno {
    
    private string anoLetivoField;
    
    private long codigoAgrupamentoField;
    
    private string numeroUnicoAlunoField;
    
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
    
    public string NumeroUnicoAluno {
      get {
        return this.numeroUnicoAlunoField;
      }
      set {
        this.numeroUnicoAlunoField = value;
      }
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dgeec.min.edu.pt/E360/DetalheDadosAluno")]
  public class DetalheDadosAlunoResponse {
    
    private OperationResult resultadoOperacaoField;
    
    private DadosAluno dadosAlunoField;
    
    public OperationResult ResultadoOperacao {
      get {
        return this.resultadoOperacaoField;
      }
      set {
        this.resultadoOperacaoField = value;
      }
    }
    
    public DadosAluno DadosAluno {
      get {
        return this.dadosAlunoField;
      }
      set {
        this.dadosAlunoField = value;
      }
    }
  }
}
