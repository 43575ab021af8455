/*
 * Builds the user information request for SIGA from a DOUtilizador. A platform code is picked by
 * comparing the user's Codigo with its external IDs, the parents' names come from a separate
 * filiation lookup, and the MISI code comes from the establishment of the user's school year. The
 * project ID is filled only when the integration parameters set a positive one.
 */
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System.Collections.Generic;
using System.Web;

namespace IntegracoesDeDados.Logica.SIGA
{
    public class UserInfoRequest
    {
        public string UniqueId { get; set; } = "";
        public int? IdProjectSIGA { get; set; }
        public bool IsStudent { get; set; }
        public string DocNumber { get; set; } = "";
        public int NIF { get; set; }
        public int MisiCode { get; set; }
        public string MotherName { get; set; } = "";
        public string ParentName { get; set; } = "";
        public int Platform { get; set; }
        public int ProcessNumber { get; set; }
        public string UserName { get; set; }

        public static UserInfoRequest GetFromUtilizador(DOUtilizador utilizador)
        {
            // Platform defaults to 3. It is 1 when a non-empty Codigo equals ExternalID or E360ID,
            // for example Codigo "A" with ExternalID "A". It is 2 when the codes differ but
            // ExternalID is non-empty, for example Codigo "A" with ExternalID "B".
            int platform = 3;

            if (!string.IsNullOrEmpty(utilizador.Codigo) && (utilizador.Codigo == utilizador.ExternalID || utilizador.Codigo == utilizador.E360ID))
                platform = 1;
            else if (utilizador.ExternalID != null && utilizador.ExternalID.Length > 0)
                platform = 2;

            // The lookup may find no filiation record; the ?? fallbacks below then set both
            // parents' names to "".
            DOUtilizadorFiliacao utilizadorFiliacao = DOUtilizadorFiliacao.GetByrefUtilizador(utilizador.ID);
            // A missing school year or establishment makes this null, and GetValueOrDefault then
            // turns it into a MisiCode of 0.
            int? tenantMisiCode = utilizador?.UtilizadorAnoLetivo?.Estabelecimento?.IDMISI;

            // DocNumber falls back to "" when BI is null or empty, and a null Processo becomes 0
            // before the cast to int.
            var userRequest = new UserInfoRequest()
            {
                DocNumber = !string.IsNullOrEmpty(utilizador.BI) ? utilizador.BI : "",
                IsStudent = utilizador.Tipo == SIGE.Business.Enums.UtilizadorGrupoTipos.Aluno,
                NIF = MicroIO.Core.Utils.Parser.Parse<int>(utilizador.NContribuinte),
                MisiCode = tenantMisiCode.GetValueOrDefault(),
                MotherName = utilizadorFiliacao?.Mae ?? "",
                ParentName = utilizadorFiliacao?.Pai ?? "",
                Platform = platform,
                ProcessNumber = (int)utilizador.Processo.GetValueOrDefault(),
                UserName = utilizador.NomeCompleto
            };

            // Otherwise IdProjectSIGA stays null.
            if (SIGE.Business.Apps.App.Parametros.Integracao.SIGAProjetoID > 0)
                userRequest.IdProjectSIGA = SIGE.Business.Apps.App.Parametros.Integracao.SIGAProjetoID;

            return userRequest;
        }
    }
}
