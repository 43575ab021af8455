/*
 * Application exception carrying a message and an optional inner exception; the protected
 * constructor lets this [Serializable] type be rebuilt from serialization data.
 */
using System;
using System.Runtime.Serialization;

namespace IntegracoesDeDados.Logica.ISams.DTOs.Exceptions
{
    [Serializable]
    public class AccessTokenException : ApplicationException
    {
        public AccessTokenException(string message) : base(message)
        {
        }

        public AccessTokenException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected AccessTokenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
