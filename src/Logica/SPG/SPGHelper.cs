/*
 * Drives payments through the SIBS Payment Gateway client and keeps a local DODocumentoAPI record
 * in step with it. Pagar checks the amount, inserts a Pending record, opens a checkout, stores the
 * returned TransactionID and then starts an MB WAY or Multibanco payment. Cancelar and Reembolsar
 * send back-office operations for a stored record and mark it Canceled or Refunded on success,
 * with Cancelar falling back to Reembolsar. DecryptNotification turns an encrypted notification
 * into text, and ProcessNotification writes a status to a record, creating a top-up document for
 * successful payments from the sales apps. Amounts live on the record as integer cents.
 */
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using IntegracoesDeDados.Logica.SPG;
using IntegracoesDeDados.Logica.SPG.Enums;
using MioResources;
using NLog;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using SIGE.Business.Apps.Settings;
using SIGE.Business.Data2.Projections;
using SIGE.Business.Logica.Documentos.Bases;
using IntegracoesDeDados.Enums;

namespace IntegracoesDeDados.Logica.SPG
{
    public class SPGHelper
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the ID of the inserted DODocumentoAPI record; once that record exists, every
        /// error result still carries its ID so the caller can find the pending entry. Thrown
        /// exceptions are logged and returned as an error.
        /// </summary>
        public static async Task<Result<long>> Pagar(long utilizadorID, decimal valor, string numeroTelemovel, TiposCarregamentosMultibanco tipo, TiposPagamentoMBWay tipoPagamento, PedidoPagamentoOrigem origem, string identificadorOrigem = "", string transactionID = "")
        {
            try
            {
                var minimo = App.Parametros.Multibanco.MontanteMinimo;
                var maximo = App.Parametros.Multibanco.MontanteMaximo;

                // Both limits are inclusive: with a minimum of 5, a value of 5 passes and 4.99 is
                // rejected; the error message appends the limit itself.
                if (valor < minimo)
                    return Result.Error(0L, Strings.Montante_Superior_A + " " + minimo);
                if (valor > maximo)
                    return Result.Error(0L, Strings.Montante_Inferior_A + " " + maximo);

                // The amount is stored as whole cents by truncation, so 12.345 becomes 1234. The
                // provider follows tipo, MB WAY or otherwise Multibanco, and the record starts in
                // state "Pending".
                var res = DODocumentoAPI.InsertMovimento("", 0, numeroTelemovel, utilizadorID, (int)(valor * 100), tipo == TiposCarregamentosMultibanco.SIBSMBWay ? TipoPaymentProvider.SIBSMBWay : TipoPaymentProvider.SIBSMultibanco, "Pending", (int)tipoPagamento, "", "", "", origem, identificadorOrigem, transactionID);
                if (!res.Ok)
                {
                    Log.Error("SIBS Payment Gateway CarregarSPG | Insert DocumentoAPI | " + res.Message);
                    return Result.Error(res.Value, Strings.Ocorreu_um_erro_ao_realizar_a_operacao);
                }
                // InsertMovimento yields only the new ID, so the full record is loaded to be
                // updated below.
                var documentoAPI = DODocumentoAPI.GetByID(res.Value);


                //! Chamada HTTP para Checkout
                var resCheckout = await SPGClient.CheckoutRequest(valor, documentoAPI.ID.ToString(), tipoPagamento == TiposPagamentoMBWay.Carregamento ? "Carregamento" : "Compra");
                // The checkout received the record ID as a string and the description
                // "Carregamento" for top-ups or "Compra" otherwise; if it fails, the record stays
                // Pending with no TransactionID.
                if (!resCheckout.Ok)
                    return Result.Error(res.Value, Strings.Ocorreu_um_erro_ao_realizar_a_operacao);

                var checkoutResponse = resCheckout.Value;
                // Saved before the payment call, so Cancelar, Reembolsar and ProcessNotification,
                // which all read TransactionID from the record, have it even if a later step
                // fails.
                documentoAPI.TransactionID = checkoutResponse.TransactionID;

                var resDocAPI = App.DB2.Update(documentoAPI);
                if (!resDocAPI.Ok)
                {
                    Log.Error("SIBS Payment Gateway CarregarSPG| Update DocumentoAPI | " + resDocAPI.Message);
                    return Result.Error(res.Value, Strings.Ocorreu_um_erro_ao_realizar_a_operacao);
                }


                // tipo picks the second call; both use the TransactionID and TransactionSignature
                // from the checkout, and any other tipo ends after the checkout alone.
                switch (tipo)
                {
                    //! Chamada HTTP para MBWAY
                    case TiposCarregamentosMultibanco.SIBSMBWay:
                        var mbwayResponse = await SPGClient.MBWAYRequest(checkoutResponse.TransactionID, checkoutResponse.TransactionSignature, numeroTelemovel);

                        // The record stays Pending here; its state changes later through
                        // ProcessNotification, Cancelar or Reembolsar.
                        return Result<long>.NewOk(res.Value, "");

                    //! Chamada HTTP para Multibanco
                    case TiposCarregamentosMultibanco.SIBSMultibanco:
                        var multibancoResponse = await SPGClient.MultibancoRequest(checkoutResponse.TransactionID, checkoutResponse.TransactionSignature);
                        
                        // Entity and reference are copied onto the record and written in a second
                        // update, so a Multibanco record holds what the payer needs to pay.
                        documentoAPI.Entidade = multibancoResponse.PaymentReference.Entity;
                        documentoAPI.Referencia = multibancoResponse.PaymentReference.Reference;

                        resDocAPI = App.DB2.Update(documentoAPI);
                        if (!resDocAPI.Ok)
                        {
                            Log.Error("SIBS Payment Gateway CarregarSPG| Update DocumentoAPI | " + resDocAPI.Message);
                            return Result.Error(res.Value, Strings.Ocorreu_um_erro_ao_realizar_a_operacao);
                        }

                        return Result.NewOk(res.Value);
                    default:
                        return Result.NewOk(res.Value);
                }
            }
            catch (Exception e)
            {
                Log.Error("SIBS Payment Gateway CarregarSPG | " + e.ToString());
                return Result.Error<long>(e.Message);
            }
        }

        /// <summary>
        /// Asks the gateway to cancel the stored transaction for the given amount; a "Success"
        /// status marks the record Canceled with the current time.
        /// </summary>
        public static async Task<Result> Cancelar(long id, decimal amount)
        {
            try
            {
                var documentoAPI = DODocumentoAPI.GetByID(id);
                if (documentoAPI == null)
                {
                    Log.Error("SIBS Payment Gateway Cancelar | DocumentoAPI null | TrnasactionID: " + id);
                    return Result.Error<long>("DocumentoAPI null | TrnasactionID: " + id);
                }


                // The description is "Carregamento" when the stored Tipo equals
                // TiposPagamentoMBWay.Carregamento and "Compra" otherwise.
                var resp = await SPGClient.BackOfficeOperationRequest(documentoAPI.TransactionID, amount, BackOfficeOperations.Cancellation, documentoAPI.ID.ToString(), documentoAPI.Tipo == (int)TiposPagamentoMBWay.Carregamento ? "Carregamento" : "Compra");
                if (!resp.Ok)
                    return Result.Error<long>("TransactionID: " + id + " | " + resp.Message);

                var cancelationResponse = resp.Value;
                if (cancelationResponse.PaymentStatus == "Success")
                {
                    documentoAPI.Estado = "Canceled";
                    documentoAPI.DataEstado = DateTime.Now;
                    App.DB2.Save(documentoAPI);

                    return Result.NewOk(0L);
                }
                else
                {
                    // Any non-success status triggers a refund of the full stored value, not the
                    // amount passed in; whatever the refund returns, the caller gets the
                    // cancellation's payment status as the error.
                    var r = await Reembolsar(id);
                    return Result.Error<long>(cancelationResponse.PaymentStatus);
                }
            }
            catch (Exception e)
            {
                Log.Error("SIBS Payment Gateway Cancelar | " + e.ToString());
                return Result.Error<long>(e.Message);
            }
        }

        /// <summary>
        /// Refunds the whole stored value of the record; on "Success" the record becomes Refunded,
        /// otherwise the gateway's payment status text is returned as the error.
        /// </summary>
        public static async Task<Result> Reembolsar(long id)
        {
            try
            {

                var documentoAPI = DODocumentoAPI.GetByID(id);
                if (documentoAPI == null)
                {
                    Log.Error("SIBS Payment Gateway Reembolsar | DocumentoAPI null | TrnasactionID: " + id);
                    return Result.Error<long>("DocumentoAPI null | TransactionID: " + id);
                }


                // Stored cents back to currency units: 1234 becomes 12.34, and a null Valor gives
                // 0.
                var amount = (decimal)(documentoAPI.Valor ?? 0) / 100;

                var resp = await SPGClient.BackOfficeOperationRequest(documentoAPI.TransactionID, amount, BackOfficeOperations.Refund, documentoAPI.ID.ToString(), documentoAPI.Tipo == (int)TiposPagamentoMBWay.Carregamento ? "Carregamento" : "Compra");
                if (!resp.Ok)
                    return Result.Error<long>("TransactionID: " + id + " | " + resp.Message);

                var refundResponse = resp.Value;
                if (refundResponse.PaymentStatus == "Success")
                {
                    documentoAPI.Estado = "Refunded";
                    documentoAPI.DataEstado = DateTime.Now;
                    App.DB2.Save(documentoAPI);

                    return Result.NewOk(0L);
                }

                return Result.Error<long>(refundResponse.PaymentStatus);
            }
            catch (Exception e)
            {
                Log.Error("SIBS Payment Gateway Reembolsar | " + e.ToString());
                return Result.Error<long>(e.Message);
            }
        }

        /// <summary>
        /// Decrypts an AES-GCM notification; the key from the Multibanco settings, the IV, the tag
        /// and the body all arrive Base64-encoded. There is no try/catch here, so bad Base64 or a
        /// failed tag check throws to the caller.
        /// </summary>
        public static string DecryptNotification(string initializationVector, string authenticationTag, string encryptedBody)
        {
            var symmetricKey = Convert.FromBase64String(App.Parametros.Multibanco.SIBSDecryptionKey);
            var encBytes = Convert.FromBase64String(encryptedBody);
            var nonceBytes = Convert.FromBase64String(initializationVector);
            var tagBytes = Convert.FromBase64String(authenticationTag);
            // BouncyCastle's GCM decryption expects the tag appended after the ciphertext, so the
            // two are joined before processing.
            var encBytesWithTag = encBytes.Concat(tagBytes).ToArray();

            var gcmBlocCipher = new GcmBlockCipher(new AesEngine());
            // 128 is the tag length in bits, matching a 16-byte tag; the nonce is the
            // notification's IV.
            var aeadParameters = new AeadParameters(new KeyParameter(symmetricKey), 128, nonceBytes);
            gcmBlocCipher.Init(false, aeadParameters);

            // When decrypting, GetOutputSize subtracts the tag length, so a 100-byte body plus a
            // 16-byte tag gives a 100-byte plaintext buffer.
            var plainBytes = new byte[gcmBlocCipher.GetOutputSize(encBytesWithTag.Length)];
            var retLen = gcmBlocCipher.ProcessBytes(encBytesWithTag, 0, encBytesWithTag.Length, plainBytes, 0);
            // DoFinal checks the tag over the whole message and writes any remaining plaintext,
            // throwing if the tag does not match.
            gcmBlocCipher.DoFinal(plainBytes, retLen);

            // ASCII decoding replaces each byte above 127 with '?', so non-ASCII text in the
            // payload comes back altered.
            return System.Text.Encoding.ASCII.GetString(plainBytes);
        }

        /// <summary>
        /// Writes a gateway status to a record. The configured top-up cash register is opened first
        /// if closed; this happens outside the transaction scope below, so it stays open even if
        /// the later steps fail.
        /// </summary>
        public static Result ProcessNotification(DODocumentoAPI documentoAPI, string status)
        {
            if (!DOFechoCaixa.CheckCaixaAberta(App.Parametros.Multibanco.CaixaCarregamentoMB))
            {
                var abrirCaixa = DOFechoCaixa.AbrirCaixa(App.Parametros.Multibanco.CaixaCarregamentoMB, App.Posto, 0, true);
                if (!abrirCaixa.Ok)
                {
                    Log.Error("SIBS Payment Gateway ProcessNotification | Abrir Caixa | " + abrirCaixa.Message);
                    return Result.Error(abrirCaixa.Message);
                }
            }

            // All writes below share one scope; Complete is reached only when every step
            // succeeded, and each early return leaves the scope without calling it.
            using (var scope = App.DB2.GetTransationScope())
            {
                // Only a "Success" status on a record from AppVendas or AppVendasRapidasConsumidor
                // creates a top-up document; other origins and statuses just have the state
                // recorded.
                if (status == "Success" && (documentoAPI.Origem == (int)PedidoPagamentoOrigem.AppVendas || documentoAPI.Origem == (int)PedidoPagamentoOrigem.AppVendasRapidasConsumidor))
                {
                    ModosPagamentoDetailsViewModel model = null;
                    // When no Multibanco payment mode exists (an ID of 0 or less), model stays
                    // null and the top-up is created without payment-mode details.
                    if (DOModoPagamento.GetFirstModoPagamentoMultibanco() > 0)
                    {
                        model = new ModosPagamentoDetailsViewModel()
                        {
                            TipoPagamentoId = DOModoPagamento.GetFirstModoPagamentoMultibanco(),
                            DinheiroValor = (decimal)(documentoAPI.Valor ?? 0) / 100
                        };
                    }

                    // The top-up goes to the user's normal account for the stored value in
                    // currency units, e.g. 1234 cents gives 12.34, using the Multibanco series and
                    // cash register from settings.
                    var doc = DocOperations.Carregamento((decimal)(documentoAPI.Valor ?? 0) / 100, documentoAPI.Utilizador.GetUtilizadorContaNormal().ID, model, App.Parametros.Multibanco.SerieCarregamentoMB, App.Parametros.Multibanco.CaixaCarregamentoMB);
                    if (!doc.Ok)
                    {
                        Log.Error("SIBS Payment Gateway ProcessNotification | Inserir Documento | " + doc.Message);
                        return Result.Error(doc.Message);
                    }

                    documentoAPI.refDocumento = doc.Value.DocumentoID;

                    // Links the gateway TransactionID to the ID of the document just created.
                    var carregamentoMB = DODocumentoCarregamentoMB.InsertMovimento(documentoAPI.TransactionID, doc.Value.ID);
                    if (!carregamentoMB.Ok)
                    {
                        Log.Error("SIBS Payment Gateway ProcessNotification | Inserir DocumentoCarregamentoMB | " + carregamentoMB.Message);
                        return Result.Error(carregamentoMB.Message);
                    }
                }

                // The status text is stored as given, for every origin and status.
                documentoAPI.Estado = status;
                documentoAPI.DataEstado = DateTime.Now;

                var resPagamento = App.DB2.Update(documentoAPI);
                if (!resPagamento.Ok)
                {
                    Log.Error("SIBS Payment Gateway | Update DocumentoAPI | " + resPagamento.Message);
                    return Result.Error(resPagamento.Message);
                }

                scope.Complete();
            }

            return Result.NewOk("");
        }
    }
}
