/*
 * Carries a portal reply's message, redirect URL, status text and numeric code, and turns any code
 * from 400 to 499 into an HttpResponseException that includes the message.
 */
namespace JaltaTec.Auth 
{
    public class PortalResponse 
    {
        public string Message;
        public string UrlRedirect;
        public string Status;
        public int StatusCode;

        public void ThrowIfClientErrorCode()
        {
            if(StatusCode >= 400 && StatusCode < 500)
            {
                throw new HttpResponseException(StatusCode, $"Portal returned client error code: {StatusCode} with message: {Message}");
            }
        }
    }
}
