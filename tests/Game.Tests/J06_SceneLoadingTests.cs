/*
 * Checks scene loading against the engine's scene manager. FadeAndLoadScene fades the screen,
 * removes scene and transient objects and switches the active scene. The MultiSceneController then
 * loads the game's other scenes one at a time and activates their SceneControllers. The loaded
 * scenes hold no content, so each test builds the root a scene file would hold once that scene
 * reports loaded. errors gathers error and exception logs, and most tests end by matching it
 * against the expected messages. The brain modules for scene waits and screen fades are called
 * directly with hand-built effect instances.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LanlaLin;
using LanlaLin.Brain;
using LanlaLin.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class J06_SceneLoadingTests : GameTest
    {
        /// <summary>
        /// Error and exception messages logged during the test, in order; several assertions
        /// compare it whole.
        /// </summary>
        readonly List<string> errors;

        // Logged after the base constructor has cleared the previous test's objects.
        public J06_SceneLoadingTests()
        {
            errors = JobScene.Logs(LogType.Error, LogType.Exception);
        }

        // What a scene file would hold: one root with its SceneController and inactive content.
        static SceneController BuildSceneRoot(string sceneName)
        {
            GameObject root = new GameObject(sceneName + "Root");
            // Reflection sets GameObject's private sceneHandle so the new root counts as part of
            // the named, already loaded scene rather than the active one.
            typeof(GameObject).GetField("sceneHandle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(root, SceneManager.GetSceneByName(sceneName).handle);
            GameObject content = new GameObject("Content");
            // Content starts inactive; tests read child 0's activeSelf to see whether the
            // SceneController has activated its scene.
            content.SetActive(false);
            content.transform.SetParent(root.transform, false);
            return root.AddComponent<SceneController>();
        }

        [Fact]
        public void FadeAndLoadSceneFadesOutCleansUpLoadsTheSceneAndItsAdditiveScenesFollow()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            EngineLoop.RunFrames(2);
            GameObject sceneProp = new GameObject("Sofa");
            GameObject spawned = new GameObject("Spawned");
            spawned.transform.SetParent(GlobalStorage.Instance.TransientRoot, false);
            // Counts OnAllScenesLoaded; exactly one firing is expected once both additive scenes
            // are in.
            int allLoaded = 0;
            GlobalStorage.Instance.MultiSceneController.OnAllScenesLoaded += controller => allLoaded++;

            GlobalStorage.Instance.FadeAndLoadScene(Scenes.RICKS_GARAGE, 0.5f);
            // A second load while the garage load is running is refused with one error and
            // otherwise changes nothing.
            GlobalStorage.Instance.FadeAndLoadScene(Scenes.LIVING_ROOM);

            Assert.Equal(new[] { "Couldn't load scene \"LivingRoom\" because currently loading \"RicksGarage\"" }, errors);
            // While the fade runs, the player is invincible, teleporting is off and the fader is
            // busy.
            Assert.True(DeathController.Instance.PlayerInvincible);
            Assert.False(GlobalStorage.Instance.TeleportationController.CanTeleport);
            Assert.True(rig.ScreenFader.IsFading);
            // The active scene switches only after the 0.5 s fade: still Start at 0.4 s, the
            // garage by 0.6 s, with the sofa and the transient object gone, the rig kept and the
            // fade over.
            EngineLoop.RunSeconds(0.4f);
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            EngineLoop.RunSeconds(0.2f);

            Assert.Equal(Scenes.RICKS_GARAGE, SceneManager.GetActiveScene().name);
            Assert.Equal(Scenes.RICKS_GARAGE, GlobalStorage.Instance.CurrentLoadSceneName);
            Assert.False(sceneProp);
            Assert.False(spawned);
            Assert.True(rig);
            Assert.False(rig.ScreenFader.IsFading);

            // The garage scene's own objects: its root, which has the rest of the game's scenes loaded beside it.
            SceneController garage = BuildSceneRoot(Scenes.RICKS_GARAGE);
            // The garage is named as primary, and the living room and bathroom roots are supplied
            // as each finishes loading.
            GlobalStorage.Instance.MultiSceneController.LoadAllScenes(Scenes.RICKS_GARAGE);
            LoadedSceneRoot(Scenes.LIVING_ROOM);
            LoadedSceneRoot(Scenes.BATHROOM);
            EngineLoop.RunFrames(5);

            // Final state: one all-loaded event, teleporting back on, the garage activated with
            // its content shown, the bathroom not activated, and still only the refused-load
            // error.
            Assert.Equal(1, allLoaded);
            Assert.True(GlobalStorage.Instance.TeleportationController.CanTeleport);
            Assert.True(garage.IsActivated);
            Assert.True(garage.transform.GetChild(0).gameObject.activeSelf);
            Assert.False(GlobalStorage.Instance.MultiSceneController.GetSceneController(Scenes.BATHROOM).IsActivated);
            Assert.Single(errors);
        }
    
        // Runs frames until the MultiSceneController's load of the scene has finished, then puts the scene's root in it.
        static SceneController LoadedSceneRoot(string sceneName)
        {
            // Capped at ten frames so a scene that never loads cannot hang the test; the root is
            // built either way.
            for (int i = 0; i < 10 && !SceneManager.GetSceneByName(sceneName).isLoaded; i++)
            {
                EngineLoop.Frame();
            }
            return BuildSceneRoot(sceneName);
        }

        [Fact]
        public void LoadAllScenesLoadsOneAtATimeThenActivatesThePrimaryAndTheRest()
        {
            MultiSceneController multi = GlobalStorage.Instance.MultiSceneController;
            List<string> loadedOrder = new List<string>();
            int allLoaded = 0;
            multi.OnSceneLoaded += (controller, scene) => loadedOrder.Add(scene.name);
            multi.OnAllScenesLoaded += controller => allLoaded++;

            // A call with (null, true) followed by a plain call must still give one load sequence
            // and one all-loaded event, in garage, living room, bathroom order.
            multi.LoadAllScenes(null, true);
            multi.LoadAllScenes();
            SceneController garage = LoadedSceneRoot("RicksGarage");
            // Loads run one at a time: the living room is not loaded yet when the garage root has
            // just been placed.
            Assert.False(SceneManager.GetSceneByName("LivingRoom").isLoaded);
            SceneController livingRoom = LoadedSceneRoot("LivingRoom");
            SceneController bathroom = LoadedSceneRoot("Bathroom");
            EngineLoop.RunFrames(2);

            Assert.Equal(new[] { "RicksGarage", "LivingRoom", "Bathroom" }, loadedOrder);
            Assert.Equal(1, allLoaded);
            Assert.Same(livingRoom, multi.GetSceneController("LivingRoom"));
            // Two frames after the last load the primary garage is activating or done while the
            // bathroom waits; ten more frames activate all three and show their content.
            Assert.True(garage.IsDelayedActivationInProgress || garage.IsActivated);
            Assert.False(bathroom.IsActivated);
            EngineLoop.RunFrames(10);
            Assert.True(garage.IsActivated && livingRoom.IsActivated && bathroom.IsActivated);
            Assert.True(bathroom.transform.GetChild(0).gameObject.activeSelf);
            Assert.Empty(errors);
        }

        [Fact]
        public void ASceneWithoutASceneControllerIsLoggedAndSuppressesAllScenesLoaded()
        {
            MultiSceneController multi = GlobalStorage.Instance.MultiSceneController;
            bool allLoaded = false;
            multi.OnAllScenesLoaded += controller => allLoaded = true;

            // No roots are built here, so the first other scene loads without a SceneController:
            // an error names LivingRoom, no all-loaded event fires and Bathroom has no controller.
            multi.LoadAllScenes("RicksGarage");
            EngineLoop.RunFrames(10);

            Assert.Contains("MultiSceneController loaded scene \"LivingRoom\" with no SceneController root object", errors);
            Assert.False(allLoaded);
            Assert.Null(multi.GetSceneController("Bathroom"));
        }

        [Fact]
        public void BrainWaitsForASceneToSwitchOnOrOff()
        {
            MultiSceneController multi = GlobalStorage.Instance.MultiSceneController;
            multi.LoadAllScenes();
            SceneController garage = LoadedSceneRoot("RicksGarage");
            LoadedSceneRoot("LivingRoom");
            LoadedSceneRoot("Bathroom");
            EngineLoop.RunFrames(2);
            BrainControlledModule_SceneManagement module = new GameObject("Brain").AddComponent<BrainControlledModule_SceneManagement>();
            List<string> completed = new List<string>();
            // Records each completed effect by its function name so completion order can be
            // checked.
            module.OnComplete += (m, effect) => completed.Add(effect.Effect.FunctionToCall);

            // The empty-name wait completes at once and logs the null-name error, while the
            // Bathroom wait needs frames, so NoName is first.
            module.WaitUntilSceneIsActivated(Effect("ActivateBathroom"), "Bathroom");
            module.WaitUntilSceneIsActivated(Effect("NoName"), "");
            Assert.Equal(new[] { "NoName" }, completed);
            EngineLoop.RunFrames(5);
            Assert.Equal(new[] { "NoName", "ActivateBathroom" }, completed);
            Assert.True(multi.GetSceneController("Bathroom").IsActivated);

            // The deactivation wait completes third and leaves the garage not activated.
            module.WaitUntilSceneIsDeactivated(Effect("DeactivateGarage"), "RicksGarage");
            EngineLoop.RunFrames(5);
            Assert.Equal("DeactivateGarage", completed[2]);
            Assert.False(garage.IsActivated);
            Assert.Equal(new[] { "You specified a null sceneName in a WaitUntilSceneIsActivated brain effect" }, errors);
        }

        [Fact]
        public void BrainFadesCompleteAfterTheirDuration()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            // The module drives the rig's ScreenFader and completes each effect once its duration
            // has passed.
            BrainControlledModule_ScreenFader module = new GameObject("Brain").AddComponent<BrainControlledModule_ScreenFader>();
            int completed = 0;
            bool fadedOut = false;
            module.OnComplete += (m, effect) => completed++;
            rig.ScreenFader.OnFadeOutComplete += () => fadedOut = true;

            // A 0.5 s fade-out has not completed at 0.4 s but has by 0.6 s, and the fader's own
            // fade-out event has fired as well.
            module.FadeOut(Effect("FadeOut"), 0.5f);
            EngineLoop.RunSeconds(0.4f);
            Assert.Equal(0, completed);
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal(1, completed);
            Assert.True(fadedOut);

            // FadeIn starts the fader immediately; after 0.6 s the second completion is counted
            // and fading has stopped.
            module.FadeIn(Effect("FadeIn"), 0.5f);
            Assert.True(rig.ScreenFader.IsFading);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(2, completed);
            Assert.False(rig.ScreenFader.IsFading);
        }

        /// <summary>
        /// Builds an effect instance holding only a function name, which OnComplete handlers read
        /// back through effect.Effect.FunctionToCall.
        /// </summary>
        static BrainEffectInstance Effect(string name)
        {
            BrainEffect effect = new BrainEffect();
            effect.EditorSetFunctionName(name);
            return new BrainEffectInstance(effect, null);
        }
    }
}
