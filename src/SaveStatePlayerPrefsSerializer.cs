using UnityEngine;

/// <summary>
/// Stores each SaveStateData field under its own prefixed PlayerPrefs key; Save, Load and
/// ClearPlayerPrefs must all list the same keys.
/// </summary>
public static class SaveStatePlayerPrefsSerializer
{
    // PlayerPrefs keys
    private const string CURRENT_PROGRESSION_STAGE_NAME_KEY = "CurrentProgressionStageName";
    private const string SHOOTOUT_HIGH_SCORE_KEY = "ShootoutHighScore";
    private const string MICROVERSE_BATTERY_HIGH_SCORE_KEY = "MicroverseBatteryHighScore";
    private const string YEARS_IN_TROY_KEY = "YearsInTroy";
    private const string JERRY_STATE_KEY = "JerryState";
    private const string CASSETTES_FOUND_KEY = "CassettesFound";
    private const string LAST_PLAYED_DEATH_PHONE_CLIP_KEY = "LastPlayedDeathPhoneClip";

    // Writes sim-specific SaveStateData to PlayerPrefs
    public static void Save(SaveStateData saveState)
    {
        SetString(saveState.CurrentProgressionStageName, CURRENT_PROGRESSION_STAGE_NAME_KEY);
        SetInt(saveState.ShootoutHighScore, SHOOTOUT_HIGH_SCORE_KEY);
        SetInt(saveState.MicroverseBatteryHighScore, MICROVERSE_BATTERY_HIGH_SCORE_KEY);
        SetInt(saveState.YearsInTroy, YEARS_IN_TROY_KEY);
        SetInt(saveState.JerryState, JERRY_STATE_KEY);
        SetString(saveState.CassettesFound, CASSETTES_FOUND_KEY);
        SetInt(saveState.LastPlayedDeathPhoneClip, LAST_PLAYED_DEATH_PHONE_CLIP_KEY);

        // Save the player pref files after update to ensure save data persists
        PlayerPrefs.Save();
    }

    // Returns SaveStateData populated with relevant keys from PlayerPrefs
    public static SaveStateData Load(GameStateData protoGameState)
    {
        // Missing keys come back as -1 for ints and null for strings, not the SaveStateData
        // defaults of 0 and empty.
        SaveStateData saveState = new SaveStateData();

        saveState.SetCurrentProgressionStageName(GetString(CURRENT_PROGRESSION_STAGE_NAME_KEY));
        saveState.SetShootoutHighScore(GetInt(SHOOTOUT_HIGH_SCORE_KEY));
        saveState.SetMicroverseBatteryHighScore(GetInt(MICROVERSE_BATTERY_HIGH_SCORE_KEY));
        saveState.SetYearsInTroy(GetInt(YEARS_IN_TROY_KEY));
        saveState.SetJerryState(GetInt(JERRY_STATE_KEY));
        saveState.SetCassettesFound(GetString(CASSETTES_FOUND_KEY));
        saveState.SetLastPlayedDeathPhoneClip(GetInt(LAST_PLAYED_DEATH_PHONE_CLIP_KEY));

        return saveState;
    }

    // Clears specific player prefs
    public static void ClearPlayerPrefs()
    {
        // Keys pass through the same prefix as Save, so each deletion removes the entry Save
        // wrote; other PlayerPrefs entries stay.
        PlayerPrefs.DeleteKey(GetPlayerPrefsKey(CURRENT_PROGRESSION_STAGE_NAME_KEY));
        PlayerPrefs.DeleteKey(GetPlayerPrefsKey(SHOOTOUT_HIGH_SCORE_KEY));
        PlayerPrefs.DeleteKey(GetPlayerPrefsKey(MICROVERSE_BATTERY_HIGH_SCORE_KEY));
        PlayerPrefs.DeleteKey(GetPlayerPrefsKey(YEARS_IN_TROY_KEY));
        PlayerPrefs.DeleteKey(GetPlayerPrefsKey(JERRY_STATE_KEY));
        PlayerPrefs.DeleteKey(GetPlayerPrefsKey(CASSETTES_FOUND_KEY));
        PlayerPrefs.DeleteKey(GetPlayerPrefsKey(LAST_PLAYED_DEATH_PHONE_CLIP_KEY));
    }

    // Sets a bool value to a player pref key
    private static void SetBool(bool value, string key)
    {
        string playerPrefsKey = GetPlayerPrefsKey(key);

        PlayerPrefs.SetInt(playerPrefsKey, value ? 1 : 0);
    }

    // Gets a bool value from a player pref key
    private static bool GetBool(string key)
    {
        string playerPrefsKey = GetPlayerPrefsKey(key);
        // A stored 1 reads as true; any other stored value, or a missing key, reads as false.
        if (PlayerPrefs.HasKey(playerPrefsKey))
        {
            return (PlayerPrefs.GetInt(playerPrefsKey) == 1);
        }

        return false;
    }

    // Sets an int value to a player pref key
    private static void SetInt(int value, string key)
    {
        string playerPrefsKey = GetPlayerPrefsKey(key);
        PlayerPrefs.SetInt(playerPrefsKey, value);
    }

    // Gets an int value from a player pref key
    private static int GetInt(string key)
    {
        string playerPrefsKey = GetPlayerPrefsKey(key);
        if (PlayerPrefs.HasKey(playerPrefsKey))
        {
            return (PlayerPrefs.GetInt(playerPrefsKey));
        }

        // -1 marks a value never saved, distinct from a stored 0.
        return -1;
    }

    // Sets a string value to a player pref key
    private static void SetString(string value, string key)
    {
        string playerPrefsKey = GetPlayerPrefsKey(key);
        PlayerPrefs.SetString(playerPrefsKey, value);
    }

    // Gets a string value from a player pref key
    private static string GetString(string key)
    {
        string playerPrefsKey = GetPlayerPrefsKey(key);
        if (PlayerPrefs.HasKey(playerPrefsKey))
        {
            return PlayerPrefs.GetString(playerPrefsKey);
        }

        // null marks a missing key, distinct from a stored empty string.
        return null;
    }

    // Returns the save key used for platform-specific saving
    private static string GetPlayerPrefsKey(string key)
    {
        // Every key gets this prefix; changing it leaves existing saves under keys that are no
        // longer read.
        string gameKey = "RickAndMortySimSave-";
        return gameKey + key;
    }
}
