/*
 * Holds one login result and keeps it in ZPlayerPrefs as a pipe-separated string. ToParamString
 * writes six fields in a fixed order, and the string constructor reads them back by position, so
 * the two must change together. LoadFromPrefs marks a restored record as a session renewal and
 * returns null when the key is missing or parsing fails. SaveInPrefs ignores any failure.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class LogInData
{
    static readonly string PREFS_KEY = "LoginData";

    public int RequestID { get; private set; }
    public int Code { get; private set; }
    public string Error { get; private set; }
    public string UserName { get; private set; }
    public string PrimaryCredential { get; private set; }
    public string SecondaryCredential { get; private set; }
    public bool IsSessionRenew { get; set; }

    public LogInData(int requestId, int code, string error, string userName = "", string primaryCredential = "", string secondaryCredential = "")
    {
        RequestID = requestId;
        Code = code;
        Error = error;
        UserName = userName;
        PrimaryCredential = primaryCredential;
        SecondaryCredential = secondaryCredential;
    }

    public LogInData(string paramString)
    {
        // Only the first two tokens are required, and fields past the end stay null. For example,
        // "3|200" gives RequestID 3, Code 200 and a null Error.
        string[] paramStringTokens = paramString.Split('|');

        RequestID = Int32.Parse(paramStringTokens[0]);
        Code = Int32.Parse(paramStringTokens[1]);

        if (paramStringTokens.Length > 2)
        {
            Error = paramStringTokens[2];
        }

        if (paramStringTokens.Length > 3)
        {
            UserName = paramStringTokens[3];
        }

        if (paramStringTokens.Length > 4)
        {
            PrimaryCredential = paramStringTokens[4];
        }

        if (paramStringTokens.Length > 5)
        {
            SecondaryCredential = paramStringTokens[5];
        }
    }

    public string ToParamString()
    {
        return StringExtensions.Form("{0}|{1}|{2}|{3}|{4}|{5}",
            RequestID, Code, Error, UserName, PrimaryCredential, SecondaryCredential);
    }

    public override string ToString()
    {
        return string.Format("\nRequestID: {0} \nCode: {1} \nError: {2} \nUserName: {3} \nPrimCred: {4} \nSecCred: {5}",
        RequestID, Code, Error, UserName, PrimaryCredential, SecondaryCredential);
    }

    public static LogInData LoadFromPrefs()
    {
        try
        {
            LogInData logInData;
            if (ZPlayerPrefs.HasKey(PREFS_KEY))
            {
                logInData = new LogInData(ZPlayerPrefs.GetString(PREFS_KEY));
                // IsSessionRenew is not part of the stored string, so it is set here, and only
                // records read back from storage carry it.
                logInData.IsSessionRenew = true;
            }
            else
            {
                logInData = null;
            }
            return logInData;
        }
        catch
        {
            return null;
        }
    }

    public static void SaveInPrefs(LogInData logInData)
    {
        try
        {
            ZPlayerPrefs.SetString(PREFS_KEY, logInData.ToParamString());
        }
        catch { }
    }

    public static void RemoveFromPrefs()
    {
        ZPlayerPrefs.DeleteKey(PREFS_KEY);
    }
}
