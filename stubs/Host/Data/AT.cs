// Stand-in for the host's data objects of invoice series and their communication to the tax
// authority: the tables and columns the plug-in's SQL names, the series query of the series wizard,
// and the licence's region (the installation is unlicensed and in no special region).
using System;
using MicroIO.Core.DataObjects;
using SIGE.Business.Apps;
using SIGE.Business.Enums;

namespace SIGE.Business.Data
{
    public partial class DOTipoDocumentoSerie
    {
        public const string __Table = "tblTipoDocumentoSerie";

        public long? refEntidade { get; set; }
        public long? refEstablecimento { get; set; }
        public string Sigla { get; set; }
        public DateTime? DataInicio { get; set; }
        public int? FimActivo { get; set; }
        public DateTime? DataFim { get; set; }
        public int? Copias { get; set; }
        public bool Activa { get; set; }
        public bool Demo { get; set; }
        public long? refSerieNaoSimplificada { get; set; }
        public string CodigoValidacao { get; set; }
        [Column("deleted")]
        public bool Deleted { get; set; }

        public DOTipoDocumento TipoDocumento => App.DB2.FindByKey<DOTipoDocumento>(refTipoDocumento ?? 0);

        /// <summary>The undeleted active series valid on the date (all when it is null), with their
        /// establishment, entity and document type.</summary>
        public static BaseQuery<DOTipoDocumentoSerie> GetAssistenteSeriesQuery(DateTime? data)
        {
            var query = App.DB2.Query<DOTipoDocumentoSerie>()
                .InnerJoin<DOTipoDocumento>($"{DOTipoDocumento.__Table}.TipoDocumentoID = {__Table}.refTipoDocumento")
                .LeftJoin<DOEstablecimento>($"tblEstablecimento.ID = {__Table}.refEstablecimento")
                .LeftJoin<DOEntidade>($"tblEntidade.ID = {__Table}.refEntidade")
                .Where($"{__Table}.Activa = 1 AND {__Table}.deleted = 0")
                .Columns($"{__Table}.TipoDocumentoSerieID as ID", $"{__Table}.refTipoDocumento", $"{__Table}.refEstablecimento as refEstabelecimento",
                    $"{__Table}.refEntidade", "tblEstablecimento.Nome as Estabelecimento", "tblEntidade.Nome as Entidade",
                    $"{DOTipoDocumento.__Table}.Nome as TipoDocumento", $"{__Table}.Nome as NomeSerieBase", $"{__Table}.Nome as NomeSerie", $"{__Table}.Sigla as Serie");
            if (data.HasValue)
                query.Where($"{DbFunctions.DataMenorOuIgual(__Table + ".DataInicio", data.Value)} AND ({__Table}.FimActivo = 0 OR {DbFunctions.DataMaiorOuIgual(__Table + ".DataFim", data.Value)})");
            return query;
        }
    }

    public partial class DOTipoDocumento
    {
        public const string __Table = "tblTipoDocumento";
    }

    public partial class DODocumento
    {
        public int? Num { get; set; }
    }

    [Table("tblEntidade")]
    public partial class DOEntidade
    {
        public long ID { get; set; }
        public string Nome { get; set; }
    }

    [Table("tblTipoDocumentoSerieAT")]
    public partial class DOTipoDocumentoSerieAT
    {
        public long ID { get; set; }
        public long refTipoDocumentoSerie { get; set; }
        public string ClasseDoc { get; set; }
        public DateTime DataInicioPrevUtiliz { get; set; }
        public string MeioProcessamento { get; set; }
        public string NumCertSWFatur { get; set; }
        public string NumInicialSeq { get; set; }
        public string TipoSerie { get; set; }
        public string UltimoErro { get; set; }
        public string Estado { get; set; }
    }

    [Table("tblTipoDocumentoSeriePostoAplicacao")]
    public partial class DOTipoDocumentoSeriePostoAplicacao
    {
        public long ID { get; set; }
        public long? refAplicacao { get; set; }
        public long? refPosto { get; set; }
        public long refTipoDocumentoSerie { get; set; }
        public int? Tipo { get; set; }
    }

    public static partial class DOLicenca
    {
        /// <summary>The licence's region is never the Azores: the installation is unlicensed.</summary>
        public static bool IsAcores() => false;
    }
}
