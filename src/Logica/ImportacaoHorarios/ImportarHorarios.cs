/*
 * Base for timetable importers that load CSV exports from Folder and upsert them into the
 * database. CreateInstance picks the concrete importer. Subclasses supply a file name for each
 * item type and the header setting, load rows with LerFicheiro, and save them with
 * Import<T,SIGET>, which matches rows to stored entities by ExternalID. Class pairings and time
 * periods come in through AtribuirAssociacaoTurmas and AtribuirTempos. Progress and errors leave
 * through optional delegates, and cancellation is checked on each progress report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Resources;

using SIGE.Business.Data;
using SIGE.Business.Business;
using SIGE.Business.Constants;
using SIGE.Business.Modules;
using SIGE.Business.Utils;
using QuabeLor.Core.DataObjects;
using QuabeLor.Core.Miscellaneous;
using QuabeLor.Core.Types;
using static SIGE.Business.Apps.AppMessages;
using System.Web.Mvc;
using SIGE.Business.Apps;
using SIGE.Business.Enums;
using SIGE.Business;
using IntegracoesDeDados.Logica.Inovar.Business;
using CsvHelper.Configuration;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using CalleNor;
using CsvHelper.TypeConversion;
using System.Threading;
namespace IntegracoesDeDados.Logica.ImportacaoHorarios
{
	public static class ImportItemExtension
	{
		/// <summary>
		/// First item whose ID equals id (ordinal comparison), or default when none does.
		/// </summary>
		public static T Find<T>(this List<T> list, string id) where T : IImportItem
		{
			return list.FirstOrDefault(p => p.ID == id);
		}
	}
	public abstract class ImportarHorarios
	{
		/// <summary>
		/// Passed to CsvHelper as HasHeaderRecord; a wrong value treats the first record as a
		/// header, or the header as a record.
		/// </summary>
		protected abstract bool ContainsHeaders { get; }
		/// <summary>
		/// Optional; each is checked for null before being called.
		/// </summary>
		public Action<int,string> OnReportProgress;
		public Action<int,string> OnReportError;
		public Action<String> ShowMessage;

		private CancellationToken? CancellationToken;

		public abstract Result Import();

		public abstract Result Verify();

		protected abstract String GetFileName<T>();

		public abstract Result<List<AssociacaoTurma>> GetAssociacaoTurmas();
		
		protected List<AssociacaoTurma> AssociacaoTurmas { get; set; }
		protected List<HorarioTempo> Tempos { get; set; }
		protected NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
		public ImportarHorarios(string folder, CancellationToken cancellationToken)
		{
			Folder = folder;
			CancellationToken = cancellationToken;
		}

		/// <summary>
		/// Keeps the list and upserts each pair: the record with key p.ID is loaded, or a new one
		/// is made if none is found, then it is overwritten and saved.
		/// </summary>
		public virtual void AtribuirAssociacaoTurmas(List<AssociacaoTurma> associacaoTurmas)
		{
			AssociacaoTurmas = associacaoTurmas;
			AssociacaoTurmas.ForEach(p =>
			{
				var item = App.DB2.FindByKey<DOImportacaoHorarioAssociacaoTurma>(p.ID, true) ?? new DOImportacaoHorarioAssociacaoTurma();
				item.TurmaExterna = p.TurmaExternaID;
				item.DescricaoTurmaExterna = p.TurmaExternaNome;
				item.TurmaSige = p.TurmaSIGEID;
				App.DB2.Save(item);
			});
		}

		/// <summary>
		/// Renumbers by position and overwrites any IDs given: three periods become 1, 2 and 3 in
		/// list order.
		/// </summary>
		public virtual void AtribuirTempos(List<HorarioTempo> tempos)
		{
			Tempos = tempos;
			for (int i = 0; i < Tempos.Count(); i++)
			{
				Tempos[i].ID = i + 1;
			}
		}
		protected String Folder { get; set; }
		protected Result FileExists<T>()
		{
			var arq = Path.Combine(Folder, GetFileName<T>());
			if (!File.Exists(arq))
			{ 
				Log.Error(string.Format(Strings.OFicheiro_0_NaoExisteNaPasta, arq));
				return Result.Error(string.Format(Strings.OFicheiro_0_NaoExisteNaPasta, arq));
			}
			else
				return Result.NewOk("");
		}
		/// <summary>
		/// Throws OperationCanceledException once cancellation is asked for; Import rethrows it, so
		/// the run stops instead of logging a row error.
		/// </summary>
		public void EnsureCancelation()
		{
			if (!CancellationToken.HasValue)
				return;
			if (CancellationToken.Value.IsCancellationRequested)
				CancellationToken.Value.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// linha is the record's 1-based place in the imported list. It can differ from the file
		/// line, for example by one when the file has a header.
		/// </summary>
		protected void ReportError<T>(int linha, String message)
		{
			var arq = GetFileName<T>();

			if (OnReportError != null)
				OnReportError(linha, string.Format(Strings.ErroAoImportarALinha_0__1_, linha, message));
		}
		protected void ReportError<T>(int linha, Exception message)
		{
			var arq = GetFileName<T>();

			if (OnReportError != null)
				OnReportError(linha, string.Format(Strings.ErroAoImportarALinha_0__1_, linha, message));
		}
		/// <summary>
		/// Sends a truncated percentage: record 3 of 8 gives 37.5, sent as 37. max must be above
		/// zero.
		/// </summary>
		protected void ReportProgress(int current, int max, String message)
		{
			EnsureCancelation();
			if (OnReportProgress != null)
				OnReportProgress((int)((current * 100.0) / max), message);
		}

	
		/// <summary>
		/// Loads every record of T's file, mapped by Index attributes. Any failure, from a missing
		/// file to a field that won't convert, is logged and returned as an Error ending in the
		/// exception text, never as a partial list.
		/// </summary>
		public Result<List<T>> LerFicheiro<T>()
		{
			var nome = GetFileName<T>();
			try
			{
				// Invariant culture keeps number parsing independent of the server locale; text is
				// decoded with the system default code page.
				var config = System.Globalization.CultureInfo.InvariantCulture;
				var csvConfig = new CsvConfiguration(config)
				{
					HasHeaderRecord = ContainsHeaders,
					Encoding = Encoding.Default,
					DetectDelimiter = true,
				};
				var file = Path.Combine(Folder, nome);
				using (StreamReader reader = new StreamReader(file, Encoding.Default))
				{
					using (var csv = new CsvReader(reader, csvConfig))
					{
						// GetRecords is lazy, so ToList must run inside the using blocks before
						// the reader closes.
						return Result<List<T>>.NewOk(csv.GetRecords<T>().ToList(), "");
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, string.Format(Strings.ErroAoLerOFicheiro_0_, nome));
		
				return Result<List<T>>.Error(string.Format(Strings.ErroAoLerOFicheiro_0_, nome) + ":" + e.Message);
			}
		}
		/// <summary>
		/// Upserts by ExternalID: a row matching an existing entity updates it, otherwise a new one
		/// is made. New entities go into existentes, so a repeated ID later in the same file
		/// updates rather than inserts again. Every saved row, inserted or updated, gets its SigeID.
		/// Failing rows are reported and skipped; the loop carries on until cancellation is asked.
		/// </summary>
		protected List<SIGET> Import<T, SIGET>(List<T> listaExterna, Func<T, SIGET, Result> conversor, List<SIGET> existentes = null)
			where T : IImportItem
			where SIGET : class, SIGE.Business.Types.IExternalEntity, IEntity, new()
		{
			existentes = existentes ?? App.DB2.Query<SIGET>().ToList();
			int linha = 0;
			foreach (var item in listaExterna)
			{
				linha++;
				try
				{
					var entity = existentes.FirstOrDefault(p => p.ExternalID == item.ID);
					if (entity == null)
					{
						entity = new SIGET();
						entity.ExternalID = item.ID;

					}
					var res = conversor(item, entity);

					if (!res.Ok)
					{
						ReportError<T>( linha, res.Message);
						continue;
					}

					// Read before Save: ID 0 marks an unsaved entity, and only those are appended
					// to existentes.
					var insert = entity.ID == 0;
					var sigeRes = App.DB2.Save(entity);
					if (!sigeRes.Ok)
					{
						ReportError<T>( linha, sigeRes.Message);
						continue;
					}
					item.SigeID = sigeRes.Value;
					if(insert)
					{
						existentes.Add(entity);
					}
					// Reached only after a successful save; this is also where a cancellation
					// request surfaces.
					ReportProgress(linha, listaExterna.Count, "");
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception e)
				{
					ReportError<T>( linha, e);
				}
			}
			return existentes;
		}

		/// <summary>
		/// Returns null for any other tipo, so callers must check; versao only reaches the DCS
		/// importer.
		/// </summary>
		public static ImportarHorarios CreateInstance(ProgramaHorarios tipo, string folder, CancellationToken cancellationToken, VersaoDCS versao = VersaoDCS.DCSHorarios)
		{
			// The first literal is four backslashes, collapsed to one; double quotes are stripped.
			folder = folder.Replace("\\\\\\\\", "\\").Replace("\"", "");
			switch (tipo)
			{
				case ProgramaHorarios.DCSHorarios:
					return new DCS.ImportarDCS(folder, versao, cancellationToken);
				case ProgramaHorarios.GPUnits:
					return new GPUntis.ImportarGPUntis(folder, cancellationToken);
				default:
					return null;
			}
		}
		/// <summary>
		/// Keeps letters except 'º', lower-cased: "10º D" gives "d". With no letters the whole
		/// input is used, so "12" gives "12".
		/// </summary>
		public static String OnlyLetters(String descricao)
		{
			var descricaoTurmaGPU = "";

			for (int i = 0; i < descricao.Length; i++)
			{
				if (Char.IsLetter(descricao[i]) && descricao[i] != 'º')
					descricaoTurmaGPU += descricao[i];
			}
			if (String.IsNullOrEmpty(descricaoTurmaGPU))
				descricaoTurmaGPU = descricao;
			return descricaoTurmaGPU.ToLower();
		}

		/// <summary>
		/// Keeps digits only: "10º D" gives "10"; with none, as in "D", it returns "0".
		/// </summary>
		public static String OnlyNumbers(String descricao)
		{
			var descricaoTurmaGPU = "";

			for (int i = 0; i < descricao.Length; i++)
			{
				if (Char.IsDigit(descricao[i]))
					descricaoTurmaGPU += descricao[i];
			}
			if (String.IsNullOrEmpty(descricaoTurmaGPU))
				descricaoTurmaGPU = "0";
			return descricaoTurmaGPU;
		}
	}
}
