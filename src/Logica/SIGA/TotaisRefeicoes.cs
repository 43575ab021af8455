/*
 * Sums booked, consumed and cancelled meal counts from DORefeicao rows through the App.DB2 query
 * builder. The column aliases match the three properties so FirstOrDefault can map the single
 * aggregate row onto them. ByMes filters by calendar month, and ByDay by one date with an optional
 * establishment.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Core.Utils;
using SIGE.Business.Apps;
using System;

namespace IntegracoesDeDados.Logica.SIGA
{
    public class TotaisRefeicoes
    {
        public int Marcadas { get; set; }
        public int Consumidas { get; set; }
        public int Anuladas { get; set; }

        /// <summary>
        /// Only the year and month of date count, so any day within a month gives the same totals
        /// for that whole month.
        /// </summary>
        public static TotaisRefeicoes ByMes(DateTime date)
        {
            return App.DB2.Query<SIGE.Business.Data.DORefeicao>()
                .Columns("sum(RefeicoesMarcadas) as Marcadas",
                         "sum(RefeicoesConsumidas) as Consumidas",
                         "sum(RefeicoesAnuladas) as Anuladas")
                .Where("year(DataRefeicao) = year(@date) and month(DataRefeicao)= month(@date)")
                .Parameters(new { date })
                .FirstOrDefault<TotaisRefeicoes>();
        }

        /// <summary>
        /// date.Date drops the time of day, so the comparison uses midnight of the given day.
        /// </summary>
        public static TotaisRefeicoes ByDay(DateTime date, long? estabelecimentoID = null)
        {
            BaseQuery<SIGE.Business.Data.DORefeicao> query = App.DB2.Query<SIGE.Business.Data.DORefeicao>()
                .Columns("sum(RefeicoesMarcadas) as Marcadas",
                         "sum(RefeicoesConsumidas) as Consumidas",
                         "sum(RefeicoesAnuladas) as Anuladas")
                .Where("DataRefeicao = @Data")
                .Parameters(new { Data = date.Date });

            // The return value of Where is discarded, so this extra filter takes effect only
            // through changes the builder makes to query itself.
            if (estabelecimentoID.HasValue)
                query.Where("refEstabelecimento = @estabelecimentoID")
                    .Parameters(new { estabelecimentoID });

            return query.FirstOrDefault<TotaisRefeicoes>();
        }
    }
}
