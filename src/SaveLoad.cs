// Persists the save state through the declared PlayerPrefs form, so a save outlives the program.
public static class SaveLoad
{
    public static void Save(SaveStateData saveState)
    {
        SaveStatePlayerPrefsSerializer.Save(saveState);
    }

    // Null when nothing was saved: Save always writes the stage name, so a missing one (read back as null)
    // means there is no save.
    public static SaveStateData Load()
    {
        SaveStateData saveState = SaveStatePlayerPrefsSerializer.Load(null);
        return saveState.CurrentProgressionStageName != null ? saveState : null;
    }
}
