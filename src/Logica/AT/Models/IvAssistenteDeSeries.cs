/*
 * Carries the series wizard's input to CriaSeries: a date period with an optional end, the
 * selected wizard rows, and the establishment that receives the new series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MicroIO.Pages;
using MicroIO.Pages.MVC;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Logica.AT.Models
{
    public class IvAssistenteDeSeries
    {
        public IvAssistenteDeSeries()
        {
            // Starting with an empty list lets CriaSeries count Series without checking for null.
            this.Series = new List<AssistenteDeSeries>();
        }

        [CDate]
        public DateTime DataInicio { get; set; }

        [CDate]
        public DateTime? DataFim { get; set; }

        [Display(Name = "Tem data de fim")]
        public bool TemDataFim { get; set; }

        public List<AssistenteDeSeries> Series { get; set; }

        /// <summary>
        /// CriaSeries rejects zero here as no establishment selected.
        /// </summary>
        [Display(Name = "Estabelecimento onde as séries serão criadas"), CDropDownList(typeof(DOEstablecimento))]
        public long refEstabelecimento { get; set; }
    }
}
