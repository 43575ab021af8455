/*
 * Edit model pairing a stored escalão, picked from a DOEscaloes list built by
 * GetNamedItemListWithCreate, with the name the external system uses. ItemViewModel links it to
 * DOIntegracaoInovarEscalao records.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using QuabeLor.Core.DataObjects;
using QuabeLor.Core.DataObjects.Attributes;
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
	public class IntegracaoInovarEscalao : ItemViewModel<DOIntegracaoInovarEscalao, IntegracaoInovarEscalao> 
	{
		[QuabeLor.Core.DataObjects.Key]
		public Int64 ID { get; set; }
		[QuabeLor.Core.DataObjects.Required] 
		[Display(Name = "SIGE")]
		[CForeignKey(Type=typeof(DOEscaloes), MethodName="GetNamedItemListWithCreate")]
		public Int64 refEscalao { get; set; }

		/// <summary>
		/// AllowHtml exempts this field from MVC request validation, so names with markup
		/// characters are accepted on post.
		/// </summary>
		[Display(Name = "Inovar")]
		[AllowHtml]
		public String EscalaoInovar { get; set; }
		#region Constructors
		public IntegracaoInovarEscalao() : base() { } 
		#endregion
	}
}
