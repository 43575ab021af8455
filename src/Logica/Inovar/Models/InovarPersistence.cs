using SIGE.Business.Enums;
using System;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// Whether the link to the platform can be reached.
    /// </summary>
    public class InovarConnectionStatus
    {
        public bool CanConnect { get; set; }
    }
    /// <summary>
    /// Used in both directions to exchange shared keys; FromInovar and FromSige tell which side
    /// made the call.
    /// </summary>
    public class InovarConnectionChecker
    {
        /// <summary>
        /// SharedKey para verificar a ligação.
        ///  - Inovar envia a sua SharedKey para obter a do SIGE
        ///  - SIGE envia a sua SharedKey
        /// </summary>
        public string SharedKey { get; set; }

        /// <summary>
        /// Identifica se a conexão foi chamada por parte do Inovar.
        /// - true -> Inovar recebe a SharedKey do SIGE
        /// - false -> SIGE recebe a SharedKey do Inovar
        /// </summary>
        public bool FromInovar { get; set; }
        /// <summary>
        /// Indica se esta foi chamada pelo SIGE.
        /// Autentica pelo NIF do cliente
        /// </summary>
        public bool FromSige { get; set; }

        /// <summary>
        /// Tax number of the client, used when the call comes from SIGE.
        /// </summary>
        public string NIF { get; set; }
    }

    /// <summary>
    /// Connection settings for calling the platform's API.
    /// </summary>
    public class InovarDadosAuth
    {
        public bool IntegracaoAtiva { get; set; }
        /// <summary>
        /// URL com o caminho para consultar e inserir dados
        /// </summary>
        public string ApiUrl { get; set; }
        /// <summary>
        /// ApiKey para autenticar os pedidos
        /// </summary>
        public string ApiKey { get; set; }
        public string NIF { get; set; }
    }

    /// <summary>
    /// Outcome of a card request sent to Brivoza for one user.
    /// </summary>
    public class InovarBrivozaCriarCartoesResult
    {
        public long IdPedidoBrivoza { get; set; }
        public string MyBrivozaID { get; set; }
        /// <summary>
        /// Null when there is no error code.
        /// </summary>
        public int? ErroBrivoza{ get; set; }
        public MicroIO.Core.Types.Result Resultado { get; set; }
        public DateTime Data { get; set; }
    }

    /// <summary>
    /// A paid pre-registration and the document and amount that settled it.
    /// </summary>
    public class InovarPreIncricaoPaga
    {
        public long Id { get; set; }

        public long IdDocumento { get; set; }
        public decimal Valor { get; set; }
    }

    /// <summary>
    /// A student's enrolment status in one class at a given date.
    /// </summary>
    public class InovarSituacao
    {
        public string ExternalIDTurma { get; set; }
        public string Situacao { get; set; }
        public DateTime Data { get; set; }
        public bool IsMatriculado { get; set; }
    }
}
