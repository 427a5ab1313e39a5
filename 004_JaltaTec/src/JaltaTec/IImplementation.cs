/*
 * Request and response contract. A request is finished by passing a response to Resolve, and
 * listeners subscribe to E_OnRequestResolved. Each response points back to its request and reports
 * success or an error message and code.
 */
using System;
using Newtonsoft.Json;

namespace JaltaTec
{
    public interface IRequest
    {
        public event Action<IResponse> E_OnRequestResolved;

        public void Resolve(IResponse response);
    }

    public interface IResponse
    {
        public IRequest Request { get; }
        public bool IsOperationSuccessful { get; }
        public string ErrorMessage { get; }
        public int ErrorCode { get; }
    }
}
