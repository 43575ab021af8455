/*
 * Describes the JSON body for a back-office operation on an earlier payment, written by
 * Newtonsoft.Json under the names in the attributes. A request nests a merchant block with
 * terminal, channel and merchant transaction id, and a transaction block whose amount and
 * originalTransaction say what is being acted on.
 */
using Newtonsoft.Json;
using System;

namespace IntegracoesDeDados.Logica.SPG.Data
{
    public class BackOfficeRequest
    {
        [JsonProperty("merchant")]
        public BackOfficeRequestMerchant Merchant { get; set; }

        [JsonProperty("transaction")]
        public BackOfficeRequestTransaction Transaction { get; set; }
    }

    public class BackOfficeRequestAmount
    {
        [JsonProperty("value")]
        public decimal Value { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    /// <summary>
    /// Points at the earlier transaction by its id and time; Datetime is a non-nullable DateTime,
    /// so an unset value is written as DateTime.MinValue rather than left out.
    /// </summary>
    public class BackOfficeRequestOriginalTransaction
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("datetime")]
        public DateTime Datetime { get; set; }
    }

    public class BackOfficeRequestMerchant
    {
        [JsonProperty("terminalId")]
        public int TerminalId { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("merchantTransactionId")]
        public string MerchantTransactionId { get; set; }
    }

    public class BackOfficeRequestTransaction
    {
        [JsonProperty("transactionTimestamp")]
        public DateTime TransactionTimestamp { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("amount")]
        public BackOfficeRequestAmount Amount { get; set; }

        [JsonProperty("originalTransaction")]
        public BackOfficeRequestOriginalTransaction OriginalTransaction { get; set; }
    }
}
