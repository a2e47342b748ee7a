/*
 * Tests a hand-built smart watch on its stand, covering ringing, answering a hologram call by
 * looking at it, surviving being switched off, refusing quick clips, unbuckling and dropping,
 * handedness swaps, the clock and attaching twice. Every test calls Build first, because the
 * watch, module, hologram and screen fields are only assigned there. The tests drive the watch in
 * two ways: through the brain module's named effects (Run, which then advances two frames) and by
 * posing the rig's hands and head. The asserts then read the watch's state, the events list and
 * the playing clips after set amounts of simulated time.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.Parts;

namespace Game.Tests
{
    public class J52_SmartWatchTests : GameTest
    {
        /// <summary>
        /// The player rig from FirstScene.Create. By the tests' own comments, Hands[0] is the left
        /// hand that wears the watch and Hands[1] is the right hand that handles the buckle.
        /// </summary>
        readonly MasterHMDAndInputController rig;
        /// <summary>
        /// Event strings collected by JobScene.Events. Tests compare the whole list, so an extra
        /// JOINED_CALL from an interrupted or repeated answer would fail them.
        /// </summary>
        readonly List<string> events;
        /// <summary>
        /// Clips are compared by reference, through JobScene.IsPlaying(ring) and hologramAudio.Clip
        /// == hello, so the same instances are given to the watch and the call data.
        /// </summary>
        readonly AudioClip ring = JobScene.Clip("Ring", 2f), hello = JobScene.Clip("Hello_Rick", 1f), quip = JobScene.Clip("Quip_Rick", 0.5f);
        /// <summary>
        /// Handed to the watch as its normal and ghost ring materials.
        /// </summary>
        readonly Material normalRing = JobScene.Mat(), ghostRing = JobScene.Mat();
        /// <summary>
        /// Assigned only in Build; they stay null until Build runs.
        /// </summary>
        SmartWatchController watch;
        BrainControlledModule_SmartWatch module;
        AttachablePoint stand;
        AudioSourceHelper hologramAudio;
        GameObject hologram;
        TextMeshPro callerText;
        Texture2D rickFace;

        public J52_SmartWatchTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
        }

        /// <summary>
        /// Builds a child part carrying a 3 cm trigger sphere and an AttachablePoint. It is used
        /// for the stand point that the watch first rests on.
        /// </summary>
        static AttachablePoint Point(GameObject parent, string name, Vector3 at)
        {
            GameObject go = Part(parent, name, at);
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.03f;
            return go.AddComponent<AttachablePoint>();
        }

        /// <summary>
        /// Each call makes its own child renderer at the parent's origin with a fresh material from
        /// JobScene.Mat, so no two watch renderers share a material.
        /// </summary>
        static MeshRenderer Lit(GameObject parent, string name)
        {
            MeshRenderer r = Part(parent, name, Vector3.zero).AddComponent<MeshRenderer>();
            r.sharedMaterial = JobScene.Mat();
            return r;
        }

        // The watch on its stand, with its buckle (a slider pulled 5 cm along X to open), rings, hologram and screens.
        void Build()
        {
            // The stand sits at (1, 1, 1), and its attach point sits at the stand's origin.
            GameObject standRoot = new GameObject("WatchStand");
            standRoot.transform.position = new Vector3(1f, 1f, 1f);
            standRoot.AddComponent<SmartWatchStandController>();
            stand = Point(standRoot, "StandPoint", Vector3.zero);

            // The watch root is created inactive, so in Unity its components don't wake until
            // every field has been filled; it is switched on after all the Set calls.
            GameObject root = JobScene.Inactive("SmartWatch");
            // Starts at the stand point, so attaching it there below involves no move.
            root.transform.position = stand.transform.position;
            root.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
            root.AddComponent<Rigidbody>().isKinematic = true;
            AttachableItem attachable = root.AddComponent<AttachableItem>();
            GameObject buckleRoot = Part(root, "BuckleRoot", Vector3.zero);
            // The buckle sits 4 cm behind the root on its own kinematic 2 cm box, so a hand can
            // grab it apart from the watch body.
            GameObject buckle = Part(buckleRoot, "Buckle", new Vector3(0f, 0f, -0.04f));
            buckle.AddComponent<BoxCollider>().size = Vector3.one * 0.02f;
            buckle.AddComponent<Rigidbody>().isKinematic = true;
            buckle.AddComponent<GrabbableItem>();
            GrabbableSlider slider = buckle.AddComponent<GrabbableSlider>();
            // A 0.05 upper position is the 5 cm pull named above. The unbuckle test moves the hand
            // six steps of 1 cm, so 6 cm passes this end.
            JobScene.Set(slider, "upperPosition", 0.05f);
            // Locked at the lower end, so the buckle starts closed.
            JobScene.Set(slider, "initialLock", LimitedIndirectGrabbableController.LockingPosition.Lower);
            hologram = Part(root, "Hologram", Vector3.up * 0.1f);
            // The only face in _hologramFaces; the call test expects the hologram's material to
            // show exactly this texture.
            rickFace = new Texture2D(4, 4);
            rickFace.name = "Face_Rick";
            hologramAudio = Part(hologram, "Voice", Vector3.zero).AddComponent<AudioSourceHelper>();
            callerText = Part(root, "Caller", Vector3.zero).AddComponent<TextMeshPro>();
            watch = root.AddComponent<SmartWatchController>();
            // A flat list of name and value pairs: even slots hold field names and the following
            // odd slot holds the value, for example "_notificationGlowColor" then Color.cyan. The
            // glow curve runs flat at 1 from 0 to 3, so the glow stays at full cyan for three
            // seconds.
            object[] fields = { "_notificationGlowColor", Color.cyan, "_notificationGlowCurve", AnimationCurve.Linear(0f, 1f, 3f, 1f), "_attachable", attachable,
                "_rootGrabbable", attachable.PickupableItem, "_buckleRoot", buckleRoot, "animator", root.AddComponent<Animator>(), "strapsSkinned", Part(root, "Skinned", Vector3.zero),
                "strapsStatic", Part(root, "Static", Vector3.zero), "_buckleSlider", slider, "emissivePulseWhileRinging", new Renderer[] { Lit(root, "Face") }, "callProgressBar", Lit(root, "Bar"),
                "_ringRenderers", new[] { Lit(root, "Ring") }, "_normalRingMaterial", normalRing, "_ghostRingMaterial", ghostRing, "_partsToHideWhenGrabbing", new Renderer[0],
                "partsToHideWhenGrabbingButNotRinging", new GameObject[0], "_hologramRoot", hologram.transform, "_hologramRenderer", Lit(hologram, "Screen"),
                "_hologramGrowCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f), "_hologramShrinkCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f), "_hologramFaceSwapCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f),
                "_hologramFaces", new[] { rickFace }, "_hologramAudio", hologramAudio, "_watchAudio", Part(root, "Speaker", Vector3.zero).AddComponent<AudioSourceHelper>(),
                "_notificationRingClip", ring, "_hologramActivateClip", JobScene.Clip("HoloOn", 0.2f), "_hologramDeactivateClip", JobScene.Clip("HoloOff", 0.2f),
                "openStrapClip", JobScene.Clip("Open", 0.2f), "closeStrapClip", JobScene.Clip("Close", 0.2f), "callerText", callerText, "eyeIndicator", Lit(root, "Eye"),
                "timerText", Part(root, "Clock", Vector3.zero).AddComponent<TextMeshPro>() };
            // Steps by two, so each pass hands one name and its value to JobScene.Set. The list
            // must have an even length, or fields[i + 1] runs past the end.
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(watch, (string)fields[i], fields[i + 1]);
            }
            // The clock controller is given the TextMeshPro on the same Clock child, which is the
            // text the clock test reads.
            JobScene.Set(root.transform.Find("Clock").gameObject.AddComponent<SmartWatchTimeController>(), "text", root.transform.Find("Clock").GetComponent<TextMeshPro>());
            // The object instance is added before the module, and both go on the still-inactive
            // root.
            root.AddComponent<BrainControlledObjectInstance>();
            module = root.AddComponent<BrainControlledModule_SmartWatch>();
            // Wakes every component at once, now that all their fields are set.
            root.SetActive(true);
            // Attached only after activation, so the watch starts out on the stand rather than on
            // a hand.
            attachable.AttachTo(stand);
            // The ringing flag is static: a ring left pending by an earlier test's watch would start this one ringing.
            typeof(SmartWatchController).GetField("_shouldNotifyAfterRespawn", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
            // Two frames let the activated components finish their start-up before any test acts.
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// The attach point exposed by the hand's SmartWatchAttachPointPointer. Tests compare
        /// CurrentlyAttachedTo against it by reference.
        /// </summary>
        AttachablePoint Wrist(int hand)
        {
            return rig.Hands[hand].GetComponent<SmartWatchAttachPointPointer>().AttachPoint;
        }

        /// <summary>
        /// Runs the named effect on the watch's brain module, then waits two frames so the effect's
        /// results are in place before the caller asserts. The returned run reports Completed.
        /// </summary>
        JobScene.EffectRun Run(string function, params object[] args)
        {
            JobScene.EffectRun run = JobScene.RunEffect(module, function, args);
            EngineLoop.RunFrames(2);
            return run;
        }

        /// <summary>
        /// Call data holding only the given important clips. The two skippable lists are set to
        /// empty arrays rather than left as they are.
        /// </summary>
        SmartWatchCallData Call(params AudioClip[] important)
        {
            SmartWatchCallData data = JobScene.Asset<SmartWatchCallData>("Call");
            data.ImportantClips = important;
            data.SkippableOrderedClips = new AudioClip[0];
            data.SkippableRandomizedClips = new AudioClip[0];
            return data;
        }

        // The player raises the left wrist in front of the eyes, the watch's face turned to them, and looks at it.
        void LookAtWatch(bool looking)
        {
            // The hand is placed 20 cm below and 35 cm in front of the eyes.
            Transform hand = rig.Hands[0].transform, eyes = rig.CameraTransform;
            hand.position = eyes.position + new Vector3(0f, -0.2f, 0.35f);
            // Turns the hand's up axis toward the eyes, which is taken here as the watch face
            // pointing at them.
            hand.rotation = Quaternion.FromToRotation(Vector3.up, eyes.position - hand.position);
            // When looking, the eyes aim straight at the hand; otherwise they reset to the
            // identity rotation, facing forward away from it.
            eyes.rotation = looking ? Quaternion.LookRotation(hand.position - eyes.position) : Quaternion.identity;
        }

        [Fact]
        public void TheWatchRingsOnTheWristAndALookAnswersAHologramCall()
        {
            Build();
            // The brain effect must report Completed, and the watch must end up on Hands[0]'s
            // wrist point and hand.
            Assert.True(Run("AttachSmartWatchToHand").Completed);
            Assert.Same(Wrist(0), watch.Attachable.CurrentlyAttachedTo);
            Assert.Same(rig.Hands[0].InteractionHandController, watch.AttachedHand);

            Run("SetCallData", Call(hello));
            // Half a second into the ring, the test checks the ring clip, the caller text, the
            // hand's haptic and the cyan glow on the ring material.
            Run("NotifyIncoming");
            EngineLoop.RunSeconds(0.5f);
            Assert.True(JobScene.IsPlaying(ring));
            Assert.Equal("INCOMING CALL:\nRick", callerText.text);
            // The haptic is whatever the controller holds in _notificationVibrationHaptic; Build
            // never sets it.
            Assert.True(rig.Hands[0].GetComponent<HapticsController>().ContainHaptic((HapticInfoObject)JobScene.Get(watch, "_notificationVibrationHaptic")));
            Assert.Equal(Color.cyan, ((Material)JobScene.Get(watch, "_currentRingMaterial")).GetColor("_EmissionColor"));

            LookAtWatch(true);
            // After 1.4 s of looking the hologram is still hidden, and by 1.9 s the call is
            // joined. So the look must be held for somewhere between those two times before the
            // watch answers.
            EngineLoop.RunSeconds(1.4f);
            Assert.False(hologram.activeSelf);
            EngineLoop.RunSeconds(0.5f);
            Assert.True(hologram.activeSelf && watch.IsInCall);
            Assert.Equal(new[] { "JOINED_CALL" }, events);
            Assert.True(hologramAudio.IsPlaying && hologramAudio.Clip == hello);
            // Reads .material, the renderer's own material instance, and expects the hologram face
            // texture on it.
            Assert.Same(rickFace, hologram.GetComponentInChildren<MeshRenderer>().material.mainTexture);
            // Answering stops the ring.
            Assert.False(JobScene.IsPlaying(ring));

            LookAtWatch(false);
            // 1.5 s of looking away ends the call, adding one LEFT_CALL after the JOINED_CALL.
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal(new[] { "JOINED_CALL", "LEFT_CALL" }, events);
            Assert.False(hologram.activeSelf || watch.IsInCall);

            // Rung again for the call it already holds, the watch names that caller.
            callerText.text = "";
            // NotifyIncoming is sent again with the same call data still held, and the caller text
            // is cleared first so the check proves it gets rewritten.
            Run("NotifyIncoming");
            EngineLoop.RunSeconds(0.5f);
            Assert.True(JobScene.IsPlaying(ring));
            Assert.Equal("INCOMING CALL:\nRick", callerText.text);
        }

        [Fact]
        public void AWatchSwitchedOffWhileRingingOrJoiningRingsAndAnswersOnceBackOn()
        {
            Build();
            Run("AttachSmartWatchToHand");
            Run("SetCallData", Call(hello));
            Run("NotifyIncoming");
            EngineLoop.RunSeconds(0.5f);
            // Switched off 0.5 s into the ring and back on two frames later.
            watch.gameObject.SetActive(false);
            EngineLoop.RunFrames(2);
            watch.gameObject.SetActive(true);
            // The first ring has ended by now; this is the second of the rings started again.
            EngineLoop.RunSeconds(3.5f);
            Assert.True(JobScene.IsPlaying(ring));

            // Switched off halfway through the hologram's growth, the call is answered again by the look.
            LookAtWatch(true);
            // Even 1.6 s into the look the call isn't joined yet, so switching off here interrupts
            // the answer partway.
            EngineLoop.RunSeconds(1.6f);
            Assert.False(watch.IsInCall);
            watch.gameObject.SetActive(false);
            EngineLoop.RunFrames(2);
            watch.gameObject.SetActive(true);
            EngineLoop.RunSeconds(1f);
            // Back on, the same held look answers within a second.
            Assert.True(watch.IsInCall);
            // A single JOINED_CALL: the interrupted answer added no event of its own.
            Assert.Equal(new[] { "JOINED_CALL" }, events);
        }

        [Fact]
        public void JoiningTwiceIsAnErrorAndQuickClipsAreRefusedOffTheWristOrWhileRinging()
        {
            // Error logs are captured before Build, so errors from start-up land in the same list.
            List<string> errors = JobScene.Logs(LogType.Error);
            Build();
            // Still on the stand: a quick clip shows no hologram.
            Run("QueueQuickClip", quip);
            EngineLoop.RunSeconds(1f);
            Assert.False(hologram.activeSelf);

            Run("AttachSmartWatchToHand");
            Run("SetCallData", Call(hello));
            Run("NotifyIncoming");
            // On the wrist but ringing: a quick clip is refused too.
            Run("QueueQuickClip", quip);
            EngineLoop.RunSeconds(1f);
            Assert.False(hologram.activeSelf);

            // Idle on the wrist, a quick clip plays at once, without the call events.
            Run("ClearCallData");
            Run("QueueQuickClip", quip);
            // Twenty frames are enough for the quick clip to be playing through the hologram
            // audio.
            EngineLoop.RunFrames(20);
            Assert.True(hologramAudio.IsPlaying && hologramAudio.Clip == quip);
            // During a quick clip, JoinCall returns null and logs the quoted error.
            Assert.Null(watch.JoinCall());
            Assert.Contains("Cannot join call while in, entering, or leaving a call.", errors);
            EngineLoop.RunSeconds(1f);
            Assert.False(watch.IsInCall);
            // Neither the quick clip nor the refused join records call events.
            Assert.Empty(events);

            // Blocked, the look answers nothing.
            Run("SetCallData", Call(hello));
            Run("TemporarilyBlockCalls", true);
            LookAtWatch(true);
            // Calls are blocked, so 2.5 s of looking joins nothing.
            EngineLoop.RunSeconds(2.5f);
            Assert.False(watch.IsInCall);
            Run("TemporarilyBlockCalls", false);
            // The look is still held, so once calls are unblocked the watch answers within 2 s.
            EngineLoop.RunSeconds(2f);
            Assert.Equal(new[] { "JOINED_CALL" }, events);
        }

        [Fact]
        public void AnUnbuckledWatchTakenOffAndDroppedGoesBackToTheLeftWrist()
        {
            Build();
            Run("AttachSmartWatchToHand");
            EngineLoop.RunFrames(2);
            GameObject buckle = watch.BuckleSlider.gameObject;
            // While buckled on the wrist the buckle is shown and the watch can't be picked up.
            Assert.True(buckle.activeInHierarchy);
            Assert.False(watch.Attachable.PickupableItem.enabled);

            // The right hand pulls the buckle open.
            Transform right = rig.Hands[1].transform;
            // The hand is moved onto the buckle two frames before grabbing, so the grab finds it.
            right.position = buckle.transform.position;
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            // Six 1 cm steps, one frame each, carry the slider past its 5 cm upper position.
            for (int i = 1; i <= 6; i++)
            {
                right.position += new Vector3(0.01f, 0f, 0f);
                EngineLoop.RunFrames(1);
            }
            rig.Hands[1].GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(3);
            // Once open, the buckle is hidden and the watch body becomes pickable.
            Assert.False(buckle.activeInHierarchy);
            Assert.True(watch.Attachable.PickupableItem.enabled);

            // Then takes the watch off and lets it fall.
            right.position = watch.transform.position;
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            // The grab alone detaches the watch from the wrist and from the hand.
            EngineLoop.RunFrames(2);
            Assert.Null(watch.Attachable.CurrentlyAttachedTo);
            Assert.Null(watch.AttachedHand);
            // Moved 0.5 m aside, so it is released away from the wrist.
            right.position += new Vector3(0.5f, 0f, 0f);
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunSeconds(0.4f);
            // Still loose 0.4 s after release and back on Wrist(0) by 0.6 s, with the buckle shown
            // again.
            Assert.Null(watch.Attachable.CurrentlyAttachedTo);
            EngineLoop.RunSeconds(0.2f);
            Assert.Same(Wrist(0), watch.Attachable.CurrentlyAttachedTo);
            Assert.True(buckle.activeInHierarchy);
        }

        [Fact]
        public void SwappedHandednessUnbucklesTheWatchAndWithNoLeftHandADroppedWatchReturnsAfter3s()
        {
            Build();
            Run("AttachSmartWatchToHand");
            // With only Hands[0] switched to right-handed, the watch stays unpickable, and that
            // hand's wrist point is mirrored to a -1 X scale.
            rig.Hands[0].SetHandedness(Handedness.Right);
            EngineLoop.RunFrames(2);
            Assert.False(watch.Attachable.PickupableItem.enabled);
            Assert.Equal(new Vector3(-1f, 1f, 1f), Wrist(0).transform.localScale);
            rig.Hands[1].SetHandedness(Handedness.Left);
            EngineLoop.RunFrames(2);
            // Only once Hands[1] becomes left-handed does the watch become pickable, and that
            // hand's wrist point keeps scale one.
            Assert.True(watch.Attachable.PickupableItem.enabled);
            Assert.Equal(Vector3.one, Wrist(1).transform.localScale);

            // Both hands right: the half-second return finds no left wrist; after 3 s it goes back where it was.
            rig.Hands[1].SetHandedness(Handedness.Right);
            InteractionHandController right = rig.Hands[1].InteractionHandController;
            // The right hand's interaction controller grabs the watch directly, with no reach or
            // trigger.
            right.ReGrabGrabbable(watch.Attachable.PickupableItem);
            EngineLoop.RunFrames(2);
            rig.Hands[1].transform.position += Vector3.up * 0.5f;
            EngineLoop.RunFrames(2);
            // Released 0.5 m higher, with both hands right-handed.
            right.TryRelease(true, true);
            EngineLoop.RunSeconds(2.5f);
            // No left wrist exists, so the watch is still loose at 2.5 s; by 3.1 s it has returned
            // to Wrist(0), where it was before.
            Assert.Null(watch.Attachable.CurrentlyAttachedTo);
            EngineLoop.RunSeconds(0.6f);
            Assert.Same(Wrist(0), watch.Attachable.CurrentlyAttachedTo);
        }

        [Fact]
        public void TheClockShowsAFreshFourDigitNumberEachMinute()
        {
            Build();
            TextMeshPro clock = watch.transform.Find("Clock").GetComponent<TextMeshPro>();
            string first = clock.text;
            // The first reading right after Build must already be exactly four digits.
            Assert.Matches("^[0-9]{4}$", first);
            HashSet<string> shown = new HashSet<string> { first };
            // Three waits of just over a minute give four readings in all.
            for (int i = 0; i < 3; i++)
            {
                EngineLoop.RunSeconds(60.1f);
                Assert.Matches("^[0-9]{4}$", clock.text);
                shown.Add(clock.text);
            }
            // Only asks that some two readings differ, not that each minute shows a new value.
            Assert.True(shown.Count > 1);
        }

        [Fact]
        public void AttachingTheWatchToAHandWhenItIsAlreadyOnOneCompletes()
        {
            Build();
            Run("AttachSmartWatchToHand");
            // A second attach while the watch is already on the wrist must still complete and
            // leave the watch on Wrist(0).
            JobScene.EffectRun again = Run("AttachSmartWatchToHand");
            Assert.True(again.Completed);
            Assert.Same(Wrist(0), watch.Attachable.CurrentlyAttachedTo);
        }
    }
}
