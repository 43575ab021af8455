// Replacement for the ministry's E360 student registry (SOAP 1.1, document/literal): its two
// operations, ListarCodigosAlunos (POST .../listStudentCodes) and DetalheDadosAluno
// (POST .../studentDetails), answered from the data file (JSON):
//   { "Utilizador": "...", "Password": "...", "CodigoAgrupamento": 152000,
//     "Alunos": [ { "AnoLetivo": "2024/2025", "DadosPessoais": { ... },
//                   "PercursosEscolares": [ { "Escola": { "CodigoEscola": "340001" }, ..., "Turmas": [ ... ] } ] } ] }
// DadosPessoais and PercursosEscolares are written back as the service's elements of the same names
// (an array as repeated elements). Each request must carry the Basic credentials of the file and
// the same user in its InputHeader; the school group must be the file's.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class E360Service : Service
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Header = "http://www.novabase.pt/Caravela/Oracle/Header";
        private static readonly XNamespace Lista = "http://dgeec.min.edu.pt/E360/ListarCodigosAlunos";
        private static readonly XNamespace Detalhe = "http://dgeec.min.edu.pt/E360/DetalheDadosAluno";

        private JObject data;

        public override void Load() => data = JObject.Parse(File.ReadAllText(DataFile));

        protected override void Handle(HttpListenerContext context)
        {
            var utilizador = (string)data["Utilizador"];
            var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(utilizador + ":" + (string)data["Password"]));
            if (context.Request.Headers["Authorization"] != basic)
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"E360\"");
                return;
            }
            var pedido = XDocument.Load(context.Request.InputStream);
            XElement resposta;
            if ((string)pedido.Descendants(Header + "username").FirstOrDefault() != utilizador)
                resposta = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Utilizador do cabeçalho inválido"));
            else if (context.Request.Url.AbsolutePath.EndsWith("/listStudentCodes"))
                resposta = ListarCodigosAlunos(pedido.Descendants(Lista + "DadosPesquisa").FirstOrDefault());
            else if (context.Request.Url.AbsolutePath.EndsWith("/studentDetails"))
                resposta = DetalheDadosAluno(pedido.Descendants(Detalhe + "DetalheDadosAluno").FirstOrDefault());
            else
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.StatusCode = resposta.Name == Soap + "Fault" ? 500 : 200;
            context.Response.ContentType = "text/xml; charset=utf-8";
            var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", resposta)));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The unique numbers of the school year's students with a path in the school.</summary>
        private XElement ListarCodigosAlunos(XElement pesquisa)
        {
            var erro = Verificar(pesquisa, Lista);
            if (erro != null)
                return new XElement(Lista + "ListarCodigosAlunosResponse", Resultado(Lista, erro));
            var escola = (string)pesquisa.Element(Lista + "CodigoEscola");
            var alunos = Alunos((string)pesquisa.Element(Lista + "AnoLetivo"))
                .Where(a => a["PercursosEscolares"].Any(p => (string)p["Escola"]?["CodigoEscola"] == escola));
            return new XElement(Lista + "ListarCodigosAlunosResponse", Resultado(Lista, null),
                new XElement(Lista + "NumerosUnicosAlunos", alunos.Select(a => new XElement(Lista + "NumeroUnicoAluno", (string)a["DadosPessoais"]["NumeroUnicoAluno"]))));
        }

        /// <summary>The student's personal data and school paths in the school year.</summary>
        private XElement DetalheDadosAluno(XElement pedido)
        {
            var erro = Verificar(pedido, Detalhe);
            var numero = (string)pedido?.Element(Detalhe + "NumeroUnicoAluno");
            var aluno = erro != null ? null : Alunos((string)pedido.Element(Detalhe + "AnoLetivo")).FirstOrDefault(a => (string)a["DadosPessoais"]["NumeroUnicoAluno"] == numero);
            if (aluno == null)
                return new XElement(Detalhe + "DetalheDadosAlunoResponse", Resultado(Detalhe, erro ?? "Aluno não encontrado: " + numero));
            return new XElement(Detalhe + "DetalheDadosAlunoResponse", Resultado(Detalhe, null),
                new XElement(Detalhe + "DadosAluno", Elementos("DadosPessoais", aluno["DadosPessoais"]), Elementos("PercursosEscolares", aluno["PercursosEscolares"])));
        }

        /// <summary>Why the request is refused (no search data, another school group), or null.</summary>
        private string Verificar(XElement pedido, XNamespace ns)
        {
            if (pedido == null)
                return "Pedido sem dados de pesquisa";
            if ((string)pedido.Element(ns + "CodigoAgrupamento") != (string)data["CodigoAgrupamento"])
                return "Agrupamento não autorizado: " + (string)pedido.Element(ns + "CodigoAgrupamento");
            return null;
        }

        private JToken[] Alunos(string anoLetivo) => data["Alunos"].Where(a => (string)a["AnoLetivo"] == anoLetivo).ToArray();

        private static XElement Resultado(XNamespace ns, string erro) =>
            new XElement(ns + "ResultadoOperacao", new XElement(ns + "EstadoOperacao", erro == null ? "Sucesso" : "Erro"),
                erro == null ? null : new XElement(ns + "CodigoErro", "1"), erro == null ? null : new XElement(ns + "MensagemErro", erro));

        /// <summary>A JSON value as the service's element(s): an object's properties as child elements,
        /// an array as one element per item.</summary>
        private static object Elementos(string nome, JToken valor)
        {
            switch (valor?.Type)
            {
                case null:
                case JTokenType.Null:
                    return null;
                case JTokenType.Array:
                    return valor.Select(item => Elementos(nome, item)).ToArray();
                case JTokenType.Object:
                    return new XElement(Detalhe + nome, ((JObject)valor).Properties().Select(p => Elementos(p.Name, p.Value)));
                default:
                    return new XElement(Detalhe + nome, (string)valor);
            }
        }
    }
}
