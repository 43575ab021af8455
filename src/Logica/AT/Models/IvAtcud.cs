/*
 * Carries the ATCUD page's input: AT credentials, a suffix and a period whose end is optional, as
 * TemDataFim indicates. The empty constructor leaves every property at its default, so DataInicio
 * starts at DateTime.MinValue and DataFim starts as null.
 */
using IntegracoesDeDados.Logica.AT;
using MicroIO.Pages.MVC;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace IntegracoesDeDados.Logica.AT.Models
{
    public class IvAtcud
    {
        public IvAtcud()
        {

        }

        [Display(Name = "Utilizador AT")]
        public string Utilizador { get; set; }

        [Display(Name = "Senha AT")]
        public string Senha { get; set; }

        [Display(Name = "Sufixo")]
        public string Sufixo { get; set; }

        [CDate] 
        public DateTime DataInicio { get; set; }

        [CDate]
        public DateTime? DataFim { get; set; }

        [Display(Name = "Tem data de fim")]
        public bool TemDataFim { get; set; }
    }
}
