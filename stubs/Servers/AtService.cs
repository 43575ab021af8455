// Replacement for the tax authority's series web service (SOAP 1.1, document/literal, namespace
// http://at.gov.pt/): registarSerie and consultarSeries, for the taxpayer user and password of its data
// file. The data file (JSON) holds that user and password and the series already registered:
//   { "Utilizador": "...", "Senha": "...", "Series": [ { "serie": "...", "tipoSerie": "N", "classeDoc": "SI",
//     "tipoDoc": "FT", "codValidacaoSerie": "...", "estado": "A" } ] }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Servers
{
    public class AtService : Service
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://at.gov.pt/";

        private Data data;

        public class Data
        {
            public string Utilizador { get; set; }
            public string Senha { get; set; }
            public List<Serie> Series { get; set; } = new List<Serie>();
        }

        public class Serie
        {
            public string serie { get; set; }
            public string tipoSerie { get; set; }
            public string classeDoc { get; set; }
            public string tipoDoc { get; set; }
            public string numInicialSeq { get; set; }
            public string dataInicioPrevUtiliz { get; set; }
            public string numCertSWFatur { get; set; }
            public string meioProcessamento { get; set; }
            public string codValidacaoSerie { get; set; }
            public string estado { get; set; }
        }

        /// <summary>The series registered here (the data file's and the new ones).</summary>
        public IReadOnlyList<Serie> Series => data.Series;

        public override void Load()
        {
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(DataFile));
        }

        protected override void Handle(HttpListenerContext context)
        {
            XDocument request;
            using (var reader = new StreamReader(context.Request.InputStream))
                request = XDocument.Parse(reader.ReadToEnd());
            var token = request.Descendants().FirstOrDefault(e => e.Name.LocalName == "UsernameToken");
            // The password is compared as plain text, and nothing else in the token is checked.
            // The tax authority's services expect the password to be encrypted and sent with a
            // nonce and a creation time, so a client that sends it that way is refused here.
            if (token == null || Value(token, "Username") != data.Utilizador || Value(token, "Password") != data.Senha)
            {
                Fault(context, "Autenticação falhada: utilizador ou senha inválidos.");
                return;
            }
            var operation = request.Root.Element(Soap + "Body")?.Elements().FirstOrDefault();
            switch (operation?.Name.LocalName)
            {
                case "registarSerie":
                    Answer(context, new XElement(Ns + "registarSerieResponse", Registar(operation)));
                    break;
                case "consultarSeries":
                    Answer(context, new XElement(Ns + "consultarSeriesResponse", new XElement(Ns + "consultSeriesResp",
                        data.Series.Select(Info), Result("2001", $"{data.Series.Count} série(s)."))));
                    break;
                default:
                    Fault(context, "Operação desconhecida.");
                    break;
            }
        }

        /// <summary>Registers a new series (answer 2001 with its new validation code); one that is
        /// already registered for the same type of document is refused.</summary>
        private XElement Registar(XElement operation)
        {
            var serie = new Serie
            {
                serie = Value(operation, "serie"),
                tipoSerie = Value(operation, "tipoSerie"),
                classeDoc = Value(operation, "classeDoc"),
                tipoDoc = Value(operation, "tipoDoc"),
                numInicialSeq = Value(operation, "numInicialSeq"),
                dataInicioPrevUtiliz = Value(operation, "dataInicioPrevUtiliz"),
                numCertSWFatur = Value(operation, "numCertSWFatur"),
                meioProcessamento = Value(operation, "meioProcessamento"),
                estado = "A",
            };
            if (string.IsNullOrEmpty(serie.serie) || string.IsNullOrEmpty(serie.tipoDoc) || string.IsNullOrEmpty(serie.classeDoc))
                return new XElement(Ns + "registarSerieResp", Result("4002", "Série, classe e tipo de documento são obrigatórios."));
            var existente = data.Series.FirstOrDefault(s => s.serie == serie.serie && s.tipoDoc == serie.tipoDoc);
            if (existente != null)
                return new XElement(Ns + "registarSerieResp", Info(existente), Result("4001", $"A série {serie.serie} já se encontra registada."));
            do
                serie.codValidacaoSerie = NovoCodigo();
            while (data.Series.Any(s => s.codValidacaoSerie == serie.codValidacaoSerie));
            // A new series is kept only in memory for the life of the process and is never written
            // back to the data file, so a restart forgets it, unlike the real service, which keeps
            // its registrations.
            data.Series.Add(serie);
            return new XElement(Ns + "registarSerieResp", Info(serie), Result("2001", "Série registada com sucesso."));
        }

        private static string NovoCodigo()
        {
            const string letras = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var bytes = new byte[8];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return new string(bytes.Select(b => letras[b % letras.Length]).ToArray());
        }

        private static XElement Info(Serie s) => new XElement(Ns + "infoSerie",
            new XElement(Ns + "serie", s.serie), new XElement(Ns + "tipoSerie", s.tipoSerie), new XElement(Ns + "classeDoc", s.classeDoc),
            new XElement(Ns + "tipoDoc", s.tipoDoc), new XElement(Ns + "codValidacaoSerie", s.codValidacaoSerie), new XElement(Ns + "estado", s.estado));

        private static XElement Result(string codigo, string mensagem) =>
            new XElement(Ns + "infoResultOper", new XElement(Ns + "codResultOper", codigo), new XElement(Ns + "msgResultOper", mensagem));

        private static string Value(XElement parent, string name) => parent.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

        private static void Answer(HttpListenerContext context, XElement body) => Write(context, 200, body);

        private static void Fault(HttpListenerContext context, string message) =>
            Write(context, 500, new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", message)));

        private static void Write(HttpListenerContext context, int status, XElement body)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
