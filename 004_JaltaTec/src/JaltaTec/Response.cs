/*
 * Base result of a request, with a success flag, a message and a code. The generic subclass hides
 * Request behind a typed view of the same stored value, and that view is null when the stored
 * request is not a TRequest.
 */
namespace JaltaTec
{
	public abstract class Response<TRequest> : Response where TRequest : Request
	{
		public TRequest Request
		{
			get
			{
				return base.Request as TRequest;
			}
			protected set
			{
				base.Request = value;
			}
		}

		public Response(TRequest request, bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0)
		{
			Request = request;
			IsOperationSuccessful = isOperationSuccessful;
			ErrorMessage = errorMessage;
			ErrorCode = errorCode;
		}
	}

	public abstract class Response
	{
		public virtual Request Request { get; protected set; }
		public bool IsOperationSuccessful { get; protected set; }
		public string ErrorMessage { get; protected set; }
		public int ErrorCode { get; protected set; }
	}
}
