/*
 * Loads saved progress into the global game state and writes that state back to storage. LoadState
 * starts from blank defaults, overlays whatever SaveLoad.Load returns, installs the result in
 * GlobalStorage, then copies it into the static lastSaveState snapshot. SaveState refreshes that
 * snapshot from the current global state, persists it and raises OnGameSaved. LoadState must
 * therefore run before SaveState, because until then lastSaveState is null and a save only logs a
 * warning.
 */
using System;
using UnityEngine;

/// <summary>
/// Saves and loads the game state
/// </summary>
public class GameStateController
{

    // Event that gets raised when a game save happens
    public static Action OnGameSaved;


    // Private Fields
    static SaveStateData lastSaveState;


    public GameStateController()
    {
        // Use SaveState() and LoadState()
    }


    public static void SaveState()
    {
		// With saving unsupported this returns before anything is written, so OnGameSaved is not
		// raised either.
		if (!GlobalStorage.SupportSaving)
			return;
			
        // The snapshot object from the last load is reused, and each of its seven fields is
        // overwritten with the live value before writing.
        if (lastSaveState != null)
        {
            //Build updated save state from game state
            GameStateData gameStateData = GlobalStorage.Instance.GameStateData;

            lastSaveState.SetCurrentProgressionStageName(gameStateData.CurrentProgressionStageName);
            lastSaveState.SetShootoutHighScore(gameStateData.ShootoutHighScore);
            lastSaveState.SetMicroverseBatteryHighScore(gameStateData.MicroverseBatteryHighScore);
            lastSaveState.SetYearsInTroy(gameStateData.YearsInTroy);
            lastSaveState.SetJerryState(gameStateData.JerryState);
            lastSaveState.SetCassettesFound(gameStateData.CassettesFound);
            lastSaveState.SetLastPlayedDeathPhoneClip(gameStateData.LastPlayedDeathPhoneClip);

            // Subscribers to OnGameSaved are notified only after this call returns.
            SaveLoad.Save(lastSaveState);

            // Fire saved event
            if (OnGameSaved != null)
                OnGameSaved();
        }
        else
        {
            Debug.LogWarning("Save state was not created so save could be done");
        }
    }


    public static void LoadState()
    {
        // Starting from defaults means a null load, with no save present, yields a fresh game:
        // empty stage name and cassettes, zero scores and clip index, and JerryState notStarted.
        GameStateData defaultGameState = BuildBlankGameState();
        SaveStateData saveStateData = SaveLoad.Load();
        
        if (saveStateData != null)
        {
            defaultGameState = ApplySaveStateToGameState(defaultGameState, saveStateData);
        }

		// This has to come before BuildFullSaveState, which reads the snapshot values back out of
		// GlobalStorage.
		GlobalStorage.Instance.SetGameStateData(defaultGameState);

        BuildFullSaveState();
    }


    static void BuildFullSaveState()
    {
        // A new snapshot object replaces any earlier one on every load.
        lastSaveState = new SaveStateData();

        GameStateData gameStateData = GlobalStorage.Instance.GameStateData;

        lastSaveState.SetCurrentProgressionStageName(gameStateData.CurrentProgressionStageName);
        lastSaveState.SetShootoutHighScore(gameStateData.ShootoutHighScore);
        lastSaveState.SetMicroverseBatteryHighScore(gameStateData.MicroverseBatteryHighScore);
        lastSaveState.SetYearsInTroy(gameStateData.YearsInTroy);
        lastSaveState.SetJerryState(gameStateData.JerryState);
        lastSaveState.SetCassettesFound(gameStateData.CassettesFound);
        lastSaveState.SetLastPlayedDeathPhoneClip(gameStateData.LastPlayedDeathPhoneClip);
    }


    public static GameStateData BuildBlankGameState()
    {
        GameStateData defaultGameState = new GameStateData();

        defaultGameState.SetCurrentProgressionStageName(string.Empty);
        defaultGameState.SetShootoutHighScore(0);
        defaultGameState.SetMicroverseBatteryHighScore(0);
        defaultGameState.SetYearsInTroy(0);
        defaultGameState.SetJerryState(FreeplayWhiteboardText.JerryEnum.notStarted);
        // An empty string is the stored form of "no cassettes found", matching the string overload
        // of SetCassettesFound.
        defaultGameState.SetCassettesFound(string.Empty);
        defaultGameState.SetLastPlayedDeathPhoneClip(0);

        return defaultGameState;
    }


    /// <summary>
    /// The passed-in instance is mutated and then returned, so no second GameStateData is created.
    /// </summary>
    static GameStateData ApplySaveStateToGameState(GameStateData gameStateData, SaveStateData saveStateData)
    {
        gameStateData.SetCurrentProgressionStageName(saveStateData.CurrentProgressionStageName);
        gameStateData.SetShootoutHighScore(saveStateData.ShootoutHighScore);
        gameStateData.SetMicroverseBatteryHighScore(saveStateData.MicroverseBatteryHighScore);
        gameStateData.SetYearsInTroy(saveStateData.YearsInTroy);
        gameStateData.SetJerryState(saveStateData.JerryState);
        gameStateData.SetCassettesFound(saveStateData.CassettesFound);
        gameStateData.SetLastPlayedDeathPhoneClip(saveStateData.LastPlayedDeathPhoneClip);

        return gameStateData;
    }

}
