/*
 * Maps a document type to the pair of two-letter codes held in Tipo and Classe. Get builds a new
 * instance on every call, so a caller can change the result without affecting other calls.
 */
using SIGE.Business.Enums;
using System;

namespace IntegracoesDeDados.Logica.AT.Models
{
    public class TipoClasseDocumento
    {
        public static TipoClasseDocumento Get(TiposDocumento tipo)
        {
            var nova = new TipoClasseDocumento();
            // For example, NotaCredito gives Tipo NC with Classe SI, and GuiaTransporte gives GT
            // with MG.
            switch (tipo)
            {
                case TiposDocumento.FaturaNormal:
                    nova.Tipo = "FT";
                    nova.Classe = "SI";
                    break;
                case TiposDocumento.FaturaSimplificada:
                    nova.Tipo = "FS";
                    nova.Classe = "SI";
                    break;
                case TiposDocumento.NotaCredito:
                    nova.Tipo = "NC";
                    nova.Classe = "SI";
                    break;
                case TiposDocumento.NotaDebito:
                    nova.Tipo = "ND";
                    nova.Classe = "SI";
                    break;
                case TiposDocumento.GuiaTransporte:
                    nova.Tipo = "GT";
                    nova.Classe = "MG";
                    break;
                case TiposDocumento.FaturaEntrada:
                    nova.Tipo = "RG";
                    nova.Classe = "PY";
                    break;
                case TiposDocumento.NotaEncomenda:
                    nova.Tipo = "NE";
                    nova.Classe = "WD";
                    break;
                case TiposDocumento.PreFatura:
                    nova.Tipo = "PF";
                    nova.Classe = "WD";
                    break;
                // Every type in this group falls back to the shared pair OU and WD, so these codes
                // cannot tell those types apart.
                case TiposDocumento.ConsultaMesaRestaurante:
                case TiposDocumento.InternamentoPaciente:
                case TiposDocumento.AtendimentoPaciente:
                case TiposDocumento.FichaServico:
                case TiposDocumento.SimuladorFaturacao:
                case TiposDocumento.TalaoOperador:
                case TiposDocumento.ReservaMesaRestaurante:
                case TiposDocumento.Orcamento:
                case TiposDocumento.ListagemAnulacao:
                case TiposDocumento.NotaEncomendaFornecedor:
                case TiposDocumento.PedidoCotacao:
                case TiposDocumento.ConsultaFornecedor:
                case TiposDocumento.DevolucaoFornecedor:
                case TiposDocumento.RequisicaoInterna:
                    nova.Tipo = "OU";
                    nova.Classe = "WD";
                    break;
                // Any type not listed above, including values later added to TiposDocumento,
                // throws a plain Exception instead of returning a pair, so callers must catch it
                // or pass only mapped types.
                default:
                    throw new Exception("Tipo inválido.");
            }

            return nova;
        }

        /// <summary>
        /// Only Get sets these two codes; an instance built directly has both null.
        /// </summary>
        public string Tipo { get; set; }
        public string Classe { get; set; }
    }
}
