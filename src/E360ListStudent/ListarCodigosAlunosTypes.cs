namespace IntegracoesDeDados.E360ListStudent {
  
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
  public delegate void ListarCodigosAlunosCompletedEventHandler(object sender, ListarCodigosAlunosCompletedEventArgs e);
  
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dgeec.min.edu.pt/E360/ListarCodigosAlunos")]
  public enum IdentificacaoTipoDocumento {
    
    BI,
    
    CC,
    
    Passaporte,
    
    Outro,
  }
  
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.novabase.pt/Caravela/Oracle/Header")]
  public enum status {
    
    OK,
    
    ERROR,
  }
}
