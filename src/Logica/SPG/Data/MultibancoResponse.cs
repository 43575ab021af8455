/*
 * Maps the JSON reply to a Multibanco reference request. Its paymentReference block carries the
 * entity and reference that SPGHelper copies onto the payment record, along with the amount,
 * payment entity, status and expiry date, while paymentStatus and returnStatus report the outcome
 * of the call.
 */
using Newtonsoft.Json;
using System;

namespace IntegracoesDeDados.Logica.SPG.Data
{
    public class MultibancoResponse
    {
        [JsonProperty("paymentReference")]
        public MultibancoResponsePaymentReference PaymentReference { get; set; }

        [JsonProperty("execution")]
        public MultibancoResponseExecution Execution { get; set; }

        [JsonProperty("paymentStatus")]
        public string PaymentStatus { get; set; }

        [JsonProperty("returnStatus")]
        public MultibancoResponseReturnStatus ReturnStatus { get; set; }
    }

    public class MultibancoResponseAmount
    {
        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Value is a string in this reply, so the amount is not parsed as a number during
        /// deserialization.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class MultibancoResponseExecution
    {
        [JsonProperty("startTime")]
        public DateTime StartTime { get; set; }

        [JsonProperty("endTime")]
        public DateTime EndTime { get; set; }
    }

    public class MultibancoResponsePaymentReference
    {
        [JsonProperty("amount")]
        public MultibancoResponseAmount Amount { get; set; }

        [JsonProperty("paymentEntity")]
        public string PaymentEntity { get; set; }

        [JsonProperty("entity")]
        public string Entity { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Non-nullable, so a reply without expireDate leaves DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("expireDate")]
        public DateTime ExpireDate { get; set; }
    }
}
