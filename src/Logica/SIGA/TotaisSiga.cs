/*
 * Gathers last month's SIGA totals into one object: movement totals, meal totals and user totals.
 * Movements and meals are scoped to the month before the current one, while user totals are
 * fetched with no date.
 */
using MicroIO.Core.Utils;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Web;

namespace IntegracoesDeDados.Logica.SIGA
{
    public class TotaisSiga
    {
        public SIGE.Business.ViewModels.SIGA.TotaisMovimentos Movimentos { get; set; }
        public TotaisRefeicoes Refeicoes { get; set; }
        public SIGE.Business.ViewModels.SIGA.TotaisUtilizadores Utilizadores { get; set; }

        public static TotaisSiga Get()
        {
            // The first day of the current month minus one day is the last day of the previous
            // month. In month 1 this lands on day 31 of month 12 of the previous year, so Month
            // and Year both roll back.
            DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddDays(-1);
            SIGE.Business.ViewModels.SIGA.TotaisMovimentos movimentos = DOSIGADocumento.ByMes(date.Month, date.Year);
            // ByMes reads only the year and month of date, so the day chosen above does not change
            // the result.
            TotaisRefeicoes refeicoes = TotaisRefeicoes.ByMes(date);
            SIGE.Business.ViewModels.SIGA.TotaisUtilizadores utilizadores = SIGE.Business.ViewModels.SIGA.TotaisUtilizadores.Get();

            TotaisSiga response = new TotaisSiga()
            {
                Movimentos = movimentos,
                Refeicoes = refeicoes,
                Utilizadores = utilizadores
            };

            return response;
        }
    }
}
