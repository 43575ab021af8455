/*
 * Registers one sales document with the AT invoice web service and reports the outcome as a
 * Result. GetProxy prepares a SOAP client with a certificate loaded from resources, the fixed
 * endpoint and, optionally, a security token built from the user and password. ComunicarFaturas
 * opens such a client and sums the document lines' net and IVA totals. It then sends a
 * RegisterInvoiceRequest that mixes values from the DODocumento, the Invoice and system settings.
 * A rejection code or any exception becomes a failed Result. The class holds no state besides its
 * logger and the endpoint constant.
 */
using IntegracoesDeDados.Models.SAFTPT;
using NLog;
using SIGE.Business.Data;
using System.Collections.Generic;
using System.Linq;
using MicroIO.Core.CommonServices;
using MicroIO.Core.Types;
using System;
using System.Security.Cryptography.X509Certificates;

namespace IntegracoesDeDados.Logica.AT
{
    /// <summary>
    /// Only static members, so callers use it without creating an instance.
    /// </summary>
    public class ATFaturasCoreService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Both proxy-building paths set this as the service address.
        /// </summary>
        const string _url = " https://servicos.portaldasfinancas.gov.pt:723/fatcorews/ws/";

        /// <summary>
        /// The certificate and address are set on every call, but the token only when setUser is
        /// true. The caller owns the returned proxy and must dispose it, as ComunicarFaturas does
        /// with using.
        /// </summary>
        public static fatcorewsPortService GetProxy(string user, string pw, bool setUser=true)
        {
            fatcorewsPortService proxy = new fatcorewsPortService();

            // The client certificate is attached before any request, so every call made through
            // this proxy presents it.
            proxy.ClientCertificates.Add(global::AT.Secure.ATEncryptor.GetCertificadoFromResources());
            proxy.Url = _url;

            // With setUser false, user and pw are ignored and no SecurityToken is set.
            if (setUser)
                proxy.SecurityToken = new global::AT.Secure.UserSecurityV2().UtilizadorV2(user, pw);

            return proxy;
        }

        /// <summary>
        /// doc supplies the number, dates, customer tax ID, hash and lines, while invoice supplies
        /// only EACCode and ATCUD.
        /// </summary>
        public static Result ComunicarFaturas(string user, string pw, Invoice invoice, DODocumento doc)
        {
            try
            {
                // The using block disposes the proxy on every exit, including the early error
                // return and an exception.
                using (var proxy = GetProxy(user, pw))
                {
                    var request = new RegisterInvoiceRequest();
                    request.eFaturaMDVersion = "";
                    // Fixed version label sent with every request, whatever the document.
                    request.AuditFileVersion = "1.04_01";
                    // The issuer tax number always comes from the school entity with ID 1, not
                    // from the document.
                    request.TaxRegistrationNumber = DOEscola.GetEscolaByIDEntidade(1).NIF;
                    request.TaxEntity = "Global";
                    // Read from system configuration at send time.
                    request.SoftwareCertificateNumber = SistemaConfigs.SoftwareCertificateNumber;

                    var lines = doc.DocumentoLinhaDocumentos.ToList();
                    // Each line's two net subtotals are rounded to two decimals before summing, so
                    // the total is a sum of rounded values. For example, lines of 1.004 and 1.004
                    // give 1.00 + 1.00 = 2.00, not 2.01.
                    var valorSemIVA = lines.Sum(p => Math.Round(p.Totais.Total1SemIva, 2) + Math.Round(p.Totais.Total2SemIva, 2));
                    // IVA is summed the same way. GrossTotal below is net plus this IVA, and
                    // TaxPayable is this IVA sum.
                    var valorIVA = lines.Sum(p => Math.Round(p.Totais.Total1Iva, 2) + Math.Round(p.Totais.Total2Iva, 2));

                    foreach (var l in lines)
                    {
                        //DETERMINE TAX VALUE
                        var sale = new InvoiceDataTypeLineSummary
                        {
                            ItemElementName = ItemChoiceType.Amount,
                            Item = 0,
                            DebitCreditIndicator = DebitCreditIndicator.C,
                            Tax = new Tax
                            {
                                TaxType = TaxType.IVA,
                                TaxCountryRegion = "PT",
                                TaxCode = "ISE",
                                ItemElementName = ItemChoiceType1.TaxPercentage, //Decimal AmountOrPercentage
                                Item = 0
                            },
                            TaxExemptionCode = "M25" //Option
                        };
                    }

                    //LINHAS
                    request.InvoiceData = new InvoiceDataType
                    {
                        InvoiceNo = doc.InvoiceNo,
                        InvoiceDate = doc.Data.GetValueOrDefault(),
                        SelfBillingIndicator = SelfBillingIndicator.Item0,
                        CustomerTaxID = doc.NIF,
                        CustomerTaxIDCountry = "PT",
                        HashCharacters = $"{doc.Hash[0]}{doc.Hash[10]}{doc.Hash[20]}{doc.Hash[30]}",
                        CashVATSchemeIndicator = "0", //One character
                        PaperLessIndicator = "0", //One chareacter Option
                        EACCode = invoice.EACCode,
                        SystemEntryDate = doc.DataCriacao.GetValueOrDefault(),
                        ATCUD = invoice.ATCUD,
                        LineSummary = new List<InvoiceDataTypeLineSummary>
                        {
                            new InvoiceDataTypeLineSummary
                            {
                                // Only one summary line is sent, whatever the number of document
                                // lines: the net total of the lines, IVA with code ISE at a zero
                                // percentage and exemption code M25, so the whole invoice is
                                // reported as VAT exempt.
                                DebitCreditIndicator = DebitCreditIndicator.C,
                                ItemElementName = ItemChoiceType.Amount,
                                Item = valorSemIVA,
                                Tax = new Tax
                                {
                                    TaxType = TaxType.IVA,
                                    TaxCountryRegion = "PT",
                                    TaxCode = "ISE",
                                    Item = 0,
                                    ItemElementName = ItemChoiceType1.TaxPercentage
                                },
                                TaxExemptionCode = "M25"
                            }
                        }.ToArray(),
                        DocumentTotals = new DocumentTotals()
                        {
                            TaxPayable = valorIVA,
                            NetTotal = valorSemIVA,
                            GrossTotal = valorSemIVA + valorIVA
                        }
                    };

                    // Response code 0 is the only success; any other code is a rejection and its
                    // message is returned as the error.
                    var response = proxy.RegisterInvoice(request);
                    // Checked only after the service call returns. A transport failure throws
                    // instead and is handled by the catch.
                    if (response.Response.CodigoResposta != 0)
                        return Result.Error(response.Response.Mensagem);

                    // Success carries an empty message.
                    return Result.NewOk("");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as a failed Result with the exception's
                // message. This includes building the request, for example a hash shorter than 31
                // characters.
                Log.Error(ex);
                return Result.Error(ex.Message);
            }
        }
    }
}
