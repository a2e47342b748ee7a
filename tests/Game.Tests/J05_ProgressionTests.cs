/*
 * Drives the progression system through a built start scene. Each test moves the current stage by
 * direct SetStage calls, by brain effects or by the saved stage name. It then checks the current
 * index, the index events collected in changes, the saved name and the objects that activators
 * switch. Stage assets are loaded by number, and the tests expect StageN to sit at index N-1:
 * Stage2 gives index 1 and Stage3 gives 2. StartGame builds the first scene before it subscribes,
 * so start-up index changes never reach changes.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;
using Timing = LanlaLin.Brain.BrainEffect.EffectTimingModes;

namespace Game.Tests
{
    public class J05_ProgressionTests : GameTest
    {
        /// <summary>
        /// Lines printed by the brain Log effects, in the order they ran; assertions compare the
        /// whole list, so an extra or early line fails.
        /// </summary>
        readonly List<string> said = Brains.Said();
        /// <summary>
        /// Each new index reported by OnProgressionIndexChanged, in order; an empty list means no
        /// change was announced.
        /// </summary>
        readonly List<int> changes = new List<int>();

        /// <summary>
        /// Loads a stage asset by the number in its resource path; the tests treat StageN as index
        /// N-1 in the manager's list.
        /// </summary>
        static ProgressionStageData Stage(int i)
        {
            return Resources.Load<ProgressionStageData>("Progression/Stages/Stage" + i);
        }

        /// <summary>
        /// Reads the stage name straight from the PlayerPrefs key, so assertions see what was
        /// persisted rather than the in-memory game state.
        /// </summary>
        static string Saved
        {
            get { return PlayerPrefs.GetString("RickAndMortySimSave-CurrentProgressionStageName"); }
        }

        void StartGame()
        {
            FirstScene.Create();
            // The subscription comes after Create, so an index set during start-up is not
            // recorded; the first test confirms the index is 0 before anything runs.
            ProgressionManager.Instance.OnProgressionIndexChanged += changes.Add;
        }

        /// <summary>
        /// Configures the activator while its object is inactive and activates it last, so its
        /// enable-time check sees every field; an AtOrAfter activator on Stage2 leaves its target
        /// off at index 0.
        /// </summary>
        static GameObject Activator(GameObject target, ProgressionBasedActivator.Condition condition, bool stateToSet, params ProgressionStageData[] stages)
        {
            GameObject go = new GameObject("Activator " + condition);
            go.SetActive(false);
            ProgressionBasedActivator activator = go.AddComponent<ProgressionBasedActivator>();
            JobScene.Set(activator, "targetObject", target);
            JobScene.Set(activator, "condition", condition);
            JobScene.Set(activator, "stateToSet", stateToSet);
            JobScene.Set(activator, "referenceProgressionStages", stages);
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void ABrainMovesTheStoryOnWhichIsSavedAndWakesWaitsAndActivators()
        {
            StartGame();
            Assert.Equal(0, ProgressionManager.Instance.CurrentProgressionIndex);
            GameObject garageDoor = new GameObject("GarageDoor");
            Activator(garageDoor, ProgressionBasedActivator.Condition.AtOrAfter, true, Stage(2));
            Assert.False(garageDoor.activeSelf);
            // The brain first waits for Stage2 to complete, then logs; its third effect sets
            // Stage2 after a 0.5 s delay, so the wait can only end once that set has run.
            Brains.Object("Story", Brains.Data("Story", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Progression>("WaitForProgressionStageToBeComplete", Stage(2)), Brains.Log("stage 2 reached").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Progression>("SetCurrentProgressionStage", Stage(2)).With(Timing.Normal, 0.5f))),
                typeof(BrainControlledModule_Progression)).SetActive(true);

            // At 0.3 s the delayed set has not fired, so nothing has been logged.
            EngineLoop.RunSeconds(0.3f);
            Assert.Empty(said);

            // By 0.8 s the set has run: index 1, one change event, Stage2 saved, the door
            // activated by its AtOrAfter activator and the wait released to log.
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(1, ProgressionManager.Instance.CurrentProgressionIndex);
            Assert.Equal(new[] { 1 }, changes);
            Assert.Equal("Stage2", Saved);
            Assert.True(garageDoor.activeSelf);
            Assert.Equal(new[] { "stage 2 reached" }, said);
        }

        [Fact]
        public void AManagerReachedBeforeItsAwakeStillLoadsTheStageList()
        {
            // Both components go onto an inactive object and start together, so the manager may be
            // reached before its own Awake; ProgressionList must still be loaded and SetStage must
            // work.
            GameObject go = new GameObject("GameState");
            go.SetActive(false);
            go.AddComponent<GameStateIniter>();
            go.AddComponent<ProgressionManager>();
            go.SetActive(true);

            Assert.NotNull(ProgressionManager.Instance.ProgressionList);
            ProgressionManager.Instance.SetStage(Stage(2));
            Assert.Equal(1, ProgressionManager.Instance.CurrentProgressionIndex);
        }

        [Fact]
        public void AStageBeforeTheSavedOneIsNotSavedButStillBecomesCurrent()
        {
            StartGame();
            List<string> logs = Brains.Logs(LogType.Log);
            // Setting Stage3 then Stage1: the lower stage still becomes current (index 0, changes
            // 2 then 0), but the save keeps Stage3 and an info log gives the reason.
            ProgressionManager.Instance.SetStage(Stage(3));

            ProgressionManager.Instance.SetStage(Stage(1));

            Assert.Contains("Set to a progressionStage lower than the one in the save state, not saving.", logs);
            Assert.Equal("Stage3", Saved);
            Assert.Equal(0, ProgressionManager.Instance.CurrentProgressionIndex);
            Assert.Equal(new[] { 2, 0 }, changes);
        }

        [Fact]
        public void TheStageIsTakenFromTheSavedNameAndAnUnknownNameChangesNothing()
        {
            // Seeding the preference before StartGame makes the manager start at Stage3, index 2,
            // with no recorded change event.
            PlayerPrefs.SetString("RickAndMortySimSave-CurrentProgressionStageName", "Stage3");
            StartGame();
            Assert.Equal(2, ProgressionManager.Instance.CurrentProgressionIndex);

            // A name matching no stage leaves the index at 2 and raises no event.
            GlobalStorage.Instance.GameStateData.SetCurrentProgressionStageName("Stage9");
            ProgressionManager.Instance.UpdateCurrentStageBasedOnGameState();
            Assert.Equal(2, ProgressionManager.Instance.CurrentProgressionIndex);

            // An empty name resets to index 0, the only change recorded in this test.
            GlobalStorage.Instance.GameStateData.SetCurrentProgressionStageName(string.Empty);
            ProgressionManager.Instance.UpdateCurrentStageBasedOnGameState();
            Assert.Equal(0, ProgressionManager.Instance.CurrentProgressionIndex);
            Assert.Equal(new[] { 0 }, changes);
        }

        [Fact]
        public void ExactStageWaitsCompleteAtOnceOrOnTheMatchingChange()
        {
            StartGame();
            // Three waits in one node: exact Stage1 already holds at index 0, so "at 1" logs at
            // once, while the Stage3 wait and the not-Stage1 wait stay pending until the index
            // moves.
            Brains.Object("Story", Brains.Data("Waits", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Progression>("WaitForExactProgressionStageToBeActive", Stage(1)), Brains.Log("at 1").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Progression>("WaitForExactProgressionStageToBeActive", Stage(3)).With(Timing.Normal), Brains.Log("at 3").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Progression>("WaitForExactProgressionStageToNotBeActive", Stage(1)).With(Timing.Normal), Brains.Log("left 1").With(Timing.AfterPrevious))),
                typeof(BrainControlledModule_Progression)).SetActive(true);
            EngineLoop.RunFrames(3);
            Assert.Equal(new[] { "at 1" }, said);

            // Moving to Stage2 releases only the not-Stage1 wait.
            ProgressionManager.Instance.SetStage(Stage(2));
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "at 1", "left 1" }, said);

            // Stage3 then releases the last wait, so the logs follow stage order rather than the
            // order of the effects.
            ProgressionManager.Instance.SetStage(Stage(3));
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "at 1", "left 1", "at 3" }, said);
        }

        [Fact]
        public void ActivatorsFollowTheirConditionAndStopListeningOnceDestroyed()
        {
            StartGame();
            GameObject atTwo = new GameObject("AtTwo"), hiddenBeforeThree = new GameObject("HiddenBeforeThree"), enabledFromTwo = new GameObject("EnabledFromTwo");
            // At Stage2 turns its target on at exactly index 1; Before Stage3 with stateToSet
            // false hides its target while earlier than Stage3; the enabler shows its object from
            // Stage2 and hides it before.
            Activator(atTwo, ProgressionBasedActivator.Condition.At, true, Stage(2));
            GameObject before = Activator(hiddenBeforeThree, ProgressionBasedActivator.Condition.Before, false, Stage(3));
            GameObject enabler = new GameObject("Enabler");
            enabler.SetActive(false);
            EnableObjectBasedOnProgression enable = enabler.AddComponent<EnableObjectBasedOnProgression>();
            JobScene.Set(enable, "objectToEnable", enabledFromTwo);
            JobScene.Set(enable, "progressionStage", Stage(2));
            JobScene.Set(enable, "disableObjectIfNotProgressedFarEnough", true);
            enabler.SetActive(true);
            Assert.Equal((false, false, false), (atTwo.activeSelf, hiddenBeforeThree.activeSelf, enabledFromTwo.activeSelf));

            ProgressionManager.Instance.SetStage(Stage(2));
            Assert.Equal((true, false, true), (atTwo.activeSelf, hiddenBeforeThree.activeSelf, enabledFromTwo.activeSelf));

            // Two listeners are destroyed and enabledFromTwo is cleared by hand, with a frame run
            // so the destruction completes; at Stage3 those two targets must stay off, while
            // atTwo, still listening, turns off.
            Object.Destroy(before);
            Object.Destroy(enabler);
            enabledFromTwo.SetActive(false);
            EngineLoop.RunFrames(1);
            ProgressionManager.Instance.SetStage(Stage(3));
            Assert.Equal((false, false, false), (atTwo.activeSelf, hiddenBeforeThree.activeSelf, enabledFromTwo.activeSelf));
        }
    }
}
