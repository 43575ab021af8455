/*
 * Builds an SAF-T audit file in the Angolan namespace and keeps a customer registry for that run.
 * Gerar hands the data gathering to Models.SAFTAO.AuditFile, serializes the result to an in-memory
 * XML stream and reports the sales invoice count and totals. GetConsumerID returns a customer key.
 * The first time a NIF is seen it adds a Cliente to the shared _clientes list, so later calls with
 * that NIF reuse the key. The Select methods query documents with status 30 or 50 of given type
 * codes in a date range and attach each document's series.
 */
using IntegracoesDeDados.Models.SAFTAO;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.SAFT
{
    public class SAFTAO : ISAFT
    {
        private SAFT Saft;

        /// <summary>
        /// Customer registry shared by every GetConsumerID call on this instance. Lookups by NIF
        /// and by ID scan it in order.
        /// </summary>
        private List<Cliente> _clientes = new List<Cliente>();

        public SAFTAO(SAFT saft)
        {
            this.Saft = saft;
        }

        public List<Cliente> Clientes
        {
            get { return this._clientes; }
            // Replacing the list also replaces what GetByNIF and ExisteUser search, so keys issued
            // earlier are no longer found.
            set { this._clientes = value; }
        }

        public Result<Ficheiro> Gerar(long entidadeID, DateTime inicio, DateTime fim, bool Simplificado)
        {
            var auditFile = new Models.SAFTAO.AuditFile(Saft);
            var result = auditFile.Gerar(entidadeID, inicio, fim, Simplificado);
            // If the audit model reports failure, nothing is serialized and an error result is
            // returned.
            if (!result)
                return Result.Error<Ficheiro>("Erro gerar SAFT");
            // The default namespace carries the header's AuditFileVersion, so auditFile.Gerar must
            // have filled the header first; a version v gives
            // "urn:OECD:StandardAuditFile-Tax:AO_v".
            var xmlSerializer = new XmlSerializer(typeof(AuditFile), "urn:OECD:StandardAuditFile-Tax:AO_" + auditFile.Header.AuditFileVersion);

            var stream = new System.IO.MemoryStream();
            // Output is indented and encoded with code page 1252. The MemoryStream stays open and
            // goes to the caller inside Ficheiro.
            var xmlWriter = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.GetEncoding(1252)) { Formatting = System.Xml.Formatting.Indented };
            xmlSerializer.Serialize(xmlWriter, auditFile);
            // Only the SalesInvoices section feeds the summary; working documents and payments are
            // not counted in it.
            var ficheiro = new Ficheiro
            {
                Stream = stream,
                NumeroDocumento = auditFile.SourceDocuments.SalesInvoices.NumberOfEntries,
                TotaDebito = auditFile.SourceDocuments.SalesInvoices.TotalDebit,
                TotalCredito = auditFile.SourceDocuments.SalesInvoices.TotalCredit
            };
            return Result.NewOk(ficheiro);
        }

        /// <summary>
        /// Localidade, CodigoPostal and CodigoPostalExtencao must not be null, because their Length
        /// is read before any check.
        /// </summary>
        public string GetConsumerID(string nif, long? utilizadorID, long? terceiroID, string Nome, string Morada, string Localidade, string CodigoPostal, string CodigoPostalExtencao)
        {
            string result = "";
            // Caps Localidade at 49 characters and both postal code parts at 4; a 6-character
            // CodigoPostal keeps its first 4.
            if (Localidade.Length > 49)Localidade = Localidade.Substring(0, 49);
            if (CodigoPostalExtencao.Length > 4) CodigoPostalExtencao = CodigoPostalExtencao.Substring(0, 4);
            if (CodigoPostal.Length > 4) CodigoPostal = CodigoPostal.Substring(0, 4);

            // An empty NIF or this fixed NIF is replaced by the placeholder NIF. AddClienteFinal
            // creates the single shared record for it on first use, and the lookup below then
            // returns the key "Consumidor final".
            if (nif == "999999990" || string.IsNullOrEmpty(nif))
            {
                nif = "XXXXXXXXXXX";
                if(GetByNIF(nif) == null)
                    AddClienteFinal();
            }

            Cliente res = GetByNIF(nif);
            if (res != null)
                return res.Chave;

            long userid;
            string telefone = "";
            string email = "";

            // A null utilizadorID compares as false, so the customer is treated as a terceiro,
            // with terceiroID (or 0 if null) as the ID.
            bool utilizador = utilizadorID > 0;
            if (utilizador)
            {
                userid = utilizadorID.GetValueOrDefault();
                var user = DOUtilizador.GetById(userid);
                if (user != null)
                {
                    telefone = user.TelCasa;
                    email = user.Email;
                }
            }
            else {
                userid = terceiroID.GetValueOrDefault();
                var ter = DOTerceiro.GetTerceiro(userid);
                if(ter != null)
                {
                    telefone = ter.Telefone;
                    email = ter.email;
                }
            }

            if (utilizador)
                result = "U";
            else
                result = "T";

            var sb = new StringBuilder();
            var c = new Cliente();

            // The first customer registered for an ID and type gets a key like "U12". A later one
            // with the same ID and type but another NIF gets the type letter, "N" and the NIF
            // instead, such as "UN123456789".
            if (!ExisteUser(utilizador, userid))
            {
                sb.Append(result).Append(userid.ToString());
            }
            else
            {
                sb.Append(result).Append("N").Append(nif);
            }


            c.Chave = sb.ToString();
            c.NIF = nif;
            c.ID = userid;
            c.Utilizador = utilizador;

            if(string.IsNullOrEmpty(Nome))
                c.Nome = "Consumidor Final";
            else
                c.Nome = Nome;

            c.Morada = Morada;
            c.Localidade = Localidade;
            c.CodigoPostal = CodigoPostal;
            c.CodigoPostalExtencao = CodigoPostalExtencao;

            c.TelCasa = telefone;
            c.Email = email;

            // Reached only after the NIF lookup failed, so this method adds at most one Cliente
            // per NIF.
            _clientes.Add(c);

            return c.Chave;
        }

        /// <summary>
        /// Its ID stays 0 and Utilizador false, the defaults of a new Cliente.
        /// </summary>
        private void AddClienteFinal()
        {
            Cliente c = new Cliente();
            c.Chave = "Consumidor final";
            c.NIF = "XXXXXXXXXXX";
            c.Nome = "Consumidor Final";
            c.Morada = "Desconhecido";
            c.Localidade = "Desconhecido";
            c.CodigoPostal = "";
            c.TelCasa = "";
            c.Email = "";
            _clientes.Add(c);
        }

        /// <summary>
        /// True when a Cliente with this ID and the same utilizador flag is registered, whatever
        /// its NIF.
        /// </summary>
        private bool ExisteUser(bool utilizador, long userid)
        {
            return _clientes.Exists(o => o.ID == userid && o.Utilizador == utilizador);
        }

        private Cliente GetByNIF(string nif)
        {
            return _clientes.Find(o => o.NIF == nif);
        }

        /// <summary>
        /// Keeps documents whose TipoDocumentoTipo is in tipos and whose Data falls from midnight
        /// of di up to, but not including, the midnight after df. Any time on df therefore still
        /// counts.
        /// </summary>
        private List<DODocumento> SelectForSAFT(long entidadeID, DateTime di, DateTime df, List<int> tipos)
        {
            BaseQuery<DODocumento> query = App.DB2.Query<DODocumento>()
                .Where("Status in (30,50) AND  Data >= @DataInicio AND Data < @DataFim")
                .Parameters(new { DataInicio = di.Date, DataFim = df.AddDays(1).Date })
                .InParams("TipoDocumentoTipo", tipos.ToArray())
                .OrderBy("refTipoDocumentoSerie", "num", "Data", "DocumentoID");

            // An entidadeID of 0 leaves the entity filter off, so documents of all entities are
            // selected.
            if (entidadeID != 0)
            {
                query.Where("tblDocumento.refEntidade=@EntidadeID").Parameters(new { EntidadeID = entidadeID });
            }
            var data = query.ToList();
            // All series are loaded once and matched in memory; a document whose series ID has no
            // match gets a null TipoDocumentoSerie.
            var series = App.DB2.Query<DOTipoDocumentoSerie>().ToList();
            data.ForEach(o => o.TipoDocumentoSerie = series.Find(s => s.ID == o.refTipoDocumentoSerie));
            return data;
        }

        /// <summary>
        /// This list includes -2 and leaves out 3, unlike the PT list.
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
            return SelectForSAFT(entidadeID, di, df, new List<int>() { 1, -1, 2, -2, 5, -5, 7, 8 });
        }

        public List<DODocumento> SelectWorkingDocuments(long entidadeID, DateTime di, DateTime df)
        {
            //38 - Orçamento
            return SelectForSAFT(entidadeID, di, df, new List<int>() { 38 });
        }

        /// <summary>
        /// Payments are documents of type 6 and -6.
        /// </summary>
        public List<DODocumento> SelectPayments(long entidadeID, DateTime di, DateTime df)
        {
            //6 - Recibo
            List<int> tipos = new List<int>() { 6, -6 };
            return SelectForSAFT(entidadeID, di, df, tipos);
        }
    }
}
