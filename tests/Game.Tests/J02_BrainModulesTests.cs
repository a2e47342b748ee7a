/*
 * Drives brain-controlled objects through the engine loop to check that each kind of brain module
 * effect does its work and then reports completion, so effects chained with AfterPrevious timing
 * run in order. Each test builds BrainData from nodes of effects with the Brains helpers and adds
 * the module components an object needs. It then fills their private fields through JobScene.Set,
 * activates the object and advances time in seconds or frames. Progress is read from the said list
 * of Brains.Log messages and from captured errors, alongside animator, audio, transform and
 * spawned-object state.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;
using Timing = LanlaLin.Brain.BrainEffect.EffectTimingModes;

namespace Game.Tests
{
    public class J02_BrainModulesTests : GameTest
    {
        /// <summary>
        /// Brains.Log messages in the order they run; a message appearing means the effects chained
        /// before it have completed.
        /// </summary>
        readonly List<string> said = Brains.Said();
        /// <summary>
        /// Error-level log messages, used to check the exact text a module reports.
        /// </summary>
        readonly List<string> errors = Brains.Logs(LogType.Error);

        public J02_BrainModulesTests()
        {
            // These tests play audio, so the audio manager gets its implementation loader before
            // any brain object starts.
            AudioManager.SetAudioImplementationLoader(ScriptableObject.CreateInstance<LorvevelAudioImplementationLoader>());
        }

        /// <summary>
        /// Builds a one-cause group for the given event on the given item; the cancel test passes a
        /// null item for an event raised with no item.
        /// </summary>
        static BrainCauseGroup Heard(WorldEventData verb, WorldItemData item)
        {
            BrainCause cause = new BrainCause(verb);
            cause.EditorSetWorldItem1(item);
            BrainCauseGroup group = new BrainCauseGroup();
            group.Causes.Add(cause);
            return group;
        }

        [Fact]
        public void ModulesAnimatePlayMoveAndSpawnOneAfterAnother()
        {
            // 1000 samples at 1000 Hz make a one-second clip, which sets when the movement after
            // it may start.
            AudioClip burp = AudioClip.Create("burp", 1000, 1, 1000, false);
            GameObject prefab = new GameObject("Flask");
            // Each effect waits for the one before it. The sound runs from 0 to 1 s and the 0.5 s
            // tween to x = 1 from about 1.0 to 1.5 s; the spawn and the log come after that.
            BrainData data = Brains.Data("Demo", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Animation>("PlayAnimationTrigger", "Wave"),
                Brains.Effect<BrainControlledModule_Audio>("Play", burp, false).With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Movement>("TweenToPosition", new Vector3(1f, 0f, 0f), false, 0.5f).With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_GameObject>("SpawnPrefabAtLocation", prefab, null).With(Timing.AfterPrevious),
                Brains.Log("done").With(Timing.AfterPrevious)));
            GameObject rick = Brains.Object("Rick", data, typeof(BrainControlledModule_Animation), typeof(BrainControlledModule_Audio),
                typeof(BrainControlledModule_Movement), typeof(BrainControlledModule_GameObject));
            Animator animator = rick.AddComponent<Animator>();
            AudioSourceHelper mouth = rick.AddComponent<AudioSourceHelper>();
            // The private fields are filled before activation, so they are in place when SetActive
            // starts the brain.
            JobScene.Set(rick.GetComponent<BrainControlledModule_Animation>(), "animator", animator);
            JobScene.Set(rick.GetComponent<BrainControlledModule_Audio>(), "sourceHelper", mouth);
            rick.SetActive(true);

            // At 0.5 s the trigger is set and the one-second sound still plays, so the tween has
            // not begun.
            EngineLoop.RunSeconds(0.5f);
            Assert.True(animator.GetBool("Wave"));
            Assert.True(mouth.IsPlaying);
            Assert.Equal(Vector3.zero, rick.transform.position);

            // At 1.3 s the tween is about 60% through; the wide 0.2 to 0.8 range allows for frame
            // timing.
            EngineLoop.RunSeconds(0.8f);
            Assert.InRange(rick.transform.position.x, 0.2f, 0.8f);

            // By 1.8 s the tween has ended at x = 1, and the flask, spawned with a null location,
            // sits at the object's own position.
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new Vector3(1f, 0f, 0f), rick.transform.position);
            Assert.Equal(new Vector3(1f, 0f, 0f), GameObject.Find("Flask(Clone)").transform.position);
            Assert.Equal(new[] { "done" }, said);
        }

        [Fact]
        public void AnimationWithVoicePlaysTheLineAndItsStateAndCompletesWithTheLine()
        {
            // The clip, the animation and the expected animator state all use the name rick_burp;
            // both the sound and the curve last one second.
            AudioClip burp = AudioClip.Create("rick_burp", 1000, 1, 1000, false);
            AnimationClip burpAnimation = new AnimationClip { name = "rick_burp" };
            burpAnimation.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0f, 0f, 1f, 0f));
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            // The controller's clip list is set so the animator has a rick_burp clip to play.
            JobScene.Set(controller, "m_AnimationClips", new[] { burpAnimation });
            GameObject rick = Brains.Object("Rick", Brains.Data("Burp", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Animation>("PlayAnimationWithVoiceSameName", burp), Brains.Log("burped").With(Timing.AfterPrevious))),
                typeof(BrainControlledModule_Voice), typeof(BrainControlledModule_Animation));
            Animator animator = rick.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            AudioSourceHelper mouth = rick.AddComponent<AudioSourceHelper>();
            JobScene.Set(rick.GetComponent<BrainControlledModule_Animation>(), "animator", animator);
            JobScene.Set(rick.GetComponent<BrainControlledModule_Voice>(), "voiceLorvevelAudioSource", mouth);
            rick.SetActive(true);

            // Halfway through, the line and its state are playing but the log has not run: the
            // effect completes with the line, not when it starts.
            EngineLoop.RunSeconds(0.5f);
            Assert.Same(burp, mouth.Clip);
            Assert.True(mouth.IsPlaying);
            Assert.Equal(Animator.StringToHash("rick_burp"), animator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.Empty(said);

            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(new[] { "burped" }, said);
        }

        [Fact]
        public void RunBrainWaitsUntilTheStartedBrainCompletesItself()
        {
            // The errand waits 0.5 s, then ends itself with CompleteThisBrain.
            BrainData errand = Brains.Data("Errand", Brains.Node(0, Brains.Wait(0.5f),
                Brains.Effect<BrainControlledModule_Core>("CompleteThisBrain").With(Timing.AfterPrevious)));
            BrainCause completed = new BrainCause(Resources.Load<WorldEventData>("WorldEvents/BRAIN_COMPLETE"));
            completed.EditorSetBrainData(errand);
            BrainCauseGroup errandCompleted = new BrainCauseGroup();
            errandCompleted.Causes.Add(completed);
            // The cause wait uses Normal timing. As the assertions show, it starts tracking when
            // the node starts rather than after the log, so it is already listening when the
            // errand completes at 0.5 s.
            GameObject rick = Brains.Object("Rick", Brains.Data("Main", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Core>("RunBrain", errand), Brains.Log("errand done").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Core>("WaitForCauseGroup", errandCompleted, CauseGroupTrackingType.StartTrackingNow).With(Timing.Normal),
                Brains.Log("heard BRAIN_COMPLETE").With(Timing.AfterPrevious))));
            rick.SetActive(true);

            EngineLoop.RunSeconds(0.3f);
            Assert.Empty(said);
            // At 0.3 s the controller holds two statuses, the main brain and the running errand.
            Assert.Equal(2, rick.GetComponent<BrainControlledObjectInstance>().CurrentRuntimeStatusController.AllContainedBrainStatuses.Count);

            // By 0.7 s the errand has completed, both logs ran, and its status is removed, leaving
            // one.
            EngineLoop.RunSeconds(0.4f);
            Assert.Equal(new[] { "errand done", "heard BRAIN_COMPLETE" }, said);
            Assert.Single(rick.GetComponent<BrainControlledObjectInstance>().CurrentRuntimeStatusController.AllContainedBrainStatuses);
        }

        [Fact]
        public void CauseGroupWaitsCountEventsFromNowOrFromTheBrainsStart()
        {
            WorldEventData activated = ScriptableObject.CreateInstance<WorldEventData>();
            activated.name = WorldEvents.ACTIVATED;
            WorldItemData button = ScriptableObject.CreateInstance<WorldItemData>();
            // Two chains start at once. The first waits 0.5 s, then waits for a press counted from
            // that moment. The second waits 0.5 s in parallel, then waits for a press counted from
            // the brain's start.
            BrainData data = Brains.Data("Button", Brains.Node(0,
                Brains.Wait(0.5f),
                Brains.Effect<BrainControlledModule_Core>("WaitForCauseGroup", Heard(activated, button), CauseGroupTrackingType.StartTrackingNow).With(Timing.AfterPrevious),
                Brains.Log("pressed since the wait").With(Timing.AfterPrevious),
                Brains.Wait(0.5f).With(Timing.Normal),
                Brains.Effect<BrainControlledModule_Core>("WaitForCauseGroup", Heard(activated, button), CauseGroupTrackingType.StartTrackingWhenBrainStarts).With(Timing.AfterPrevious),
                Brains.Log("pressed since the start").With(Timing.AfterPrevious)));
            Brains.Object("Rick", data).SetActive(true);

            // The press at 0.2 s precedes both waits, which begin at 0.5 s. By 0.7 s only the wait
            // counting from the brain's start has accepted it.
            EngineLoop.RunSeconds(0.2f);
            WorldEventsManager.Instance.EventOccurredSingleItem(button, WorldEvents.ACTIVATED);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "pressed since the start" }, said);

            // A second press, made after both waits began, satisfies the from-now wait within two
            // frames.
            WorldEventsManager.Instance.EventOccurredSingleItem(button, WorldEvents.ACTIVATED);
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "pressed since the start", "pressed since the wait" }, said);
        }

        [Fact]
        public void CancelNodeDropsPendingWaitsAndAnUnknownNodeIsAnErrorThatStillCompletes()
        {
            WorldEventData used = ScriptableObject.CreateInstance<WorldEventData>();
            used.name = WorldEvents.USED;
            // Node 0 waits for an item-less USED event, and its GOTO has Normal timing, so node 1
            // runs without waiting for the cause. Node 1 cancels node 0, then the nonexistent node
            // 7, then logs.
            BrainData data = Brains.Data("Cancel",
                Brains.Node(0, Brains.Effect<BrainControlledModule_Core>("WaitForCauseGroup", Heard(used, null), CauseGroupTrackingType.StartTrackingNow),
                    Brains.Log("heard").With(Timing.AfterPrevious), Brains.Effect<BrainControlledModule_Core>("GOTO").With(Timing.Normal, 0f, 1)),
                Brains.Node(1, Brains.Effect<BrainControlledModule_Core>("CancelNode", 0),
                    Brains.Effect<BrainControlledModule_Core>("CancelNode", 7).With(Timing.AfterPrevious),
                    Brains.Log("cancelled").With(Timing.AfterPrevious)));
            Brains.Object("Rick", data).SetActive(true);

            EngineLoop.RunFrames(5);
            // USED is raised after node 0 was cancelled, so its dropped wait never runs the heard
            // log.
            WorldEventsManager.Instance.EventOccurredNoItem(WorldEvents.USED);
            EngineLoop.RunFrames(2);

            Assert.Equal(new[] { "cancelled" }, said);
            // Cancelling node 7 logs this error, yet the effect still completes, since the
            // cancelled log ran.
            Assert.Equal(new[] { "Could not find a node ID # '7' to cancel!" }, errors);
        }

        [Fact]
        public void SpawnPrefabAndAttachFillsTheFreePointThenCompletes()
        {
            UniqueObjectData hookData = ScriptableObject.CreateInstance<UniqueObjectData>();
            GameObject hook = new GameObject("Hook");
            // The hook stays inactive while its components and data are set, so those values are
            // in place when Unity wakes the components on activation.
            hook.SetActive(false);
            AttachablePoint point = hook.AddComponent<AttachablePoint>();
            JobScene.Set(hook.AddComponent<UniqueObject>(), "uniqueObjectData", hookData);
            hook.SetActive(true);
            GameObject prefab = new GameObject("Battery");
            prefab.SetActive(false);
            prefab.AddComponent<AttachableItem>();
            // The effect gets the hook's UniqueObjectData rather than the hook object itself.
            Brains.Object("Rick", Brains.Data("Attach", Brains.Node(0,
                Brains.Effect<BrainControlledModule_GameObject>("SpawnPrefabAndAttach", prefab, hookData),
                Brains.Log("attached").With(Timing.AfterPrevious))), typeof(BrainControlledModule_GameObject)).SetActive(true);

            EngineLoop.RunFrames(3);

            Assert.True(point.IsOccupied);
            Assert.Equal("Battery(Clone)", point.GetAttachedObject(0).name);
            Assert.Equal(new[] { "attached" }, said);
        }

        [Fact]
        public void AudioFadesCompleteAtTheEndOfTheirCurvesAndFadingOutStops()
        {
            // 10000 samples at 1000 Hz make a ten-second song, so it cannot end during the fades.
            AudioClip song = AudioClip.Create("song", 10000, 1, 1000, false);
            GameObject radio = Brains.Object("Radio", Brains.Data("Fade", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Audio>("FadeIn", song, false, 0f), Brains.Log("in").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Audio>("FadeOut", false, 0f).With(Timing.AfterPrevious), Brains.Log("out").With(Timing.AfterPrevious))),
                typeof(BrainControlledModule_Audio));
            AudioSourceHelper speaker = radio.AddComponent<AudioSourceHelper>();
            JobScene.Set(radio.GetComponent<BrainControlledModule_Audio>(), "sourceHelper", speaker);
            radio.SetActive(true);

            EngineLoop.RunSeconds(0.5f);
            // At 0.5 s the volume is partway up; the in log by 1.1 s places the fade-in at about
            // one second.
            Assert.InRange(speaker.UnityAudioSource.volume, 0.3f, 0.7f);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(new[] { "in" }, said);
            Assert.True(speaker.IsPlaying);

            // By 2.2 s the fade-out has reached its end, logged out and stopped the song.
            EngineLoop.RunSeconds(1.1f);
            Assert.Equal(new[] { "in", "out" }, said);
            Assert.False(speaker.IsPlaying);
        }

        [Fact]
        public void AchievementAnalyticsAndQuitEachComplete()
        {
            List<string> logs = Brains.Logs(LogType.Log);
            // Quit comes last in the chain, so QuitRequested being set implies the unlock and
            // chapter report completed first.
            Brains.Object("Credits", Brains.Data("Ending", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Achievements>("CompleteAchievement", Achievements.FullyCharged),
                Brains.Effect<BrainControlledModule_Analytics>("ChapterComplete").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Application>("Quit").With(Timing.AfterPrevious))),
                typeof(BrainControlledModule_Achievements), typeof(BrainControlledModule_Analytics), typeof(BrainControlledModule_Application)).SetActive(true);

            EngineLoop.RunFrames(10);

            Assert.Contains(logs, l => l.StartsWith("Achievement unlocked: FullyCharged"));
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void ToiletAndMechBuilderForwardersPassTheCallOnAndComplete()
        {
            GameObject toilet = Brains.Object("Toilet", Brains.Data("Toilet", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Toilet>("SkippedOverPlunging"),
                Brains.Effect<BrainControlledModule_MortyMechBuilder>("ToggleHeadMode", true).With(Timing.AfterPrevious),
                Brains.Log("forwarded").With(Timing.AfterPrevious))),
                typeof(BrainControlledModule_Toilet), typeof(BrainControlledModule_MortyMechBuilder));
            GameObject megaseed = new GameObject("Megaseed");
            // The toilet and builder modules forward their calls to these controllers, whose
            // private parts are wired here.
            ToiletController controller = toilet.AddComponent<ToiletController>();
            JobScene.Set(controller, "plunger", new GameObject("Plunger").AddComponent<GrabbableSlider>());
            JobScene.Set(controller, "megaseed", megaseed);
            MortyMechBuilderController builder = toilet.AddComponent<MortyMechBuilderController>();
            JobScene.Set(builder, "bodyZone", new GameObject("Body").AddComponent<ItemCollectionZone>());
            JobScene.Set(builder, "headZone", new GameObject("Head").AddComponent<ItemCollectionZone>());
            JobScene.Set(toilet.GetComponent<BrainControlledModule_Toilet>(), "toiletController", controller);
            JobScene.Set(toilet.GetComponent<BrainControlledModule_MortyMechBuilder>(), "mechBuilder", builder);
            toilet.SetActive(true);

            EngineLoop.RunFrames(5);

            // Skipping the plunging hid the megaseed, and ToggleHeadMode(true) put the builder in
            // head mode.
            Assert.False(megaseed.activeSelf);
            Assert.True(builder.IsHeadMode);
            Assert.Equal(new[] { "forwarded" }, said);
        }
    }
}
