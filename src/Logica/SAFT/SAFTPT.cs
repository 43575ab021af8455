/*
 * Builds an SAF-T audit file in the Portuguese namespace, following the same path as SAFTAO.
 * Models.SAFTPT.AuditFile gathers the data, and Gerar serializes it to an in-memory XML stream
 * returned with the sales invoice count and totals. GetConsumerID works differently: it validates
 * the NIF first. It takes name and contacts from the linked utilizador or terceiro only when that
 * record's NIF matches, and otherwise builds the key from the NIF itself. Cliente and Ficheiro are
 * the plain records that both generators use. SelectPayments selects nothing here.
 */
using IntegracoesDeDados.Models.SAFTPT;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Utils;
using MicroIO.Core.Types;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.SAFT
{
    public class SAFTPT : ISAFT
    {
        private SAFT Saft;
        private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Registry appended to by GetConsumerID; a valid NIF appears in it at most once through
        /// that method.
        /// </summary>
        private List<Cliente> _clientes = new List<Cliente>();

        public SAFTPT(SAFT saft)
        {
            this.Saft = saft;
        }

        public List<Cliente> Clientes
        {
            get { return this._clientes; }
            set { this._clientes = value; }
        }

        public Result<Ficheiro> Gerar(long entidadeID, DateTime inicio, DateTime fim, bool Simplificado)
        {
            var auditFile = new Models.SAFTPT.AuditFile(Saft);
            var result = auditFile.Gerar(entidadeID, inicio, fim, Simplificado);
            // On failure nothing is serialized and an error result is returned.
            if (!result)
                return Result.Error<Ficheiro>("Erro gerar SAFT");

            // Namespace built from AuditFileVersion as in SAFTAO, but with the PT_ prefix; the
            // header must already be filled.
            var xmlSerializer = new XmlSerializer(typeof(AuditFile), "urn:OECD:StandardAuditFile-Tax:PT_" + auditFile.Header.AuditFileVersion);
            var stream = new System.IO.MemoryStream();
            var xmlWriter = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.GetEncoding(1252)) { Formatting = System.Xml.Formatting.Indented };
            xmlSerializer.Serialize(xmlWriter, auditFile);
            var ficheiro = new Ficheiro
            {
                Stream = stream,
                NumeroDocumento = auditFile.SourceDocuments.SalesInvoices.NumberOfEntries,
                TotaDebito = auditFile.SourceDocuments.SalesInvoices.TotalDebit,
                TotalCredito = auditFile.SourceDocuments.SalesInvoices.TotalCredit
            };
            return Result.NewOk(ficheiro);
        }


        public string GetConsumerID(string nif, long? utilizadorID, long? terceiroID, string Nome, string Morada, string Localidade, string CodigoPostal, string CodigoPostalExtencao)
        {
            // Every NIF that fails Validation.ValidateNIF maps to one shared customer with NIF
            // 999999990 and key T999999990. It is created on first use with only Chave, NIF and
            // Nome set.
            if (!Validation.ValidateNIF(nif))//Erro de NIF
            {
                var obj1 = GetByNIF("999999990");
                if (obj1 != null)
                    return obj1.Chave;
                else
                {
                    var aux = new Cliente()
                    {
                        Chave = "T999999990",
                        NIF = "999999990",
                        Nome = "Consumidor Final"
                    };
                    _clientes.Add(aux);
                    return aux.Chave;
                }
            }

            // A valid NIF seen before returns its existing key, so the first call fixes that
            // customer's name and address.
            var obj = GetByNIF(nif);
            if (obj != null)
                return obj.Chave;

            long userid = 0;
            // A null utilizadorID compares as false, so the terceiro branch runs.
            bool utilizador = utilizadorID > 0;

            var cliente = new Cliente();
            cliente.NIF = nif;
            cliente.Utilizador = utilizador;

            if (utilizador)
            {
                var user = DOUtilizador.GetById(utilizadorID.GetValueOrDefault());
                // The user record is used only when its NContribuinte equals the document's NIF;
                // the key is then "U" plus the user ID, such as "U12".
                if (user != null && user.NContribuinte == nif)
                {
                    cliente.Chave = string.Format("U{0}", user.ID);
                    cliente.ID = user.ID;
                    cliente.Nome = user.Nome;
                    cliente.TelCasa = user.TelCasa;
                    cliente.Email = user.Email;

                    userid = user.ID;
                }
            }
            else
            {
                var ter = DOTerceiro.GetTerceiro(terceiroID.GetValueOrDefault());
                // Same check for a terceiro: when its NIF matches, the key is "T" plus the
                // terceiro ID.
                if (ter != null && ter.NIF == nif)
                {
                    cliente.Chave = string.Format("T{0}", ter.ID);
                    cliente.ID = ter.ID;
                    cliente.Nome = ter.Nome;
                    cliente.TelCasa = ter.Telefone;
                    cliente.Email = ter.email;

                    userid = ter.ID;
                }
            }

            // With no matching record, the key falls back to the type letter, "N" and the NIF,
            // such as "TN123456789". The name becomes Nome or "Consumidor Final", ID stays 0 and
            // the contacts stay null.
            if (string.IsNullOrEmpty(cliente.Chave))
            {
                cliente.Chave = (utilizador ? "U" : "T") + "N" + nif;
                cliente.Nome = string.IsNullOrEmpty(Nome) ? "Consumidor Final" : Nome;
            }

            // Address fields are copied as passed, without the length caps SAFTAO applies.
            cliente.Morada = Morada;
            cliente.Localidade = Localidade;
            cliente.CodigoPostal = CodigoPostal;
            cliente.CodigoPostalExtencao = CodigoPostalExtencao;

            _clientes.Add(cliente);
            return cliente.Chave;
        }


        private bool ExisteUser(bool utilizador, long userid)
        {
            return _clientes.Exists(o => o.ID == userid && o.Utilizador == utilizador);
        }

        /// <summary>
        /// Returns the first Cliente whose NIF is exactly equal, or null.
        /// </summary>
        private Cliente GetByNIF(string nif)
        {
            return _clientes.Find(o => o.NIF == nif);
        }

        private List<DODocumento> SelectForSAFT(long entidadeID, DateTime di, DateTime df, List<int> tipos)
        {
            // Same query as in SAFTAO: status 30 or 50, and Data from midnight of di up to but
            // excluding the midnight after df, ordered by series, number, date and ID.
            BaseQuery<DODocumento> query = App.DB2.Query<DODocumento>()
                .Where("Status in (30,50) AND  Data >= @DataInicio AND Data < @DataFim")
                .Parameters(new { DataInicio = di.Date, DataFim = df.AddDays(1).Date })
                .InParams("TipoDocumentoTipo", tipos.ToArray())
                .OrderBy("refTipoDocumentoSerie", "num", "Data", "DocumentoID");

            // An entidadeID of 0 selects documents of all entities.
            if (entidadeID != 0)
            {
                query.Where("tblDocumento.refEntidade=@EntidadeID").Parameters(new { EntidadeID = entidadeID });
            }
            var data = query.ToList();
            // Series are matched in memory; an unmatched series ID leaves TipoDocumentoSerie null.
            var series = App.DB2.Query<DOTipoDocumentoSerie>().ToList();
            data.ForEach(o => o.TipoDocumentoSerie = series.Find(s => s.ID == o.refTipoDocumentoSerie));
            return data;
        }

        /// <summary>
        /// This list includes 3 and omits -2, unlike the AO list.
        /// </summary>
        public List<DODocumento> SelectSalesInvoices(long entidadeID, DateTime di, DateTime df)
        {
            //1 - Artograma
            //2 - Fatura
            //3 - Fatura recibo
            //5 - Nota de Credito
            //6 - Recibo
            //7 - Nota de entrega
            //8 - Venda a dinheiro
            return SelectForSAFT(entidadeID, di, df, new List<int>() { 1, -1, 2, 5, -5, 7, 8, 3 });
        }

        public List<DODocumento> SelectWorkingDocuments(long entidadeID, DateTime di, DateTime df)
        {
            //38 - Orçamento
            return SelectForSAFT(entidadeID, di, df, new List<int>() { 38 });
        }

        /// <summary>
        /// Returns a new empty list, so no payment documents are selected for this format.
        /// </summary>
        public List<DODocumento> SelectPayments(long entidadeID, DateTime di, DateTime df)
        {
            return new List<DODocumento>();
        }

    }
    /// <summary>
    /// Customer record held in the generators' registries and identified by Chave; Utilizador tells
    /// whether ID refers to a utilizador or a terceiro.
    /// </summary>
    public class Cliente
    {
        public string Chave { get; set; }
        public string NIF { get; set; }
        public long ID { get; set; }
        public bool Utilizador { get; set; }
        public string Nome { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodigoPostal { get; set; }
        public string CodigoPostalExtencao { get; set; }
        public string TelCasa { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Result of Gerar: the serialized XML in Stream, plus the sales invoice entry count and the
    /// debit and credit totals.
    /// </summary>
    public class Ficheiro
    {
        public System.IO.Stream Stream { get; set; }
        public string NumeroDocumento { get; set; }
        public decimal TotalCredito { get; set; }
        public decimal TotaDebito { get; set; }
    }
}
