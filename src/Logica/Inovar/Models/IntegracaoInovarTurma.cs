/*
 * Plain mapping class that pairs a stored class with a class from the external system, along with
 * its ExternalID and Ciclo. It is not tied to a stored record type.
 */
using QuabeLor.Pages.MVC;
using SIGE.Business.Business;
using SIGE.Business.Constants;
using SIGE.Business.Data;
using SIGE.Business.Modules;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using static System.Net.Mime.MediaTypeNames;
using System.Net.NetworkInformation;
using System.Web.Mvc;
using System.Xml.Serialization;
using SIGE.Business.Apps;
using SIGE.Business;
using SIGE.Business.ViewModels;
using CalleNor;
using SIGE.Business.Types;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
	public class IntegracaoInovarTurma 
	{
		/// <summary>
		/// The none entry, ID 0, is labelled as creating a new class, so 0 means no existing class
		/// was chosen.
		/// </summary>
		[Display(Name = "SIGE")]
		[CForeignKey(Type=typeof(DOTurma), MethodName="GetTurmasActivasNamedItem", InsertItemNone=true, ItemNoneID=0, ItemNoneText="< Criar nova >")]
		public Int64 refTurmaSige { get; set; }
		[Display(Name = "Inovar")]
		public String TurmaInovar { get; set; } 
		public String ExternalID { get; set; } 
		public String Ciclo { get; set; }

		public IntegracaoInovarTurma()
		{

		}

	}
}
