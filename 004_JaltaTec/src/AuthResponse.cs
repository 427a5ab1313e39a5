/// <summary>
/// Pairs an authentication request with whether it succeeded and the sign-in response received for
/// it; ErrorCode is a public field the constructor leaves unset.
/// </summary>
public class AuthResponse
{
    public AuthenticationRequest Request { get; protected set; }
    public bool IsSuccessfull { get; protected set; }
    public SignInResponse WebResponse { get; protected set; }

    public int ErrorCode;
    
    public AuthResponse(AuthenticationRequest request, bool isSuccessfull, SignInResponse webResponse)
    {
        Request = request;
        IsSuccessfull = isSuccessfull;
        WebResponse = webResponse;
    }
}
