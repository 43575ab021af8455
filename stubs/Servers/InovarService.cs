// Replacement for the Inovar REST API (…/api/sigeweb/) as the plug-in calls it: it checks the ApiKey
// and NIF headers against the data file and answers classes, escalões, users, timetables and photos
// from it, filtered by the school year, class, user, date and flags in the path.
// Data file (JSON):
//   { "ApiKey": "...", "NIF": "...",
//     "Turmas":      [ { "ExternalID", "Nome", "Ano", "Regime", "Ciclo", "DiretorTurma", "Estabelecimento",
//                        "NomeEstabelecimento", "AbrevEstabelecimento", "AnoLetivo" } ],
//     "Escaloes":    [ { "IdEscalaoSIGE", "Nome" } ],
//     "Utilizadores":[ { user fields as the API sends them, "TipoUtilizador": "Aluno|Professor|Funcionario",
//                        "AnoLetivo", "Turmas": [ class ExternalIDs ], "Foto": base64 or absent } ],
//     "Horarios":    [ { "UtilizadorExternalID", "AnoLetivo", "DataInicio", "DataFim",
//                        "CelulaHorario": [ { "ExternalID", "HoraInicio", "HoraTermo", "Dia", "Sala", "Disciplina",
//                                             "ProfessorExternalID", "Tipo": "Aula|Actividades|Apoios", "Descricao" } ] } ] }
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class InovarService : Service
    {
        private const string Raiz = "/api/sigeweb/";
        private JObject data;

        public override void Load()
        {
            data = JObject.Parse(File.ReadAllText(DataFile));
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Headers["ApiKey"] != (string)data["ApiKey"] || request.Headers["NIF"] != (string)data["NIF"])
            {
                context.Response.StatusCode = 401;
                return;
            }
            var path = request.Url.AbsolutePath;
            if (!path.StartsWith(Raiz, StringComparison.OrdinalIgnoreCase) || request.HttpMethod != "GET")
            {
                context.Response.StatusCode = 404;
                return;
            }
            var p = path.Substring(Raiz.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            var rota = p[0].ToLowerInvariant() + (p.Length > 1 && p[1].Equals("V2", StringComparison.OrdinalIgnoreCase) ? "/v2" : "");
            var args = p.Skip(rota.Contains("/") ? 2 : 1).ToArray();

            if (rota == "fotos" && args.Length == 2)
            {
                Foto(context, args[0], args[1]);
                return;
            }
            var resposta = Responder(rota, p.Length > 1 ? p[1].ToLowerInvariant() : "", args);
            if (resposta == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            resposta["Response"] = true;
            resposta["Message"] = "";
            var body = Encoding.UTF8.GetBytes(new JObject { ["Result"] = resposta }.ToString(Formatting.None));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private JObject Responder(string rota, string sub, string[] a)
        {
            switch (rota)
            {
                case "turmas" when a.Length == 1:
                    return new JObject { ["Turmas"] = new JArray(Turmas(Ano(a[0]))) };
                case "escaloes" when a.Length == 1:
                    Ano(a[0]);
                    return new JObject { ["Escalao"] = data["Escaloes"] ?? new JArray() };
                case "utilizadoresalunos/v2" when a.Length == 2:
                    return Utilizadores(Ano(a[0]), u => Tipo(u) == "Aluno" && (string)u["ExternalID"] == a[1]);
                case "utilizadoresalunosdaturma/v2" when a.Length == 2:
                    return Utilizadores(Ano(a[0]), u => Tipo(u) == "Aluno" && TurmasDe(u).Contains(a[1]));
                case "utilizadoresdocentesfuncionarios" when a.Length == 2:
                    Ano(a[1]);
                    return Utilizadores(Ano(a[0]), u => Tipo(u) == "Professor" || Tipo(u) == "Funcionario");
                case "utilizadoresdocentesfuncionarios" when a.Length == 4 && (a[3] == "P" || a[3] == "F"):
                    Ano(a[1]);
                    return Utilizadores(Ano(a[0]), u => Tipo(u) == (a[3] == "P" ? "Professor" : "Funcionario") && (string)u["ExternalID"] == a[2]);
                case "horarios" when sub == "turma" && a.Length == 6:
                    {
                        var ano = Ano(a[1]);
                        var alunos = Lista("Utilizadores").Where(u => Tipo(u) == "Aluno" && (int)u["AnoLetivo"] == ano && TurmasDe(u).Contains(a[2])).Select(u => (string)u["ExternalID"]).ToList();
                        return Horarios(ano, alunos.Contains, Data(a[3]), Flag(a[4]), Flag(a[5]));
                    }
                case "horarios" when sub == "aluno" && a.Length == 8:
                    Flag(a[4]);
                    Flag(a[5]);
                    return Horarios(Ano(a[1]), ext => ext == a[2], Data(a[3]), Flag(a[6]), Flag(a[7]));
                default:
                    return null;
            }
        }

        private JObject Utilizadores(int ano, Func<JObject, bool> filtro) =>
            new JObject
            {
                ["Utilizadores"] = new JArray(Lista("Utilizadores").Where(u => (int)u["AnoLetivo"] == ano && filtro(u)).Select(u =>
                {
                    var copia = (JObject)u.DeepClone();
                    copia.Remove("Foto");
                    copia["Turmas"] = new JArray(Turmas(ano).Where(t => TurmasDe(u).Contains((string)t["ExternalID"])));
                    return copia;
                }))
            };

        /// <summary>The timetables of the year's users that pass the filter, valid on that date, with
        /// only the cells of the kinds asked for (lessons always; activities and support on request).</summary>
        private JObject Horarios(int ano, Func<string, bool> utilizador, DateTime data, bool atividades, bool apoios) =>
            new JObject
            {
                ["Horarios"] = new JArray(Lista("Horarios")
                    .Where(h => (int)h["AnoLetivo"] == ano && utilizador((string)h["UtilizadorExternalID"])
                        && (h["DataInicio"] == null || (DateTime)h["DataInicio"] <= data) && (h["DataFim"] == null || data <= (DateTime)h["DataFim"]))
                    .Select(h =>
                    {
                        var copia = (JObject)h.DeepClone();
                        copia.Remove("DataInicio");
                        copia.Remove("DataFim");
                        copia["CelulaHorario"] = new JArray(((JArray)h["CelulaHorario"] ?? new JArray()).Where(c =>
                            (string)c["Tipo"] == "Actividades" ? atividades : (string)c["Tipo"] == "Apoios" ? apoios : true));
                        return copia;
                    }))
            };

        /// <summary>A user's photo: type 0 is a student, 1 a teacher or staff member; no photo answers 204.</summary>
        private void Foto(HttpListenerContext context, string externalID, string tipo)
        {
            var user = Lista("Utilizadores").FirstOrDefault(u => (string)u["ExternalID"] == externalID
                && (tipo == "0" ? Tipo(u) == "Aluno" : tipo == "1" && (Tipo(u) == "Professor" || Tipo(u) == "Funcionario")));
            if (user == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (string.IsNullOrEmpty((string)user["Foto"]))
            {
                context.Response.StatusCode = 204;
                return;
            }
            var bytes = Convert.FromBase64String((string)user["Foto"]);
            context.Response.ContentType = "image/jpeg";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private JObject[] Lista(string nome) => ((JArray)data[nome] ?? new JArray()).Cast<JObject>().ToArray();

        private JObject[] Turmas(int ano) => Lista("Turmas").Where(t => (int)t["AnoLetivo"] == ano).ToArray();

        private static string[] TurmasDe(JObject u) => ((JArray)u["Turmas"] ?? new JArray()).Select(t => (string)t).ToArray();

        private static string Tipo(JObject u) => (string)u["TipoUtilizador"];

        private static int Ano(string s) => int.Parse(s, CultureInfo.InvariantCulture);

        private static bool Flag(string s) => bool.Parse(s);

        private static DateTime Data(string s) => DateTime.ParseExact(s, "dd-MM-yyyy", CultureInfo.InvariantCulture);
    }
}
