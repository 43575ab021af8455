/*
 * Defines the JSON body sent to open a checkout, written by Newtonsoft.Json with the attribute
 * names. A CheckoutRequest holds a merchant block and a transaction block; the transaction carries
 * the amount, the list of accepted payment methods and a paymentReference with a validity window,
 * minimum and maximum amounts and an entity. The three amount classes share the same value and
 * currency shape but are separate types, so each has to be built and filled on its own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.SPG.Data
{
    public class CheckoutRequest
    {
        [JsonProperty("merchant")]
        public CheckoutRequestMerchant Merchant { get; set; }

        [JsonProperty("transaction")]
        public CheckoutRequestTransaction Transaction { get; set; }
    }

    public class CheckoutRequestAmount
    {
        [JsonProperty("value")]
        public decimal Value { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    public class CheckoutRequestMaxAmount
    {
        [JsonProperty("value")]
        public decimal Value { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    public class CheckoutRequestMerchant
    {
        /// <summary>
        /// TerminalId is an int on the request side, while the response types keep it as a string.
        /// </summary>
        [JsonProperty("terminalId")]
        public int TerminalId { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("merchantTransactionId")]
        public string MerchantTransactionId { get; set; }
    }

    public class CheckoutRequestMinAmount
    {
        [JsonProperty("value")]
        public decimal Value { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    public class CheckoutRequestPaymentReference
    {
        /// <summary>
        /// InitialDatetime and FinalDatetime bound the period in which the reference can be paid;
        /// being non-nullable, unset values are sent as DateTime.MinValue instead of being omitted.
        /// </summary>
        [JsonProperty("initialDatetime")]
        public DateTime InitialDatetime { get; set; }

        [JsonProperty("finalDatetime")]
        public DateTime FinalDatetime { get; set; }

        [JsonProperty("maxAmount")]
        public CheckoutRequestMaxAmount MaxAmount { get; set; }

        [JsonProperty("minAmount")]
        public CheckoutRequestMinAmount MinAmount { get; set; }

        [JsonProperty("entity")]
        public string Entity { get; set; }
    }

    public class CheckoutRequestTransaction
    {
        [JsonProperty("transactionTimestamp")]
        public DateTime TransactionTimestamp { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("moto")]
        public bool Moto { get; set; }

        [JsonProperty("paymentType")]
        public string PaymentType { get; set; }

        [JsonProperty("amount")]
        public CheckoutRequestAmount Amount { get; set; }

        /// <summary>
        /// A list so several method codes can be offered in one checkout; with default serializer
        /// settings a null list is written as JSON null.
        /// </summary>
        [JsonProperty("paymentMethod")]
        public List<string> PaymentMethod { get; set; }

        [JsonProperty("paymentReference")]
        public CheckoutRequestPaymentReference PaymentReference { get; set; }
    }
}
