// Stand-in for the ZPlayerPrefs plug-in (encrypted PlayerPrefs): the values go to UnityEngine.PlayerPrefs as they are.
using UnityEngine;

public static class ZPlayerPrefs
{
    public static bool HasKey(string key) => PlayerPrefs.HasKey(key);

    public static string GetString(string key) => PlayerPrefs.GetString(key);

    public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

    public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

    public static void DeleteAll() => PlayerPrefs.DeleteAll();

    public static void Save() => PlayerPrefs.Save();
}
