/*
 * Edit model for one entry tied to a school year (refAnoLetivo). It names an external item by
 * IDExcecao and Nome, gives its kind in Tipo, and is stored through DOIntegracaoInovarExcecao.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using QuabeLor.Core.DataObjects;
using QuabeLor.Pages.MVC;
using SIGE.Business;
using SIGE.Business.Apps;
using SIGE.Business.Business;
using SIGE.Business.Constants;
using SIGE.Business.Data;
using SIGE.Business.Modules;
using SIGE.Business.ViewModels;
using SIGE.Business.Enums;
using CalleNor;
namespace IntegracoesDeDados.Logica.Inovar.Models
{
    public class IntegracaoInovarExcecao : ItemViewModel<DOIntegracaoInovarExcecao, IntegracaoInovarExcecao>
    { 
		[QuabeLor.Core.DataObjects.Key]
		public Int64 ID { get; set; }
		public Int64 refAnoLetivo { get; set; }
		public IntegracaoInovarExcecaoTipo Tipo { get; set; }
		public String IDExcecao { get; set; }
		public String Nome { get; set; } 

    }
}
