/*
 * Wraps Unity PlayerPrefs with named key constants and typed helpers. Getters return null for a
 * missing key instead of the PlayerPrefs default, so callers can tell never-saved from zero. Every
 * save writes to disk at once through PlayerPrefs.Save.
 */
using UnityEngine;

public static class SaveManager
{
    public const string LastCode = "LastCode";
    public const string LastScrollBarValue = "LastScrollBarValue";
    public const string LastHint = "LastHint";
    public const string LastRouteID = "LastRouteID";
    public const string LastCurrentObjectID = "LastCurrentObjectID";

    public static void SaveStringValue(string valueName, string value)
    {
        PlayerPrefs.SetString(valueName, value);
        PlayerPrefs.Save();
    }

    public static string GetStringValue(string valueName)
    {
        if (PlayerPrefs.HasKey(valueName))
            return PlayerPrefs.GetString(valueName);

        return null;
    }

    public static float? GetFloatValue(string valueName)
    {
        if (PlayerPrefs.HasKey(valueName))
            return PlayerPrefs.GetFloat(valueName);

        return null;
    }

    public static void SaveFloatValue(string valueName, float value)
    {
        PlayerPrefs.SetFloat(valueName, value);
        PlayerPrefs.Save();
    }

    public static int? GetIntValue(string valueName)
    {
        if (PlayerPrefs.HasKey(valueName))
            return PlayerPrefs.GetInt(valueName);

        return null;
    }

    public static void SaveIntValue(string valueName, int value)
    {
        PlayerPrefs.SetInt(valueName, value);
        PlayerPrefs.Save();
    }

    public static void ResetValue(string valueName)
    {
        // Unlike the save helpers, deleting does not call PlayerPrefs.Save itself.
        PlayerPrefs.DeleteKey(valueName);
    }


    public static void ResetAllValues()
    {
        PlayerPrefs.DeleteAll();
    }
}
