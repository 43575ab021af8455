/*
 * Extends the shared Result with the Inovar ExternalID and the SIGE user id, so each processed
 * user reports its outcome together with the record it concerns. Error hides the base factory with
 * a signature that also takes the external id and leaves UtilizadorID at zero.
 */
using MicroIO.Core.Types;
using SIGE.Business.Enums;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    public class ResultInovarUtilizador : Result
    {
        public string ExternalID { get; set; }
        public long UtilizadorID { get; set; }

        public static ResultInovarUtilizador NewOk(string externalID, long utilizadorID)
        {
            return new ResultInovarUtilizador() { Ok = true, ExternalID = externalID, UtilizadorID = utilizadorID };
        }

        public static new ResultInovarUtilizador Error(string externalID, string message)
        {
            return new ResultInovarUtilizador() { Ok = false, ExternalID = externalID, Message = message };
        }
    }
}
