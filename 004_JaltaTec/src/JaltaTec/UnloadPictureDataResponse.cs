/*
 * Result of an unload, tied to its request; the defaults mean success, with no message and error
 * code 0.
 */
namespace JaltaTec
{
    public class UnloadPictureDataResponse : Response<UnloadPictureDataRequest>
    {
        public UnloadPictureDataResponse(UnloadPictureDataRequest request, bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) : base(request, isOperationSuccessful, errorMessage, errorCode)
        {
        }
    }
}
