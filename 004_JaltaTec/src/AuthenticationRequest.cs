/*
 * Abstract base for device sign-in requests that encodes Login, Email and build platform details
 * either as a Unity form or as a URL query string; subclasses set Login and Email and may override
 * either encoding.
 */
using UnityEngine;

public abstract class AuthenticationRequest {
    public string Login { get; protected set; }
    public string Email { get; protected set; }

    public virtual WWWForm ToWWWForm() {
        WWWForm form = new WWWForm();
        form.AddField("authType", "DeviceAuth");
        form.AddField("login", Login);
        form.AddField("operatingSystem", BuildInfo.OperatingSystem);
        form.AddField("platform", BuildInfo.PlatformPostfix);

        // Email is added only when non-empty, so requests without an address omit the field
        // entirely.
        if (!Email.IsNullOrEmpty()) {
            form.AddField("email", Email);
        }
        return form;
    }

    public virtual string GetQueryString() {
        // Builds the same fields as ToWWWForm in the same order, joined by hand into one query
        // string.
        return "?authType=DeviceAuth" +
            "&login=" + Login +
            "&operatingSystem=" + BuildInfo.OperatingSystem +
            "&platform=" + BuildInfo.PlatformPostfix +
            (Email.IsNullOrEmpty() ? "" : "&email=" + Email);
    }

    /// <summary>
    /// Protected so only subclasses can create a request.
    /// </summary>
    protected AuthenticationRequest() {
    }
}
