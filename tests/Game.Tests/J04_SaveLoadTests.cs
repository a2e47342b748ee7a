/*
 * Checks that game progress is written to PlayerPrefs as it changes and read back on the next
 * start, and what happens with no save or an outdated one. FirstScene.Create and EngineLoop.Reset
 * set up and tear down the game, so a restart can be simulated. Whiteboard builds the freeplay
 * status display that shows saved progress. Saves are counted through
 * GameStateController.OnGameSaved and checked as raw prefixed keys.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J04_SaveLoadTests : GameTest
    {
        const string Prefix = "RickAndMortySimSave-";

        static CassetteData Tape(string name)
        {
            CassetteData tape = ScriptableObject.CreateInstance<CassetteData>();
            tape.cassetteName = name;
            return tape;
        }

        // The freeplay whiteboard as the garage scene holds it.
        static FreeplayWhiteboardText Whiteboard(params CassetteData[] tapes)
        {
            GameObject go = new GameObject("Whiteboard");
            go.SetActive(false);
            TextMeshPro text = go.AddComponent<TextMeshPro>();
            // Five slots; below they read as tapes found, two zeros, Jerry's state and another
            // zero.
            text.text = "{0}, {1}, {2}, {3}, {4}";
            FreeplayWhiteboardText board = go.AddComponent<FreeplayWhiteboardText>();
            // Fields are set while inactive, so the board has them when it wakes.
            JobScene.Set(board, "statusText", text);
            JobScene.Set(board, "allCassetteData", new List<CassetteData>(tapes));
            go.SetActive(true);
            return board;
        }

        [Fact]
        public void ProgressSavedDuringPlayIsLoadedOnTheNextStart()
        {
            FirstScene.Create();
            CassetteData tapeA = Tape("A"), tapeB = Tape("B");
            FreeplayWhiteboardText board = Whiteboard(tapeA, tapeB);
            int saves = 0;
            GameStateController.OnGameSaved += () => saves++;

            // Each call saves once: playing tape A, finding Jerry and skipping the first death.
            board.TapePlayed(tapeA);
            board.JerryUpdate(FreeplayWhiteboardText.JerryEnum.found);
            new GameObject("DeathPhone").AddComponent<DeathPhoneController>().SkipFirstDeath();

            Assert.Equal(3, saves);
            Assert.Equal("A", PlayerPrefs.GetString(Prefix + "CassettesFound"));
            Assert.Equal(1, PlayerPrefs.GetInt(Prefix + "JerryState"));
            Assert.Equal(1, PlayerPrefs.GetInt(Prefix + "LastPlayedDeathPhoneClip"));
            Assert.Equal("1 of 2, 0, 0, Creamed up, 0", board.GetComponent<TextMeshPro>().text);

            // Reset plus a new first scene simulate a restart; the new board's text and the clip
            // number come from the loaded save.
            EngineLoop.Reset();
            FirstScene.Create();
            FreeplayWhiteboardText restarted = Whiteboard(tapeA, tapeB);
            EngineLoop.RunFrames(1);

            Assert.Equal(1, GlobalStorage.Instance.GameStateData.LastPlayedDeathPhoneClip);
            Assert.Equal("1 of 2, 0, 0, Creamed up, 0", restarted.GetComponent<TextMeshPro>().text);
        }

        [Fact]
        public void AFoundNameNoLongerListedIsDroppedAndTheNextTapeIsSaved()
        {
            FirstScene.Create();
            // Gone is not among the listed tapes, so playing B saves A, drops Gone and appends B.
            GlobalStorage.Instance.GameStateData.SetCassettesFound("A|Gone");
            CassetteData tapeA = Tape("A"), tapeB = Tape("B");
            FreeplayWhiteboardText board = Whiteboard(tapeA, tapeB);
            int saves = 0;
            GameStateController.OnGameSaved += () => saves++;

            board.TapePlayed(tapeB);

            Assert.Equal(1, saves);
            Assert.Equal("A|B", PlayerPrefs.GetString(Prefix + "CassettesFound"));
        }

        [Fact]
        public void SerializerWritesSevenPrefixedKeysReadsThemBackAndClearsOnlyThose()
        {
            SaveStateData save = new SaveStateData();
            save.SetCurrentProgressionStageName("Stage2");
            save.SetShootoutHighScore(40);
            save.SetMicroverseBatteryHighScore(7);
            save.SetYearsInTroy(12);
            save.SetJerryState(2);
            save.SetCassettesFound("A|B");
            save.SetLastPlayedDeathPhoneClip(3);
            // Not a save key, so it must survive ClearPlayerPrefs.
            PlayerPrefs.SetInt("Volume", 5);

            SaveStatePlayerPrefsSerializer.Save(save);
            SaveStateData read = SaveStatePlayerPrefsSerializer.Load(null);

            Assert.Equal(("Stage2", 40, 7, 12, 2, "A|B", 3), (read.CurrentProgressionStageName, read.ShootoutHighScore, read.MicroverseBatteryHighScore,
                read.YearsInTroy, read.JerryState, read.CassettesFound, read.LastPlayedDeathPhoneClip));
            Assert.Equal(40, PlayerPrefs.GetInt(Prefix + "ShootoutHighScore"));

            // After clearing, loading gives defaults, a null stage name and -1 years, and
            // SaveLoad.Load finds nothing.
            SaveStatePlayerPrefsSerializer.ClearPlayerPrefs();
            read = SaveStatePlayerPrefsSerializer.Load(null);

            Assert.Null(read.CurrentProgressionStageName);
            Assert.Equal(-1, read.YearsInTroy);
            Assert.Equal(5, PlayerPrefs.GetInt("Volume"));
            Assert.Null(SaveLoad.Load());
        }

        [Fact]
        public void WithNoSaveTheGameStartsBlankAndStateInMemoryIsNotReloaded()
        {
            FirstScene.Create();
            Assert.Equal(string.Empty, GlobalStorage.Instance.GameStateData.CurrentProgressionStageName);
            Assert.Equal(0, GlobalStorage.Instance.GameStateData.LastPlayedDeathPhoneClip);

            // The stored 99 differs from the in-memory 30, so a reload would show.
            GlobalStorage.Instance.GameStateData.SetYearsInTroy(30);
            PlayerPrefs.SetInt(Prefix + "YearsInTroy", 99);
            new GameObject("GameStateIniter").AddComponent<GameStateIniter>();

            Assert.Equal(30, GlobalStorage.Instance.GameStateData.YearsInTroy);
        }

        [Fact]
        public void SavingBeforeAnyLoadWarnsAndWritesNothing()
        {
            // lastSaveState is static and set by any earlier load in this run; the game never clears it.
            typeof(GameStateController).GetField("lastSaveState", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // A blank state is in storage, but no save state has been created.
            GlobalStorage.Instance.SetGameStateData(GameStateController.BuildBlankGameState());
            List<string> warnings = Brains.Logs(LogType.Warning);
            bool saved = false;
            GameStateController.OnGameSaved += () => saved = true;

            // Expected to warn with this text, raise no saved event and write no keys.
            GameStateController.SaveState();

            Assert.Equal(new[] { "Save state was not created so save could be done" }, warnings);
            Assert.False(saved);
            Assert.False(PlayerPrefs.HasKey(Prefix + "CurrentProgressionStageName"));
        }
    }
}
