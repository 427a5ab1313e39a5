/*
 * Read-only view of access and refresh tokens, their expiry time, the user name and whether
 * credentials are set.
 */
using System;

namespace Google
{
    public interface ICredentials
    {
        string AccessToken { get; }
        string RefreshToken { get; }
        DateTime TokenExpirationDate { get; }
        string UserName { get; }
        bool AreSet { get; }
    }
}
