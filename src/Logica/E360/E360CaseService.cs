/*
 * Subclasses two generated SOAP client proxies so that, when PreAuthenticate is on, each outgoing
 * request carries a Basic Authorization header built from the proxy's Credentials. Both classes
 * repeat the same override; only the base proxy differs.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Data.SqlClient;
using NLog;
using System.Transactions;
using IntegracoesDeDados.E360ListStudent;
using System.Web.Services.Protocols;

namespace IntegracoesDeDados.Logica.E360
{
    public class E360ListStudent : ListarCodigosAlunosBindingQSService
    {
        /// <summary>
        /// Runs for each request the proxy creates; with PreAuthenticate off the request is
        /// returned unchanged.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);

            if (PreAuthenticate)
            {
                NetworkCredential nc = Credentials.GetCredential(uri, "Basic");
                if (nc != null)
                {
                    // The header value is Base64 of the UTF-8 text "user:password"; user a and
                    // password b give "a:b" and then "Basic YTpi".
                    byte[] credentials = new UTF8Encoding().GetBytes(
                        nc.UserName + ":" + nc.Password);
                    request.Headers["Authorization"] = "Basic " +
                        Convert.ToBase64String(credentials);
                }
                else
                {
                    // Credentials holding no Basic entry for this URI stop the call here instead
                    // of sending a request without the header.
                    throw new ApplicationException("No network credentials");
                }
            }
            return request;
        }
    }

    /// <summary>
    /// Same header logic as E360ListStudent, applied to the student details service proxy.
    /// </summary>
    public class E360StudentDetails : IntegracoesDeDados.E360StudentDetails.DetalheDadosAlunoBindingQSService
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);

            if (PreAuthenticate)
            {
                NetworkCredential nc = Credentials.GetCredential(uri, "Basic");
                if (nc != null)
                {
                    byte[] credentials = new UTF8Encoding().GetBytes(
                        nc.UserName + ":" + nc.Password);
                    request.Headers["Authorization"] = "Basic " +
                        Convert.ToBase64String(credentials);
                }
                else
                {
                    throw new ApplicationException("No network credentials");
                }
            }
            return request;
        }
    }
}
