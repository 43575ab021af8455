/*
 * Exception carrying an API path next to the message and an optional inner exception. ApiPath is
 * read-only and is assigned only by the two public constructors, not by the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace IntegracoesDeDados.Logica.ISams.DTOs.Exceptions
{
    [Serializable]
    public class RestApiException : ApplicationException
    {
        public RestApiException(string apiPath, string message) : base(message)
        {
            ApiPath = apiPath;
        }

        public RestApiException(string apiPath, string message, Exception innerException) : base(message, innerException)
        {
            ApiPath = apiPath;
        }

        protected RestApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public string ApiPath { get; }
    }
}
