// Replacement of the Medidata revenue web service (.asmx, SOAP 1.1; every call but the sign-in takes
// and answers a DataSet). From its data file it takes the users and their passwords, the revenue
// types, the revenue classes and the payment types; it issues session credentials, numbers revenue documents (per year) and keeps their lines,
// checks a document's line count and total, numbers receipts and keeps the revenue lines they pay.
// A bad credential or a failed check is answered, as the service does, by a table named ERROS.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Servers
{
    public class MedidataService : Service
    {
        private const string Ns = "http://tempuri.org/";
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        private Dictionary<string, string> utilizadores;
        private Dictionary<string, string> tiposPagamento;
        private List<string> tiposReceita;
        private List<string> classificacoes;
        private readonly HashSet<string> credenciais = new HashSet<string>();
        private readonly List<Receita> receitas = new List<Receita>();
        private readonly List<Recebimento> recebimentos = new List<Recebimento>();
        private int transacoes;

        private class Receita
        {
            public string Ano, Tipo;
            public int Numero;
            public bool Conferida;
            public List<Linha> Linhas = new List<Linha>();
        }

        private class Linha
        {
            public string Numero, ClassRec;
            public decimal ValorTot, Pago;
        }

        private class Recebimento
        {
            public string AnoRec, TipoPag;
            public int NumeroRec;
            public decimal Valor;
        }

        private class Dados
        {
            public Dictionary<string, string> Utilizadores = new Dictionary<string, string>();
            public Dictionary<string, string> TiposPagamento = new Dictionary<string, string>();
            public List<string> TiposReceita = new List<string>();
            public List<string> Classificacoes = new List<string>();
        }

        /// <summary>Reads {"Utilizadores": {user: password}, "TiposReceita": [code], "Classificacoes": [revenue class],
        /// "TiposPagamento": {code: description}}.</summary>
        public override void Load()
        {
            var dados = JsonConvert.DeserializeObject<Dados>(File.ReadAllText(DataFile));
            utilizadores = dados.Utilizadores;
            tiposPagamento = dados.TiposPagamento;
            tiposReceita = dados.TiposReceita;
            classificacoes = dados.Classificacoes;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var call = XDocument.Load(context.Request.InputStream).Root.Element(XName.Get("Body", SoapNs)).Elements().First();
            var metodo = call.Name.LocalName;
            string Arg(string name) => (string)call.Element(XName.Get(name, Ns));

            context.Response.ContentType = "text/xml; charset=utf-8";
            using (var writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNs);
                writer.WriteStartElement("soap", "Body", SoapNs);
                writer.WriteStartElement(metodo + "Response", Ns);
                if (metodo == "GetCredencial")
                {
                    var ok = utilizadores.TryGetValue(Arg("utilizador") ?? "", out var password) && password == Arg("password");
                    var credencial = ok ? Guid.NewGuid().ToString("N") : "";
                    if (ok)
                        credenciais.Add(credencial);
                    writer.WriteStartElement("GetCredencialResult", Ns);
                    writer.WriteElementString("credencial", Ns, credencial);
                    writer.WriteElementString("status", Ns, ok ? "0" : "-1");
                    writer.WriteEndElement();
                }
                else
                {
                    DataSet resposta;
                    if (!credenciais.Contains(Arg("credencial") ?? ""))
                        resposta = Erro("Credencial inválida");
                    else if (metodo == "TiposPagamento")
                        resposta = Tabela("TiposPagamento", tiposPagamento.Select(t => new[] { ("Codigo", t.Key), ("Descricao", t.Value) }).ToArray());
                    else
                    {
                        var dados = (DataSet)Serializer("dados").Deserialize(call.Element(XName.Get("dados", Ns)).CreateReader());
                        var linha = dados.Tables[0].Rows[0];
                        string Campo(string name) => dados.Tables[0].Columns.Contains(name) ? Convert.ToString(linha[name], CultureInfo.InvariantCulture) : "";
                        resposta = Responder(metodo, Campo);
                    }
                    Serializer(metodo + "Result").Serialize(writer, resposta);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private DataSet Responder(string metodo, Func<string, string> campo)
        {
            switch (metodo)
            {
                case "CriaCabDocReceita":
                    {
                        if (!Data(campo("Data"), out var data))
                            return Erro("Data inválida");
                        if (!tiposReceita.Contains(campo("TipoRec")))
                            return Erro("Tipo de receita inexistente");
                        if (campo("UnidOrg") == "" || campo("TipoReg") == "")
                            return Erro("Unidade orgânica e tipo de registo são obrigatórios");
                        var ano = data.Year.ToString(CultureInfo.InvariantCulture);
                        var receita = new Receita { Ano = ano, Tipo = campo("TipoReg"), Numero = receitas.Count(r => r.Ano == ano) + 1 };
                        receitas.Add(receita);
                        return Tabela("Table1", new[] { ("status", "0"), ("idtrans", Transacao()), ("data", Hoje()), ("Ano", receita.Ano), ("Numero", receita.Numero.ToString(CultureInfo.InvariantCulture)), ("Tipo", receita.Tipo) });
                    }
                case "CriaLinhaDocReceita":
                    {
                        var receita = receitas.FirstOrDefault(r => r.Ano == campo("Ano") && r.Numero.ToString(CultureInfo.InvariantCulture) == campo("Numero") && r.Tipo == campo("Tipo"));
                        if (receita == null)
                            return Erro("Documento de receita inexistente");
                        if (receita.Conferida)
                            return Erro("Documento de receita já conferido");
                        if (!classificacoes.Contains(campo("ClassRec")))
                            return Erro("Classificação da receita inexistente");
                        if (!Valor(campo("ValorLin"), out var lin) || !Valor(campo("ValorIva"), out var iva) || !Valor(campo("ValorTot"), out var tot) || lin + iva != tot)
                            return Erro("Valores da linha inválidos");
                        receita.Linhas.Add(new Linha { Numero = campo("Linha"), ClassRec = campo("ClassRec"), ValorTot = tot });
                        return Tabela("Table1", new[] { ("status", "0"), ("idtrans", Transacao()) });
                    }
                case "ConferirDocReceita":
                    {
                        var receita = receitas.FirstOrDefault(r => r.Ano == campo("Ano") && r.Numero.ToString(CultureInfo.InvariantCulture) == campo("Numero") && r.Tipo == campo("Tipo"));
                        if (receita == null)
                            return Erro("Documento de receita inexistente");
                        if (campo("NumLin") != receita.Linhas.Count.ToString(CultureInfo.InvariantCulture))
                            return Erro("Número de linhas não confere");
                        if (!Valor(campo("ValorTot"), out var total) || total != receita.Linhas.Sum(l => l.ValorTot))
                            return Erro("Valor total não confere");
                        receita.Conferida = true;
                        return Tabela("Table1", new[] { ("idtrans", Transacao()), ("status", "0"), ("data", Hoje()) });
                    }
                case "CriaCabDocRecebimento":
                    {
                        if (!Data(campo("Data"), out var data))
                            return Erro("Data inválida");
                        if (!tiposPagamento.ContainsKey(campo("TipoPag")))
                            return Erro("Tipo de pagamento inexistente");
                        var ano = data.Year.ToString(CultureInfo.InvariantCulture);
                        var recebimento = new Recebimento { AnoRec = ano, TipoPag = campo("TipoPag"), NumeroRec = recebimentos.Count(r => r.AnoRec == ano) + 1 };
                        recebimentos.Add(recebimento);
                        return Tabela("Table1", new[] { ("idtrans", Transacao()), ("status", "0"), ("data", Hoje()), ("AnoRec", ano), ("NumeroRec", recebimento.NumeroRec.ToString(CultureInfo.InvariantCulture)) });
                    }
                case "CriaLinhaDocRecebimento":
                    {
                        var recebimento = recebimentos.FirstOrDefault(r => r.AnoRec == campo("AnoRec") && r.NumeroRec.ToString(CultureInfo.InvariantCulture) == campo("NumeroRec"));
                        if (recebimento == null)
                            return Erro("Recebimento inexistente");
                        var receita = receitas.FirstOrDefault(r => r.Ano == campo("Ano") && r.Numero.ToString(CultureInfo.InvariantCulture) == campo("Numero") && r.Tipo == campo("Tipo"));
                        if (receita == null || !receita.Conferida)
                            return Erro("Documento de receita inexistente ou não conferido");
                        var linha = receita.Linhas.FirstOrDefault(l => l.Numero == campo("Linha"));
                        if (linha == null)
                            return Erro("Linha de receita inexistente");
                        if (!Valor(campo("ValorTot"), out var valor) || valor <= 0 || valor > linha.ValorTot - linha.Pago)
                            return Erro("Valor superior ao valor em dívida");
                        linha.Pago += valor;
                        recebimento.Valor += valor;
                        return Tabela("Table1", new[] { ("status", "0"), ("idtrans", Transacao()) });
                    }
                default:
                    return Erro("Método desconhecido: " + metodo);
            }
        }

        private static XmlSerializer Serializer(string element) => new XmlSerializer(typeof(DataSet), new XmlRootAttribute(element) { Namespace = Ns });

        /// <summary>Dates come as yyyy/MM/dd.</summary>
        private static bool Data(string texto, out DateTime data) => DateTime.TryParseExact(texto, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out data);

        /// <summary>Amounts come as text with a decimal comma (or point).</summary>
        private static bool Valor(string texto, out decimal valor) =>
            decimal.TryParse(texto.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out valor);

        private string Transacao() => (++transacoes).ToString(CultureInfo.InvariantCulture);

        private static string Hoje() => DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

        private static DataSet Erro(string mensagem) => Tabela("ERROS", new[] { ("Erro", mensagem) });

        /// <summary>A data set of one table whose rows hold the given (column, text) pairs.</summary>
        private static DataSet Tabela(string nome, params (string Coluna, string Valor)[][] linhas)
        {
            var tabela = new DataTable(nome);
            foreach (var coluna in linhas.SelectMany(l => l).Select(c => c.Coluna).Distinct())
                tabela.Columns.Add(coluna, typeof(string));
            foreach (var linha in linhas)
                tabela.Rows.Add(linha.Select(c => (object)c.Valor).ToArray());
            var dados = new DataSet();
            dados.Tables.Add(tabela);
            return dados;
        }
    }
}
