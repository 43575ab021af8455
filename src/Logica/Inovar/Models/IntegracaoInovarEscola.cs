/*
 * Edit model linking an external school, known by its IDMISI code and name, to a stored
 * establishment and an optional access rule. ItemViewModel backs it with DOIntegracaoInovarEscola.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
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
using CalleNor;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
	public class IntegracaoInovarEscola : ItemViewModel<DOIntegracaoInovarEscola, IntegracaoInovarEscola> 
	{
		[QuabeLor.Core.DataObjects.Key]
		public Int64 ID { get; set; }
		/// <summary>
		/// The none entry has ID 0 and a blank label, so 0 here means no establishment is linked.
		/// </summary>
		[Display(Name = "SIGE")]
		[CForeignKey(Type = typeof(DOEstablecimento), MethodName = "GetNamedItemListWithCodMisiAndCreate", InsertItemNone = true, ItemNoneID = 0, ItemNoneText = " ")]
		public Int64 refEstabelecimento { get; set; }

		/// <summary>
		/// Label: IDMISI
		/// Descrição: IDMISI.
		/// </summary>
		public Int32 IDMISI { get; set; }
		/// <summary>
		/// Label: Nome
		/// Descrição: Nome.
		/// </summary>
		[Display(Name = "Inovar")]
		public String Nome { get; set; }
		/// <summary>
		/// Label: Abreviatura
		/// Descrição: Abreviatura.
		/// </summary>
		[Display(Name = "Abreviatura", ResourceType = typeof(Strings))]
		public String AbreviaturaEscola { get; set; }

		/// <summary>
		/// Marked NotMapped, so it is not stored with the record.
		/// </summary>
		[NotMapped]
		public String AbreviaturaInovar { get; set; }

		[NotMapped]
		[Display(Name = "Inovar")]
		public String DisplayName
			{
			// Shows code and name: IDMISI 123 with Nome "Escola" gives "123 - Escola".
			get { return String.Format("{0} - {1}",IDMISI, Nome); }
			}
		/// <summary>
		/// Nullable, with a blank none entry of ID 0 in the picker.
		/// </summary>
		[Display(Name = "Regra_de_acesso", ResourceType = typeof(Strings))]
		[CForeignKey(typeof(DOAcessoRegra), MethodName = "GetAcessoRegras", InsertItemNone = true, ItemNoneID = 0, ItemNoneText = " ")]
		public Int64? refRegraAcesso { get; set; }
			#region Constructors
		public IntegracaoInovarEscola() : base() { } 
		#endregion
	}
}
