/*
 * Pairs the device through the portal from a static class. PairDevice requests a pairing code,
 * announces it, then polls the exchange endpoint every five seconds until the portal returns
 * credentials. The result is raised as a LogInData through E_OnLoginSuccess. Cancellation and
 * errors raise E_OnLoginCancelled or E_OnLoginFailed, and IsPairing blocks overlapping runs.
 * TryRenewSession sends stored LogInData through the same success event, so listeners handle new
 * logins and renewals alike.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using JaltaTec;
using UnityEngine;
using JaltaTec.Auth;
using System.Collections.Generic;
using Newtonsoft.Json;

public static class PairDeviceController
{
    private static readonly string getPairingCodeEndpoint = "/generatePairingCodeV2";
    private static readonly string exchangeCredentialsEndpoint = "/exchangeCredentialsV2";

    public static bool IsPairing { get; private set; }
    /// <summary>
    /// A public delegate field, not an event, so outside code can also assign or invoke it.
    /// </summary>
    public static Action<string> E_PairingCodeReceived;
    public static event Action<LogInData> E_OnLoginSuccess;
    public static event Action<LogInData> E_OnLoginFailed;
    public static event Action E_OnLoginCancelled;

    private static CancellationTokenSource _cts;

    private static async Task<PairingCodeResponse> GetPairingCode()
    {
        try
        {
            var endpoint = PairDeviceController.getPairingCodeEndpoint;
            var paramDict = new Dictionary<string, string>()
            {
                {"appInstanceId", GlobalInitializer.AppInstanceId}
            };
            // Sends this app instance's id. Client error codes in the reply are thrown, and the
            // catch rethrows every exception unchanged.
            var responseString = await PortalAPI.GenericPostRequest(endpoint, paramDict);
            PairingCodeResponse response = JsonConvert.DeserializeObject<PairingCodeResponse>(responseString);
            response.ThrowIfClientErrorCode();
            return response;
        }
        catch (Exception e)
        {
            throw;
        }
    }

    private static async Task<ExchangeCredentialsResponse> GetUserCredentialsForPairingCode(string pairingCode, CancellationToken ct)
    {
        Dictionary<string, string> paramsDict = new Dictionary<string, string>()
        {
            {"pairingCode", pairingCode}
        };
        ExchangeCredentialsResponse responseObject = null;
        // 200 ends the loop with the credentials, 202 waits five seconds and asks again, and any
        // other status throws. The token is checked at the top and passed to the request and the
        // delay, so a cancel ends the current wait with OperationCanceledException.
        while (true)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var responseString = await PortalAPI.GenericPostRequest(exchangeCredentialsEndpoint, paramsDict, null, ct);
                ExchangeCredentialsResponse credResponseObject = JsonConvert.DeserializeObject<ExchangeCredentialsResponse>(responseString);
                credResponseObject.ThrowIfClientErrorCode();
                if (credResponseObject.StatusCode == 200)
                {
                    responseObject = credResponseObject;
                    break;
                }

                if (credResponseObject.StatusCode == 202)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5), ct);
                    continue;
                }

                throw new System.ArgumentException("Unexpected StatusCode returned in portal response! StatusCode value: " + credResponseObject.StatusCode);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        return responseObject;
    }

    /// <summary>
    /// Returns false while a run is active. Otherwise it starts the async run and returns true
    /// without waiting for it.
    /// </summary>
    public static bool PairDevice()
    {
	    if (IsPairing)
		    return false;
	    
	    IsPairing = true;
	    PairDevice_Internal();
	    return true;
    }

    private static async void PairDevice_Internal()
    {
        try
        {
            // The token source exists before the first await, so CancelPairing works while the
            // code is still being requested. That request does not get the token, so the code is
            // still announced, and the exchange loop then throws at its first check.
            _cts = new CancellationTokenSource();

            var generateResponse = await GetPairingCode();
            await Awaiters.EndOfFrame;
            E_PairingCodeReceived.InvokeIfNotNull(generateResponse.PairingCode);

            var exchangeResponse = await GetUserCredentialsForPairingCode(generateResponse.PairingCode, _cts.Token);
            
            await Awaiters.EndOfFrame;
            // Only PublicId is taken from the exchange reply; the other arguments are zeros and
            // empty strings.
            E_OnLoginSuccess.InvokeIfNotNull(new LogInData(0, 0, "", "", exchangeResponse.PublicId, ""));
        }
        catch (OperationCanceledException e)
        {
            await Awaiters.EndOfFrame;
            E_OnLoginCancelled.InvokeIfNotNull();
        }
        catch(Exception err)
        {
            await Awaiters.EndOfFrame;
            E_OnLoginFailed.InvokeIfNotNull(new LogInData(0, 0, "Failed to pair device", "", "", ""));
        }
        finally
        {
            // Clearing both values here, whatever the outcome, lets the next PairDevice call start
            // a new run.
            _cts = null;
            IsPairing = false;
        }
    }
    
    public static void CancelPairing()
    {
        // Does nothing when no pairing is running, because _cts is null then.
        _cts?.Cancel();
    }

    /// <summary>
    /// Returns false when no LogInData is stored; otherwise the stored data goes to the success
    /// listeners right away.
    /// </summary>
    public static bool TryRenewSession() {
	    var lastLogin = LogInData.LoadFromPrefs();
	    if (lastLogin != null) {
		    E_OnLoginSuccess.InvokeIfNotNull(lastLogin);
		    return true;
	    }
	    
	    return false;
    }
    
    public static void UnpairDevice() {
	    LogInData.RemoveFromPrefs();
    }
}

/// <summary>
/// Adds the app instance id to both the form and the query string, for example base "a=b" becomes
/// "a=b&amp;appInstanceId=" followed by the id.
/// </summary>
public class DeviceAuthRequest : AuthenticationRequest {
	public DeviceAuthRequest(string login) {
		Login = login;
	}
	
	public override WWWForm ToWWWForm() {
		WWWForm result = base.ToWWWForm();
		result.AddField("appInstanceId", GlobalInitializer.AppInstanceId);
		return result;
	}
	
	public override string GetQueryString() {
		return base.GetQueryString() + "&appInstanceId=" + GlobalInitializer.AppInstanceId;
	}
}

/// <summary>
/// Holds the pairing code read from the generatePairingCodeV2 JSON reply.
/// </summary>
class PairingCodeResponse : PortalResponse
{
    public string PairingCode;
}
/// <summary>
/// Holds the PublicId read from the exchangeCredentialsV2 JSON reply.
/// </summary>
class ExchangeCredentialsResponse : PortalResponse
{
    public string PublicId;
}
