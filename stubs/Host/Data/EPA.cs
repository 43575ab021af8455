// Stand-in for the host's meal booking data objects that the EPA meal import uses: a booked meal is
// a row of tblRefeicao for the user, day, canteen and meal period (with the product and the user's
// escalão); cancelling removes that row.
using System;
using System.Collections.Generic;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;

namespace SIGE.Business.Data
{
    public partial class DOUtilizador
    {
        public string ExternalID { get; set; }
        public long? refEscalao { get; set; }

        public DOEscaloes Escalao => refEscalao == null ? null : App.DB2.FindByKey<DOEscaloes>(refEscalao.Value);

        public static DOUtilizador GetById(long id) => App.DB2.FindByKey<DOUtilizador>(id);
    }

    public partial class DORefeitorio
    {
        public static DORefeitorio GetRefeitorio(long id) => App.DB2.FindByKey<DORefeitorio>(id);
    }

    public partial class DOProduto
    {
        public long ID { get; set; }
    }

    [Table("tblProdPeriodo")]
    public partial class DOProdPeriodo
    {
        [Key("ProdPeriodoID")]
        public long ID { get; set; }

        /// <summary>The meal periods in their order (the first is the first meal of the day).</summary>
        public static IEnumerable<DOProdPeriodo> GetPeriodos() => App.DB2.Query<DOProdPeriodo>().OrderBy("tblProdPeriodo.ProdPeriodoID").ToList();
    }

    [Table("tblRefeicao")]
    public partial class DORefeicao
    {
        [Key("RefeicaoID")]
        public long ID { get; set; }
        public DateTime Data { get; set; }
        public long refUtilizador { get; set; }
        public long refRefeitorio { get; set; }
        public long refProdPeriodo { get; set; }
        public long? refProduto { get; set; }
        public long? refEscalao { get; set; }

        private static BaseQuery<DORefeicao> Marcadas(DateTime data, DORefeitorio refeitorio, DOProdPeriodo periodo, DOUtilizador utilizador) =>
            App.DB2.Query<DORefeicao>()
                .Where("date(tblRefeicao.Data) = @dia AND tblRefeicao.refUtilizador = @utilizador AND tblRefeicao.refRefeitorio = @refeitorio AND tblRefeicao.refProdPeriodo = @periodo")
                .Parameters(new { dia = data.ToString("yyyy-MM-dd"), utilizador = utilizador.ID, refeitorio = refeitorio.ID, periodo = periodo.ID });

        /// <summary>Books the meal; a meal already booked for that user, day, canteen and period stays as it is.</summary>
        public static Result<DORefeicao> MarcaRefeicao(DateTime data, DORefeitorio refeitorio, DOProdPeriodo periodo, DOProduto produto, DOUtilizador utilizador, DOEscaloes escalao)
        {
            if (refeitorio == null || periodo == null)
                return Result<DORefeicao>.Error("");
            var refeicao = Marcadas(data, refeitorio, periodo, utilizador).FirstOrDefault();
            if (refeicao != null)
                return Result<DORefeicao>.NewOk(refeicao, "");
            refeicao = new DORefeicao { Data = data.Date, refUtilizador = utilizador.ID, refRefeitorio = refeitorio.ID, refProdPeriodo = periodo.ID, refProduto = produto?.ID, refEscalao = escalao?.ID };
            App.DB2.Save(refeicao);
            return Result<DORefeicao>.NewOk(refeicao, "");
        }

        /// <summary>Cancels the meal booked for that user, day, canteen and period.</summary>
        public static Result DesmarcaRefeicao(DateTime data, DORefeitorio refeitorio, DOProdPeriodo periodo, DOProduto produto, DOUtilizador utilizador)
        {
            if (refeitorio == null || periodo == null)
                return Result.Error("");
            foreach (var refeicao in Marcadas(data, refeitorio, periodo, utilizador).ToList())
                App.DB2.Delete(refeicao);
            return Result.NewOk("");
        }
    }
}
