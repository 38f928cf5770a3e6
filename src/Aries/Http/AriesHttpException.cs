/*
 * Exception type for HTTP failures. URLConnection builds it from WWW's error text or a timeout
 * message and passes it to onError rather than throwing it.
 */
using System;

namespace Aries.Http
{
    public class AriesHttpException : Exception
    {
        public AriesHttpException()
        {
        }

        public AriesHttpException(string message)
            : base(message)
        {
        }

        public AriesHttpException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
