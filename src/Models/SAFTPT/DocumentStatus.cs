using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Policy;

namespace IntegracoesDeDados.Models.SAFTPT
{
    /// <summary>
    /// Document status and if applicable, date and reason for the status.
    /// </summary>

    public class DocumentStatus
    {
        public DocumentStatus()
        {

        }

        /// <summary>
        /// Builds the status from a billing document. Missing dates on the document become default
        /// DateTime values.
        /// </summary>
        public DocumentStatus(DODocumento doc)
        {
            // A null Anulado counts as not annulled.
            if (doc.Anulado.GetValueOrDefault())
            {
                InvoiceStatus = "A";
                // Annulled documents use the annulment date; normal ones use the creation date.
                InvoiceStatusDate = SAFT.FormatDateTime(doc.DataAnulacao.GetValueOrDefault());
            }
            else
            {
                InvoiceStatus = "N";
                InvoiceStatusDate = SAFT.FormatDateTime(doc.DataCriacao.GetValueOrDefault());
            }

            // SourceID is "O" followed by the operator reference, for example "O12" for operator
            // 12.
            SourceID = "O" + doc.refOperador.ToString();

            // Only a hash of exactly "0" marks the document as integrated ("I"); any other value,
            // including null, gives "P".
            if (doc.Hash == "0")
            {

                SourceBilling = "I";
            }
            else
            {
                SourceBilling = "P";
            }

        }

        /// <summary>
        /// NORMAL - N
        /// ANULLED - A
        /// SELF-BILLED - S
        /// </summary>
        public string InvoiceStatus { get; set; }


        public string InvoiceStatusDate { get; set; }

        public string Reason { get; set; }

        public string SourceID { get; set; }


        /// <summary>
        /// E - Documentos produzidos pelo Sistema de Faturação (“Software de Faturação”) ou pelo Sistema de Gestão 
        /// (“Software de Gestão”); Caso a I-Produção da Fatura ou do documento que cancela a fatura tenha sido realizada 
        /// pelo Sistema de Gestão não deve ser utilizado este código;
        /// I - Documentos produzidos pelo Sistema de Faturação (“Software de Faturação”) com integração de informação 
        /// automática recebida do Sistema de Gestão (“Software de Gestão”);
        /// M - Documentos produzidos manualmente;
        /// P - Documentos produzidos pelo Sistema de Gestão (“Software de Gestão”). Nos presentes casos em que a produção 
        /// do documento foi efetuada pelo Sistema de Gestão (“Software de Gestão”).
        /// </summary>
        public string SourceBilling { get; set; }

    }

}
