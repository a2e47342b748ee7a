/*
 * Tests the wrist opener on the rig's Hands[0] and the brain module that opens a wrist. Opening
 * hides the wrist model and spawns an open wrist whose tether to a chip breaks when the chip is
 * attached elsewhere, pulled away, grabbed by that same hand, or when the player dies. The tests
 * also check a warning when the wrist is opened too early, and that the brain module opens a wrist
 * only under an object named HandRight. OpenWrist runs one frame before looking up the spawned
 * child, so its result is null when nothing spawned.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J53_WristTests : GameTest
    {
        /// <summary>
        /// The rig; its Hands[0] carries the WristOpener.
        /// </summary>
        readonly MasterHMDAndInputController rig;
        /// <summary>
        /// Loaded from Resources and compared by reference with the clips the tests expect to be
        /// playing.
        /// </summary>
        readonly AudioClip squirt = Resources.Load<AudioClip>("Start/Squirt"), snap = Resources.Load<AudioClip>("Start/TendonBreak");
        /// <summary>
        /// The closed wrist model under the opener's hand model, hidden while the wrist is open.
        /// </summary>
        readonly GameObject wristModel;
        readonly WristOpener opener;

        // The left hand of the rig, with its wrist model and opener; the open-wrist prefab holds the tethered chip
        // (grabbable and attachable) with its tendon.
        public J53_WristTests()
        {
            rig = FirstScene.Create();
            opener = rig.Hands[0].GetComponent<WristOpener>();
            wristModel = opener.transform.Find("HandModel/Wrist").gameObject;
            // Two frames let the rig finish waking before any test opens the wrist.
            EngineLoop.RunFrames(2);
        }

        Transform OpenWrist()
        {
            opener.OpenWrist();
            EngineLoop.RunFrames(1);
            // Found by hierarchy path, so the result is null if opening spawned nothing.
            return opener.transform.Find("HandModel/WristSpawn/OpenWrist");
        }

        [Fact]
        public void TheWristOpensAndTheChipAttachedElsewhereResetsItAfterAMoment()
        {
            Transform open = OpenWrist();
            Assert.NotNull(open);
            Assert.True(opener.IsOpen);
            Assert.False(wristModel.activeSelf);
            Assert.True(JobScene.IsPlaying(squirt));
            ReplaceOnBreak tether = open.GetComponent<ReplaceOnBreak>();
            AttachableItem chip = GameObject.Find("Chip").GetComponent<AttachableItem>();
            // The chip is found by name and sits under the transient scene root, not under the
            // hand.
            Assert.Equal(GlobalStorage.Instance.GetTransientSceneRoot(), chip.transform.parent);

            GameObject socket = new GameObject("Socket");
            socket.transform.position = rig.Hands[0].transform.position + new Vector3(0f, 0f, 0.2f);
            // A socket 20 cm in front of the hand. Attaching the chip there breaks the tether at
            // once and plays the snap sound.
            chip.AttachTo(socket.AddComponent<AttachablePoint>());
            Assert.True(tether.isDone);
            Assert.True(JobScene.IsPlaying(snap));
            // After 60 frames the tendon is hidden, yet the wrist is still open.
            EngineLoop.RunFrames(60);
            Assert.False(open.Find("Tendon").gameObject.activeSelf);
            Assert.True(opener.IsOpen);

            EngineLoop.RunSeconds(1.4f);
            Assert.False(opener.IsOpen);
            Assert.True(wristModel.activeSelf);
            // Uses Unity's == on purpose: a destroyed object compares equal to null there, while
            // the C# reference itself stays set.
            Assert.True(open == null);
        }

        [Fact]
        public void TheTetherBreaksWhenTheChipIsPulledTooFarOrTakenByTheWristsOwnHandOrOnDeath()
        {
            ReplaceOnBreak tether = OpenWrist().GetComponent<ReplaceOnBreak>();
            GameObject chip = GameObject.Find("Chip");
            HandController other = rig.Hands[1];
            // The chip is put into the other hand, Hands[1], and grabbed; that grab alone leaves
            // the tether whole.
            chip.transform.position = other.transform.position;
            EngineLoop.RunFrames(2);
            other.GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.True(chip.GetComponent<PickupableItem>().IsCurrInHand);
            Assert.False(tether.isDone);
            // Moving that hand 1 m away breaks the tether within two frames.
            other.transform.position += new Vector3(0f, 0f, 1f);
            EngineLoop.RunFrames(2);
            Assert.True(tether.isDone);

            // ResetWrist is given one frame before reopening, so the old instance is gone and the
            // open succeeds.
            opener.ResetWrist();
            EngineLoop.RunFrames(1);
            tether = OpenWrist().GetComponent<ReplaceOnBreak>();
            chip = GameObject.Find("Chip");
            chip.transform.position = rig.Hands[0].transform.position;
            EngineLoop.RunFrames(2);
            // The wrist's own hand, Hands[0], grabbing the chip breaks the tether immediately.
            rig.Hands[0].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.True(tether.isDone);

            rig.Hands[0].GetDebugTrackedController().isGrabbing = false;
            opener.ResetWrist();
            EngineLoop.RunFrames(1);
            tether = OpenWrist().GetComponent<ReplaceOnBreak>();
            // Player death breaks the tether within the same call, with no frame run.
            DeathController.Instance.PlayerDeath();
            Assert.True(tether.isDone);
        }

        [Fact]
        public void OpeningAgainBeforeTheOldInstanceIsGoneWarnsAndSpawnsNothing()
        {
            OpenWrist();
            // Warnings are captured after the first open, so only the second open's warning is
            // checked.
            List<string> warnings = JobScene.Logs(LogType.Warning);
            opener.ResetWrist();
            // Opening again in the same frame as the reset warns and leaves IsOpen false.
            opener.OpenWrist();
            Assert.Contains("Tried to open wrist but reference to wrist was not null.", warnings);
            Assert.False(opener.IsOpen);
            EngineLoop.RunFrames(1);
            Assert.Null(opener.transform.Find("HandModel/WristSpawn/OpenWrist"));
            // After a frame has passed, opening works again.
            Assert.NotNull(OpenWrist());
        }

        [Fact]
        public void TheBrainModuleOpensOnlyAWristUnderTheRightHandAndCompletesEitherWay()
        {
            foreach (string handName in new[] { "HandRight", "HandLeft" })
            {
                // Each pass builds its own inactive hand → Model → WristModule chain, so the
                // module's fields are filled before it wakes.
                GameObject hand = new GameObject(handName);
                GameObject model = JobScene.Inactive("Model", hand.transform);
                GameObject module = JobScene.Inactive("WristModule", model.transform);
                GameObject closed = JobScene.Inactive("Closed", module.transform);
                closed.SetActive(true);
                GameObject open = JobScene.Inactive("Open", module.transform);
                ParticleSystem bleed = JobScene.Child<ParticleSystem>(module, "Bleed");
                // The bleed starts stopped, so isPlaying shows whether the effect played it.
                bleed.playOnAwake = false;
                BrainControlledModule_Wrist_Opener wrist = module.AddComponent<BrainControlledModule_Wrist_Opener>();
                JobScene.Set(wrist, "WristModel", closed);
                JobScene.Set(wrist, "WristOpen", open);
                JobScene.Set(wrist, "Bleed", bleed);
                model.SetActive(true);
                module.SetActive(true);

                // The effect completes under either hand, but it opens the wrist and plays the
                // bleed only under the HandRight object.
                Assert.True(JobScene.RunEffectNow(wrist, "OpenWrist"));
                bool right = handName == "HandRight";
                Assert.Equal(right, open.activeSelf);
                Assert.Equal(!right, closed.activeSelf);
                Assert.Equal(right, bleed.isPlaying);
            }
        }
    }
}
