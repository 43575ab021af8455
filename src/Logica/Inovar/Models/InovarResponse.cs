using MicroIO.Core.Types;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// Reply envelope; there is no partial success.
    /// </summary>
    public class InovarResponse
    {
        /// <summary>
        /// true se o pedido foi sucesso completo. Neste pedidos não há falha parcial.
        /// false quando falhou o pedido todo.
        /// </summary>
        public bool Response { get; set; }

        /// <summary>
        /// Mensagem extra quando response == false
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Maps the reply onto the shared Result type; a successful reply gives an empty message.
        /// </summary>
        public Result ToResult()
        {
            if (Response)
                return Result.NewOk("");
            else
                return Result.Error(Message);
        }
    }

    /// <summary>
    /// Same as InovarResponse, with a typed value in the reply.
    /// </summary>
    public class InovarResponse<T>
    {
        /// <summary>
        /// true se o pedido foi sucesso completo.
        /// </summary>
        public bool Response { get; set; }

        /// <summary>
        /// Mensagem extra quando response == false
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Valor a retornar
        /// </summary>
        public T Value { get; set; }

        public Result ToResult()
        {
            if (Response)
                return Result.NewOk("");
            else
                return Result.Error(Message);
        }
    }
    public class InovarResponseHorario : InovarResponse
    {
        /// <summary>
        /// Lista com dados dos horários
        /// </summary>
        public List<InovarHorarioUtilizador> Horarios { get; set; }
    }

    public class InovarResponseEscaloes : InovarResponse
    {
        /// <summary>
        /// Lista com dados de Escaloes
        /// </summary>
        public List<InovarEscalao> Escalao { get; set; }
    }
    public class InovarResponseTurmas : InovarResponse
    {
        /// <summary>
        /// Lista com dados das turmas
        /// </summary>
        public List<InovarTurma> Turmas { get; set; }
    }

    /// <summary>
    /// Wrapper whose Result holds the reply; Ok and ToResult throw when Result is null.
    /// </summary>
    public class InovarResult<T> where T : InovarResponse
    {
        public T Result { get; set; }

        public Result ToResult()
        {
            return Result.ToResult();
        }

        public bool Ok => Result.Response;
    }
    public class InovarResponseUtilizadores : InovarResponse
    {
        /// <summary>
        /// Lista dos utilizadores
        /// </summary>
        public List<InovarUtilizador> Utilizadores { get; set; }
    }
}
