/*
 * Typed response for LoadPictureDataRequest; by default it reports success with an empty message
 * and error code 0.
 */
namespace JaltaTec
{
	public class LoadPictureDataResponse : Response<LoadPictureDataRequest>
	{
		public LoadPictureDataResponse(LoadPictureDataRequest request, bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) : base(request, isOperationSuccessful, errorMessage, errorCode) { }
	}
}
