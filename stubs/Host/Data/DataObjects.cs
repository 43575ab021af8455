// Stand-in for the host's data objects: each maps to the host table the plug-in's SQL names, with
// the key column it uses; only the columns the plug-in reads or writes.
using System;
using MicroIO.Core.DataObjects;
using SIGE.Business.Enums;

namespace SIGE.Business.Data
{
    [Table("tblDocumento")]
    public partial class DODocumento
    {
        [Key("DocumentoID")]
        public long ID { get; set; }
        public DateTime? Data { get; set; }
        public string Descricao { get; set; }
        public string NIF { get; set; }
        public long? refTipoDocumentoSerie { get; set; }
    }

    [Table("tblEstablecimento")]
    public partial class DOEstablecimento
    {
        public long ID { get; set; }
        public string Nome { get; set; }
    }

    [Table("tblEspapDocumento")]
    public partial class DOEspapDocumento
    {
        public long ID { get; set; }
        public long refDocumento { get; set; }
        public int? Estado { get; set; }
        public string IdentificacaoPedido { get; set; }
        public DateTime? DataEstado { get; set; }
        public int? NumeroVezes { get; set; }
    }

    [Table("tblTipoDocumento")]
    public partial class DOTipoDocumento
    {
        [Key("TipoDocumentoID")]
        public long ID { get; set; }
        public string Nome { get; set; }
        public TiposDocumento? Tipo { get; set; }
    }

    [Table("tblTipoDocumentoSerie")]
    public partial class DOTipoDocumentoSerie
    {
        [Key("TipoDocumentoSerieID")]
        public long ID { get; set; }
        public string Nome { get; set; }
        public long? refTipoDocumento { get; set; }
    }
}
