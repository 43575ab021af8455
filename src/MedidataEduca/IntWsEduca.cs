namespace IntegracoesDeDados.MedidataEduca {
  using System;
  using System.Web.Services;
  using System.Diagnostics;
  using System.Web.Services.Protocols;
  using System.Xml.Serialization;
  using System.ComponentModel;
  
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Web.Services.WebServiceBindingAttribute(Name="IntWsEducaSoap", Namespace="http://tempuri.org/")]
  public class IntWsEduca : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    public IntWsEduca() {
      this.Url = global::IntegracoesDeDados.Properties.Settings.Default.IntegracoesDeDados_MedidataEduca_IntWsEduca;
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCredencial", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public sessao GetCredencial(string utilizador, string password) {
      object[] results = this.Invoke("GetCredencial", new object[] {
                    utilizador,
                    password});
      return ((sessao)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/TiposPagamento", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public System.Data.DataSet TiposPagamento(string credencial) {
      object[] results = this.Invoke("TiposPagamento", new object[] {
                    credencial});
      return ((System.Data.DataSet)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CriaCabDocReceita", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public System.Data.DataSet CriaCabDocReceita(string credencial, System.Data.DataSet dados) {
      object[] results = this.Invoke("CriaCabDocReceita", new object[] {
                    credencial,
                    dados});
      return ((System.Data.DataSet)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CriaLinhaDocReceita", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public System.Data.DataSet CriaLinhaDocReceita(string credencial, System.Data.DataSet dados) {
      object[] results = this.Invoke("CriaLinhaDocReceita", new object[] {
                    credencial,
                    dados});
      return ((System.Data.DataSet)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ConferirDocReceita", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public System.Data.DataSet ConferirDocReceita(string credencial, System.Data.DataSet dados) {
      object[] results = this.Invoke("ConferirDocReceita", new object[] {
                    credencial,
                    dados});
      return ((System.Data.DataSet)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CriaCabDocRecebimento", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public System.Data.DataSet CriaCabDocRecebimento(string credencial, System.Data.DataSet dados) {
      object[] results = this.Invoke("CriaCabDocRecebimento", new object[] {
                    credencial,
                    dados});
      return ((System.Data.DataSet)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CriaLinhaDocRecebimento", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public System.Data.DataSet CriaLinhaDocRecebimento(string credencial, System.Data.DataSet dados) {
      object[] results = this.Invoke("CriaLinhaDocRecebimento", new object[] {
                    credencial,
                    dados});
      return ((System.Data.DataSet)(results[0]));
    }
  }
  
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
  public class sessao {
    
    private string credencialField;
    
    private int statusField;
    
    public string credencial {
      get {
        return this.credencialField;
      }
      set {
        this.credencialField = value;
      }
    }
    
    public int status {
      get {
        return this.statusField;
      }
      set {
        this.statusField = value;
      }
    }
  }
}
