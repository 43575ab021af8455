/*
 * Maps the JSON reply to a checkout request for Newtonsoft.Json. Beside the ids and amount it
 * returns a transaction signature, form context and expiry, token and payment-method lists, and
 * the execution and returnStatus blocks. The fields named TransactionID and TransactionSignature
 * are the ones SPGHelper reads from the checkout result and passes to the MB WAY or Multibanco
 * call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.SPG.Data
{
    public class CheckoutResponse
    {
        [JsonProperty("amount")]
        public CheckoutResponseAmount Amount { get; set; }

        [JsonProperty("merchant")]
        public CheckoutResponseMerchant Merchant { get; set; }

        [JsonProperty("transactionID")]
        public string TransactionID { get; set; }

        [JsonProperty("transactionSignature")]
        public string TransactionSignature { get; set; }

        [JsonProperty("formContext")]
        public string FormContext { get; set; }

        [JsonProperty("expiry")]
        public DateTime Expiry { get; set; }

        /// <summary>
        /// Elements are typed as object, so each token arrives as whatever Json.NET builds for it,
        /// such as a JObject, and needs casting before use.
        /// </summary>
        [JsonProperty("tokenList")]
        public List<object> TokenList { get; set; }

        [JsonProperty("paymentMethodList")]
        public List<string> PaymentMethodList { get; set; }

        [JsonProperty("execution")]
        public CheckoutResponseExecution Execution { get; set; }

        [JsonProperty("returnStatus")]
        public CheckoutResponseReturnStatus ReturnStatus { get; set; }
    }

    public class CheckoutResponseAmount
    {
        /// <summary>
        /// Value is a double here while the request sends a decimal, so an amount read back can
        /// carry binary floating-point error.
        /// </summary>
        [JsonProperty("value")]
        public double Value { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    public class CheckoutResponseExecution
    {
        [JsonProperty("startTime")]
        public DateTime StartTime { get; set; }

        [JsonProperty("endTime")]
        public DateTime EndTime { get; set; }
    }

    public class CheckoutResponseMerchant
    {
        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("merchantTransactionId")]
        public string MerchantTransactionId { get; set; }
    }

    public class CheckoutResponseReturnStatus
    {
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("statusMsg")]
        public string StatusMsg { get; set; }

        [JsonProperty("statusDescription")]
        public string StatusDescription { get; set; }
    }
}
