using System;

namespace JaltaTec
{
    /// <summary>
    /// A failed HTTP exchange: the response's status code on a protocol error, or -1 when no
    /// response arrived (connection error).
    /// </summary>
    public class HttpResponseException : Exception
    {
        public HttpResponseException(long statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public long StatusCode { get; }
    }
}
