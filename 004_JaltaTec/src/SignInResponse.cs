/*
 * Shape of the sign-in reply that UserAuthenticator deserializes with JsonConvert.
 */
using Newtonsoft.Json;


public class SignInResponse
{
    public UserInfo UserInfo;
    public RemoteCustomSettings GlobalCustomSettings;
    public string Status;
    public string Message;
    public string AppId;
    public int StatusCode;
    public string SessionId;
}
