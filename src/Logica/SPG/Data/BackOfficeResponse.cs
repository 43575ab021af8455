/*
 * Maps the JSON reply to a back-office operation for Newtonsoft.Json deserialization. The top
 * level carries the transaction ids, an amount, execution start and end times, a free-text
 * paymentStatus and a returnStatus block with code, message and description. Fields absent from
 * the JSON stay null for strings and nested objects, and DateTime.MinValue for the timestamps.
 */
using Newtonsoft.Json;
using System;

namespace IntegracoesDeDados.Logica.SPG.Data
{
    public class BackOfficeResponse
    {
        [JsonProperty("merchant")]
        public BackOfficeResponseMerchant Merchant { get; set; }

        [JsonProperty("transactionRecipientId")]
        public string TransactionRecipientId { get; set; }

        [JsonProperty("transactionTimestamp")]
        public DateTime TransactionTimestamp { get; set; }

        [JsonProperty("amount")]
        public BackOfficeResponseAmount Amount { get; set; }

        [JsonProperty("transactionID")]
        public string TransactionID { get; set; }

        [JsonProperty("execution")]
        public BackOfficeResponseExecution Execution { get; set; }

        /// <summary>
        /// Kept as a raw string; SPGHelper compares the back-office result's PaymentStatus with the
        /// exact text "Success", so any other value or casing counts as not successful there.
        /// </summary>
        [JsonProperty("paymentStatus")]
        public string PaymentStatus { get; set; }

        [JsonProperty("returnStatus")]
        public BackOfficeResponseReturnStatus ReturnStatus { get; set; }
    }

    public class BackOfficeResponseAmount
    {
        /// <summary>
        /// Value is a string here, unlike the decimal used in the request types, so any arithmetic
        /// on it needs explicit parsing first.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    public class BackOfficeResponseExecution
    {
        [JsonProperty("startTime")]
        public DateTime StartTime { get; set; }

        [JsonProperty("endTime")]
        public DateTime EndTime { get; set; }
    }

    public class BackOfficeResponseMerchant
    {
        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("merchantTransactionId")]
        public string MerchantTransactionId { get; set; }

        [JsonProperty("merchantTransactionTimestamp")]
        public DateTime MerchantTransactionTimestamp { get; set; }
    }

    public class BackOfficeResponseReturnStatus
    {
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("statusMsg")]
        public string StatusMsg { get; set; }

        [JsonProperty("statusDescription")]
        public string StatusDescription { get; set; }
    }
}
