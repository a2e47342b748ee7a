/*
 * Tests of death and respawn. Start builds the rig and two teleport zones from Resources: the
 * start at the origin and purgatory at x = 100. Phone adds a handset attached to a purgatory
 * phone, and Grab drives the right hand. The tests cover the KillPlayer brain effect, the order of
 * phone clips kept in LastPlayedDeathPhoneClip, hanging up and resuming, skipping the first death,
 * respawning after the phone is gone, the mixer low-pass while the death item is held, and edible
 * items that kill.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Teleportation;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J31_DeathTests : GameTest
    {
        private MasterHMDAndInputController rig;
        private TeleportZone startZone;
        private TeleportZone deathZone;
        /// <summary>
        /// The waits in the tests are sums of these lengths, so changing a length changes the
        /// timing.
        /// </summary>
        private AudioClip intro = Clip("Intro", 2f), first = Clip("FirstDeath", 3f), second = Clip("SecondDeath", 3f), hangUp = Clip("HangUp", 0.5f);

        // The start, with the two zones its scenes hold: where the player starts and purgatory.
        private void Start()
        {
            rig = FirstScene.Create();
            startZone = Zone(Resources.Load<UniqueObjectData>("Start/StartZone"), Vector3.zero);
            // The death zone is at x = 100, so the phone at (100, 1, 0.5) is in purgatory.
            deathZone = Zone(Resources.Load<UniqueObjectData>("Start/DeathZone"), new Vector3(100f, 0f, 0f));
            EngineLoop.RunFrames(5);
        }

        // The purgatory phone: a handset with its audio on the phone's attach point, whose trigger takes it back.
        private DeathPhoneHandset Phone()
        {
            GameObject phone = new GameObject("DeathPhone");
            phone.transform.position = new Vector3(100f, 1f, 0.5f);
            // The phone's trigger sphere is where a handset brought back by hand attaches again.
            phone.AddComponent<SphereCollider>().isTrigger = true;
            AttachablePoint point = phone.AddComponent<AttachablePoint>();
            GameObject go = Inactive("Handset");
            // Kinematic, so the handset stays where it is put and does not fall.
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            AttachableItem attachable = go.AddComponent<AttachableItem>();
            DeathPhoneHandset handset = go.AddComponent<DeathPhoneHandset>();
            SetAll(handset, "lorvevelAudioSource", go.AddComponent<AudioSourceHelper>(), "AttachableItem", attachable,
                "pickupableItem", go.GetComponent<PickupableItem>(), "PurgatoryIntroClip", intro, "purgatoryClips", new[] { first, second },
                "hangUpClip", hangUp, "deadLine", Clip("DeadLine", 1f));
            go.SetActive(true);
            // The handset starts attached, so the first grab takes it off the phone.
            attachable.AttachTo(point);
            return handset;
        }

        private static AudioSourceHelper Audio(DeathPhoneHandset handset)
        {
            return handset.GetComponent<AudioSourceHelper>();
        }

        /// <summary>
        /// Before moving to the requested state, the grab flag is set to the opposite for two
        /// frames. This makes every call a fresh press or release, even when the hand is already in
        /// that state.
        /// </summary>
        private void Grab(Component item, bool grab = true)
        {
            HandController hand = rig.Hands[1];
            hand.transform.position = item.transform.position;
            hand.GetDebugTrackedController().isGrabbing = !grab;
            EngineLoop.RunFrames(2);
            hand.GetDebugTrackedController().isGrabbing = grab;
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void KillPlayerSendsThePlayerToPurgatoryAndThePhoneCallBringsThemBack()
        {
            Start();
            // The fog object and the Prop hidden through DisableOnDeath let the test check that
            // death turns both and respawn restores them.
            GameObject fog = new GameObject("DeathFog", typeof(ValveFog));
            GameObject sceneGo = Inactive("DeathScene");
            DeathScene scene = sceneGo.AddComponent<DeathScene>();
            SetAll(scene, "deathZoneData", deathZone.UniqueObjectData, "deathFog", fog.GetComponent<ValveFog>());
            sceneGo.SetActive(true);
            GameObject prop = new GameObject("Prop");
            GameObject hider = Inactive("Hider");
            Set(hider.AddComponent<DisableOnDeath>(), "gameObjectsToDisable", new[] { prop });
            hider.SetActive(true);
            DeathPhoneHandset handset = Phone();
            // The original point is kept so the test can check that the handset goes back to it
            // after respawn.
            AttachablePoint point = handset.GetComponent<AttachableItem>().CurrentlyAttachedTo;
            BrainControlledModule_Death module = new GameObject("DeathBrain").AddComponent<BrainControlledModule_Death>();
            List<string> events = Events();
            List<string> errors = Logs(LogType.Error, LogType.Exception);

            EffectRun run = RunEffect(module, "KillPlayer");
            // After 1.5 seconds, the effect is expected to be complete and the player to be dead
            // in the death zone.
            EngineLoop.RunSeconds(1.5f);

            Assert.True(run.Completed);
            Assert.True(DeathController.Instance.PlayerIsDead);
            Assert.Same(deathZone, GlobalStorage.Instance.TeleportationController.CurrentZone);
            Assert.True(fog.activeSelf);
            Assert.False(prop.activeSelf);

            // Lifting the handset detaches it and starts the 2-second intro. After 5.2 seconds the
            // first-death clip is playing.
            Grab(handset);
            Assert.Null(handset.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.Same(intro, Audio(handset).Clip);
            EngineLoop.RunSeconds(5.2f);
            Assert.Same(first, Audio(handset).Clip);
            // This wait covers the first-death clip (3 s) and the hang-up clip (0.5 s), plus 1.5
            // s, after which the player is back in the start zone.
            EngineLoop.RunSeconds(3f + 0.5f + 1.5f);

            Assert.False(DeathController.Instance.PlayerIsDead);
            Assert.Same(startZone, GlobalStorage.Instance.TeleportationController.CurrentZone);
            Assert.False(fog.activeSelf);
            Assert.True(prop.activeSelf);
            Assert.Contains("Head DEATH", events);
            Assert.Contains("Head RESPAWN", events);
            // Clip index 1 is stored after the first death's call, and the next death uses it to
            // pick the second clip.
            Assert.Equal(1, GlobalStorage.Instance.GameStateData.LastPlayedDeathPhoneClip);
            EngineLoop.RunSeconds(1f);
            Assert.Same(point, handset.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.Empty(errors);
        }

        [Fact]
        public void HangingUpMidCallResumesItAndTheNextDeathPlaysTheNextClip()
        {
            Start();
            DeathPhoneHandset handset = Phone();
            DeathController.Instance.PlayerDeath();
            EngineLoop.RunSeconds(1.5f);
            Grab(handset);
            // One second into the intro, the handset is carried back into the phone's trigger and
            // released.
            EngineLoop.RunSeconds(1f);

            // Back on the phone: the hand brings the handset into the point's trigger and lets go.
            rig.Hands[1].transform.position = new Vector3(100f, 1f, 0.5f);
            EngineLoop.RunFrames(2);
            Grab(handset, false);
            // Putting the handset back attaches it and stops the audio. Picking it up again
            // resumes the intro about one second in, rather than from the start.
            Assert.NotNull(handset.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.False(Audio(handset).IsPlaying);
            Grab(handset);
            Assert.Same(intro, Audio(handset).Clip);
            Assert.InRange(Audio(handset).UnityAudioSource.time, 1f, 1.2f);

            // This ten-second wait (1 + 3 + 3 + 0.5 + 2.5) covers the rest of the call, after
            // which the player has respawned.
            EngineLoop.RunSeconds(1f + 3f + 3f + 0.5f + 2.5f);
            Assert.False(DeathController.Instance.PlayerIsDead);
            DeathController.Instance.PlayerDeath();
            EngineLoop.RunSeconds(1.5f);
            Grab(handset);
            Assert.Same(second, Audio(handset).Clip);
        }

        [Fact]
        public void SkippingTheFirstDeathStartsTheHandsetPastTheIntro()
        {
            Start();
            // Stage2 is set before the skip effect runs, and the effect stores clip index 1. The
            // first death after that starts on the second clip.
            ProgressionManager.Instance.SetStage(Resources.Load<ProgressionStageData>("Progression/Stages/Stage2"));
            BrainControlledModule_DeathPhone module = Inactive("DeathPhoneBrain").AddComponent<BrainControlledModule_DeathPhone>();
            Set(module, "deathPhone", module.gameObject.AddComponent<DeathPhoneController>());
            module.gameObject.SetActive(true);

            EffectRun run = RunEffect(module, "SkipFirstDeath");
            EngineLoop.RunFrames(2);
            Assert.True(run.Completed);
            Assert.Equal(1, GlobalStorage.Instance.GameStateData.LastPlayedDeathPhoneClip);

            DeathPhoneHandset handset = Phone();
            DeathController.Instance.PlayerDeath();
            EngineLoop.RunSeconds(1.5f);
            Grab(handset);
            Assert.Same(second, Audio(handset).Clip);
        }

        [Fact]
        public void ARespawnWithThePhoneGoneLeavesTheHandsetWhereItIs()
        {
            Start();
            DeathPhoneHandset handset = Phone();
            List<string> logs = Logs(LogType.Log);
            DeathController.Instance.PlayerDeath();
            EngineLoop.RunSeconds(1.5f);
            Grab(handset);
            // Destroying the phone removes the attach point, so respawn logs the message below and
            // the handset stays in the hand.
            Object.Destroy(GameObject.Find("DeathPhone"));

            DeathController.Instance.PlayerRespawn();
            EngineLoop.RunSeconds(2f);

            Assert.False(DeathController.Instance.PlayerIsDead);
            Assert.Contains(logs, l => l.StartsWith("Attach point was not recognize. Unable to bring deathphone Handset back"));
            Assert.True(handset.GetComponent<PickupableItem>().IsCurrInHand);
        }

        [Fact]
        public void HoldingTheDeathItemMufflesTheMixerUntilItIsLetGo()
        {
            Start();
            AudioMixer mixer = Resources.Load<AudioMixer>("Audio/SpatializerMixer");
            GameObject go = Inactive("DeathItem");
            go.transform.position = new Vector3(0.5f, 1f, 0.5f);
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            DeathAudioController audio = go.AddComponent<DeathAudioController>();
            audio.SpatializerMixer = mixer;
            Set(audio, "item", go.AddComponent<PickupableItem>());
            go.SetActive(true);
            float freq;

            // While the item is held, the low-pass frequency falls: after 1.5 s it is between 9000
            // and 13000, and after another 2 s between 150 and 300. Three and a half seconds after
            // letting go it is back near 22000.
            Grab(go.transform);
            EngineLoop.RunSeconds(1.5f);
            mixer.GetFloat("masterLowpassFreq", out freq);
            Assert.InRange(freq, 9000f, 13000f);
            EngineLoop.RunSeconds(2f);
            mixer.GetFloat("masterLowpassFreq", out freq);
            Assert.InRange(freq, 150f, 300f);

            Grab(go.transform, false);
            EngineLoop.RunSeconds(3.5f);
            mixer.GetFloat("masterLowpassFreq", out freq);
            Assert.InRange(freq, 21500f, 22000f);
        }

        [Fact]
        public void EatingAListedItemKillsOnlyAListedHeadAfterTheDelay()
        {
            Start();
            WorldItemData headData = rig.Head.WorldItem.Data;
            MouthController playerMouth = rig.Head.GetComponent<MouthController>();
            GameObject npc = new GameObject("NpcHead", typeof(HeadController));
            Item(npc, Asset<WorldItemData>("NpcHead"));
            MouthController npcMouth = npc.AddComponent<MouthController>();

            // Each pill is a one-bite edible whose death is delayed one second and limited to
            // heads whose data is the player's.
            EdibleItem Pill()
            {
                GameObject go = Inactive("Pill");
                go.AddComponent<Rigidbody>().isKinematic = true;
                EdibleItem edible = go.AddComponent<EdibleItem>();
                SetAll(edible, "pickupableItem", go.AddComponent<PickupableItem>(), "totalNumOfBites", 1, "biteProgression", new GameObject[0]);
                DeathWhenEaten death = go.AddComponent<DeathWhenEaten>();
                SetAll(death, "delay", 1f, "validWorldItems", new List<WorldItemData> { headData });
                go.SetActive(true);
                return edible;
            }

            // The NPC head is not listed, so eating a pill there kills no one.
            Pill().TakeBite(npcMouth);
            EngineLoop.RunSeconds(1.5f);
            Assert.False(DeathController.Instance.PlayerIsDead);

            Assert.Equal(EdibleItem.BiteResultType.ItemConsumed, Pill().TakeBite(playerMouth));
            // With the one-second delay, the player is still alive at 0.8 seconds and dead by 1.2.
            EngineLoop.RunSeconds(0.8f);
            Assert.False(DeathController.Instance.PlayerIsDead);
            EngineLoop.RunSeconds(0.4f);
            Assert.True(DeathController.Instance.PlayerIsDead);
        }
    }
}
