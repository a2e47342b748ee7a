/*
 * Tests character behaviour: an aim system that turns a neck toward targets within yaw limits, a
 * head-look module that picks those targets, and a manager that aims only while the character is
 * visible. Further tests cover Rick's animation event handlers, the cinematic, puppet and
 * gun-breaking modules, the car's voice glow and sounds, and a body wiggle driven by the voice.
 * Character builds a turned character with a neck under a spine 1.6 m up and wires one aim
 * component to a manager. Callers can add components through fill, and HeadLook adds the look
 * module on top. Between calls, tests run the engine loop for set frames or seconds and measure
 * the angle from the neck's forward to the target.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using LanlaLin.Portals;
using RootMotion.Dynamics;
using UnityEngine;
using Xunit;
using static Game.Tests.J18SceneData;

namespace Game.Tests
{
    public class J22_CharacterTests : GameTest
    {
        // A character at (2, 0, 3) facing the player; its neck, 1.6 m up on its spine, turns toward the look target.
        static AimSystem Character(out Transform neck, float maxYaw = 180f, System.Action<GameObject> fill = null)
        {
            Transform neckPart = null;
            GameObject character = Build("Rick", new Vector3(2f, 0f, 3f), go =>
            {
                // Turning 180 degrees about Y points the character's forward along negative Z.
                go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                // Aim space is the part's parent, so the neck sits at the spine's origin.
                Transform spine = new GameObject("Spine").transform;
                spine.SetParent(go.transform, false);
                spine.localPosition = new Vector3(0f, 1.6f, 0f);
                neckPart = new GameObject("Neck").transform;
                neckPart.SetParent(spine, false);
                AimSystem aim = go.AddComponent<AimSystem>();
                // One neck component with its yaw clamped to plus or minus maxYaw. The default of
                // 180 leaves the whole circle open.
                JobScene.Set(aim, "aimComponents", new[] { new AimSystem.AimComponent { Transform = neckPart, LimitYaw = true, MinYaw = -maxYaw, MaxYaw = maxYaw } });
                // The manager holds this one aim system. The visibility test adds visibility
                // events to it through fill.
                JobScene.Set(go.AddComponent<AimSystemManager>(), "systems", new[] { aim });
                if (fill != null)
                {
                    fill(go);
                }
            });
            // Copied out after Build, because a lambda cannot assign an out parameter directly.
            neck = neckPart;
            return character.GetComponent<AimSystem>();
        }

        static float AngleToward(Transform part, Transform target)
        {
            // Unsigned angle in degrees, from 0 to 180. A value of 0 means the part points
            // straight at the target.
            return Vector3.Angle(part.forward, target.position - part.position);
        }

        static BrainControlledModule_CharacterHeadLook HeadLook(AimSystem aim, Transform headOrient)
        {
            BrainControlledModule_CharacterHeadLook look = aim.gameObject.AddComponent<BrainControlledModule_CharacterHeadLook>();
            JobScene.Set(look, "headOrient", headOrient);
            // A z value of 15 here is the roll that Inspect mode gives the neck, as the test on
            // LookAtCharacter checks.
            JobScene.Set(look, "inspectHeadOrientAngles", new Vector3(0f, 0f, 15f));
            JobScene.Set(look, "lookAimSystem", aim);
            return look;
        }

        [Fact]
        public void LookAtPlayerTurnsTheNeckTowardThePlayersHeadAfterAShortFade()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            AimSystem aim = Character(out Transform neck);
            BrainControlledModule_CharacterHeadLook look = HeadLook(aim, neck);
            EngineLoop.RunFrames(2);
            bool completed = false;
            // Measured before the call, so the next check can bound how far the neck turns in the
            // first frames.
            float before = AngleToward(neck, rig.Head.transform);

            look.LookAtPlayer(Effect(look, () => completed = true), BrainControlledModule_CharacterHeadLook.CharacterLookMode.Direct);
            EngineLoop.RunFrames(2);

            Assert.True(completed);
            Assert.Equal(rig.Head.transform, aim.Target);
            // After two frames the neck has turned toward the head by at most 5 degrees, the short
            // fade, and has not turned away.
            Assert.InRange(AngleToward(neck, rig.Head.transform), before - 5f, before);
            EngineLoop.RunSeconds(1.5f);
            // After 1.5 seconds the neck points within 1 degree of the player's head.
            Assert.InRange(AngleToward(neck, rig.Head.transform), 0f, 1f);
        }

        [Fact]
        public void ThePartStopsAtItsYawLimit()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            AimSystem aim = Character(out Transform neck, 20f);
            EngineLoop.RunFrames(1);

            aim.SetTarget(rig.Head.transform);
            EngineLoop.RunSeconds(1.5f);

            // With the limit at 20 degrees, the neck settles at a local yaw of 20, compared to one
            // decimal place.
            Assert.Equal(20f, neck.localEulerAngles.y, 1);
        }

        [Fact]
        public void LookAtCharacterTakesItsListedPartOrElseItsRootAndNoLookClearsTheTarget()
        {
            FirstScene.Create();
            AimSystem aim = Character(out Transform neck);
            BrainControlledModule_CharacterHeadLook look = HeadLook(aim, neck);
            UniqueObjectData mortyData = Asset<UniqueObjectData>("Morty"), jerryData = Asset<UniqueObjectData>("Jerry");
            Transform mortyHead = new GameObject("MortyHead").transform;
            Build("Morty", Vector3.zero, go =>
            {
                JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", mortyData);
                JobScene.Set(go.AddComponent<CharacterPartsListing>(), "parts", new[] { new CharacterPartsListing.Part { id = CharacterPartID.Head, transform = mortyHead } });
            });
            GameObject jerry = Build("Jerry", Vector3.zero, go => JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", jerryData));
            int completed = 0;

            // Morty has a parts listing with a head, so the target is that head transform, and
            // Inspect rolls the neck to 15 degrees on z.
            look.LookAtCharacter(Effect(look, () => completed++), mortyData, CharacterPartID.Head, BrainControlledModule_CharacterHeadLook.CharacterLookMode.Inspect);
            Assert.Equal(mortyHead, aim.Target);
            Assert.Equal(15f, neck.localEulerAngles.z, 1);
            // Jerry has no parts listing, so the target falls back to his root transform, and
            // Direct brings the roll back to 0.
            look.LookAtCharacter(Effect(look, () => completed++), jerryData, CharacterPartID.Head, BrainControlledModule_CharacterHeadLook.CharacterLookMode.Direct);
            Assert.Equal(jerry.transform, aim.Target);
            Assert.Equal(0f, neck.localEulerAngles.z, 1);
            // NoLook clears the target without choosing a new one.
            look.LookAtCharacter(Effect(look, () => completed++), jerryData, CharacterPartID.Head, BrainControlledModule_CharacterHeadLook.CharacterLookMode.NoLook);
            Assert.Null(aim.Target);
            look.MuteLook(Effect(look, () => completed++), true);
            // While muted, LookAtPlayer leaves the target empty but still completes.
            look.LookAtPlayer(Effect(look, () => completed++), BrainControlledModule_CharacterHeadLook.CharacterLookMode.Direct);

            Assert.Null(aim.Target);
            // Five calls and five completions: each call completes whether or not it changes the
            // target.
            Assert.Equal(5, completed);
        }

        [Fact]
        public void TheManagerAimsOnlyWhileTheCharacterIsSeen()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            // The manager is given visibility events, so it holds off aiming until the character
            // is reported as seen.
            AimSystem aim = Character(out Transform neck, 180f, go => JobScene.Set(go.GetComponent<AimSystemManager>(), "optionalVisibilityEvents", go.AddComponent<VisibilityEvents>()));
            EngineLoop.RunFrames(1);
            Quaternion start = neck.rotation;

            aim.SetTarget(rig.Head.transform);
            EngineLoop.RunSeconds(0.5f);
            // Half a second with a target set but no visibility leaves the neck exactly as it
            // started.
            Assert.Equal(start, neck.rotation);

            // SendMessage calls the same OnBecameVisible method that the engine calls when a
            // renderer comes into view.
            aim.gameObject.SendMessage("OnBecameVisible");
            EngineLoop.RunSeconds(1.5f);
            Assert.InRange(AngleToward(neck, rig.Head.transform), 0f, 1f);
        }

        [Fact]
        public void RicksAnimationEventsPullTheGunGazeCarryAndDumpTheBasketAndOpenPortals()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            UniqueObjectData basketData = Asset<UniqueObjectData>("Basket"), portalData = Asset<UniqueObjectData>("GaragePortal");
            GameObject gunRight = new GameObject("Gun"), gunLeft = new GameObject("GunLeft");
            // Both guns start inactive, so PullGun's choice of hand shows in which one becomes
            // active.
            gunRight.SetActive(false);
            gunLeft.SetActive(false);
            Transform hand = new GameObject("Hand").transform;
            AudioClip zap = Clip("Zap");
            SwirlyPortalEntranceController portal = Build("Portal", new Vector3(0f, 1f, 1f), go =>
            {
                JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", portalData);
                go.AddComponent<SwirlyPortalEntranceController>();
            }).GetComponent<SwirlyPortalEntranceController>();
            PortalGunController portalGun = Build("PortalGun", new Vector3(0f, 1f, 0f), go =>
            {
                PortalGunController gun = go.AddComponent<PortalGunController>();
                JobScene.Set(gun, "fireFromPoint", go.transform);
                JobScene.Set(gun, "shotPrefab", new GameObject("Shot"));
                JobScene.Set(gun, "lorvevelAudioSource", go.AddComponent<AudioSourceHelper>());
                JobScene.Set(gun, "fireClip", zap);
            }).GetComponent<PortalGunController>();
            GameObject basket = Item("Basket", new Vector3(0f, 0f, 2f), null, go => JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", basketData));
            Animator animator = null;
            AimSystem aim = Character(out Transform neck, 180f, go =>
            {
                AimSystem look = go.GetComponent<AimSystem>();
                Transform spine = go.transform.Find("Spine/Neck");
                // This replaces Character's single component with two on the same neck, both at
                // ratio 0. The gaze check then sees component 1 raised to 0.25.
                JobScene.Set(look, "aimComponents", new[] { new AimSystem.AimComponent { Transform = spine, Ratio = 0f }, new AimSystem.AimComponent { Transform = spine, Ratio = 0f } });
                RickAnimationEventController events = go.AddComponent<RickAnimationEventController>();
                animator = go.AddComponent<Animator>();
                JobScene.Set(events, "gunController", gunRight.AddComponent<ProjectileGunController>());
                JobScene.Set(events, "gunControllerLeft", gunLeft.AddComponent<ProjectileGunController>());
                JobScene.Set(events, "laundryBasket", basketData);
                JobScene.Set(events, "hand", hand);
                JobScene.Set(events, "animator", animator);
                JobScene.Set(events, "lookSystem", look);
                JobScene.Set(events, "portals", new[] { portalData });
                JobScene.Set(events, "portalGunController", portalGun);
            });
            RickAnimationEventController rick = aim.GetComponent<RickAnimationEventController>();
            EngineLoop.RunFrames(1);

            rick.RightHanded = false;
            // When left-handed, PullGun activates only the left gun.
            rick.PullGun();
            Assert.True(gunLeft.activeSelf);
            Assert.False(gunRight.activeSelf);

            // After 0.3 seconds the player's head is the target and the spine component's ratio is
            // 0.25.
            rick.GazeAtUsingSpine("player");
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(rig.Head.transform, aim.Target);
            Assert.Equal(0.25f, aim.GetAimComponent(1).Ratio);
            // A name that is not the player clears the target.
            rick.GazeAt("somebody");
            Assert.Null(aim.Target);

            // Picking up parents the basket under the hand and sets the animator's HoldingLaundry
            // flag. Dumping clears both the property and the flag.
            rick.PickUpLaundry();
            Assert.Equal(hand, basket.transform.parent);
            Assert.True(animator.GetBool("HoldingLaundry"));
            rick.DumpBasket();
            Assert.False(rick.HoldingLaundry);
            Assert.False(animator.GetBool("HoldingLaundry"));

            rick.RightHanded = true;
            // Right-handed again, the first listed portal is opened through the portal gun. Its
            // fire clip plays and the portal enters Opening.
            rick.CreatePortal(0);
            EngineLoop.RunSeconds(0.3f);
            Assert.True(IsPlaying(zap));
            Assert.Equal(PortalEntranceState.Opening, portal.State);
        }

        [Fact]
        public void CinematicEffectsShowDropAndBreakGunsKillThePetAndSwitchThePuppet()
        {
            WorldItemData buttmouthData = Asset<WorldItemData>("Buttmouth");
            UniqueObjectData buttmouthObject = Asset<UniqueObjectData>("ButtmouthObject");
            GameObject pet = Build("Buttmouth", Vector3.zero, go => JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", buttmouthObject));
            GameObject killGun = new GameObject("KillGun");
            // The thrown gun sits 50 m below the scene. It is non-kinematic with gravity off, so
            // any velocity seen later comes from the drop.
            GameObject thrown = Item("ThrownGun", new Vector3(0f, -50f, 0f));
            thrown.GetComponent<Rigidbody>().isKinematic = false;
            thrown.GetComponent<Rigidbody>().useGravity = false;
            HighFiveController highFive = new GameObject("HighFive").AddComponent<HighFiveController>();
            PuppetMaster puppet = new GameObject("Puppet").AddComponent<PuppetMaster>();
            AudioClip crack = Clip("Crack");
            BrainControlledModule_RickCinematicEvent cinematic = null;
            BrainControlledModule_Puppetmaster puppetModule = null;
            BrainControlledModule_RickGun_Breaks breaks = null;
            Build("RickBrain", new Vector3(0f, 1f, 0f), go =>
            {
                cinematic = go.AddComponent<BrainControlledModule_RickCinematicEvent>();
                JobScene.Set(cinematic, "RickKillGun", killGun);
                JobScene.Set(cinematic, "ThrownRickGun", thrown);
                JobScene.Set(cinematic, "highFiverController", highFive);
                puppetModule = go.AddComponent<BrainControlledModule_Puppetmaster>();
                JobScene.Set(puppetModule, "puppetmaster", puppet);
                breaks = go.AddComponent<BrainControlledModule_RickGun_Breaks>();
                JobScene.Set(breaks, "GunHalf1", Item("Half1", new Vector3(0f, -50f, 0f)));
                JobScene.Set(breaks, "GunHalf2", Item("Half2", new Vector3(0f, -50f, 0f)));
                JobScene.Set(breaks, "Half1pos", go.transform);
                JobScene.Set(breaks, "Half2pos", go.transform);
                JobScene.Set(breaks, "breakSoundClip", crack);
            });
            int completed = 0;

            // Toggling on lets the high-five controller accept a high five.
            cinematic.HighFiverToggle(Effect(cinematic, () => completed++), true);
            Assert.True(highFive.CanHighFive);
            cinematic.DropRickGun(Effect(cinematic, () => completed++));
            EngineLoop.RunFrames(2);
            Assert.False(killGun.activeSelf);
            // The drop spawns a copy named with Unity's (Clone) suffix and gives it a nonzero
            // velocity, while the held kill gun is hidden.
            Assert.NotEqual(Vector3.zero, GameObject.Find("ThrownGun(Clone)").GetComponent<Rigidbody>().velocity);
            // Killing raises KILLED on the pet's item data and deactivates the pet object. That
            // makes three completions so far.
            List<string> events = Events(buttmouthData, () => cinematic.GrabAndKillButtmouth(Effect(cinematic, () => completed++), buttmouthData, buttmouthObject));
            Assert.Equal(new[] { "KILLED" }, events);
            Assert.False(pet.activeSelf);
            Assert.Equal(3, completed);

            // Turning the influence off sets the puppet's mapping weight to 0, and restoring
            // returns it to 1.
            puppetModule.TogglePuppetmasterInfluence(Effect(puppetModule, () => completed++), false);
            Assert.Equal(0f, puppet.mappingWeight);
            puppetModule.RestorePreviousState(Effect(puppetModule, () => completed++));
            Assert.Equal(1f, puppet.mappingWeight);

            // Breaking spawns both halves as clones and plays the crack clip. Each of the six
            // calls completed once.
            breaks.BreakGun(Effect(breaks, () => completed++));
            EngineLoop.RunFrames(1);
            Assert.NotNull(GameObject.Find("Half1(Clone)"));
            Assert.NotNull(GameObject.Find("Half2(Clone)"));
            Assert.True(IsPlaying(crack));
            Assert.Equal(6, completed);
        }

        [Fact]
        public void TheCarGlowFollowsTheVoiceAndItsSoundsPlayOnAnimationEvents()
        {
            AudioClip voice = Clip("Voice");
            float[] samples = new float[voice.samples];
            for (int i = 0; i < samples.Length; i++)
            {
                // A sine with amplitude 0.8. The alpha range asserted below tops out just above
                // that peak.
                samples[i] = 0.8f * Mathf.Sin(i * 0.05f);
            }
            voice.SetData(samples, 0);
            AudioClip flyIn = Clip("FlyIn"), hood = Clip("Hood");
            AudioSource voiceSource = null;
            Material glow = null;
            Build("RicksCar", Vector3.zero, go =>
            {
                voiceSource = go.AddComponent<AudioSource>();
                MeshRenderer renderer = go.AddComponent<MeshRenderer>();
                renderer.material = new Material(Shader.Find("Glow"));
                RicksCarVoiceGlowEffect effect = go.AddComponent<RicksCarVoiceGlowEffect>();
                JobScene.Set(effect, "voiceSource", voiceSource);
                JobScene.Set(effect, "glowRenderer", renderer);
                RicksCarSoundController sounds = go.AddComponent<RicksCarSoundController>();
                JobScene.Set(sounds, "carEngineDoor", go.transform);
                JobScene.Set(sounds, "carRootAudioSourceHelper", go.AddComponent<AudioSourceHelper>());
                JobScene.Set(sounds, "car_FlyIn", flyIn);
                JobScene.Set(sounds, "hoodOpen", hood);
            });
            glow = voiceSource.GetComponent<Renderer>().material;

            voiceSource.clip = voice;
            voiceSource.Play();
            // After 0.2 seconds of voice, the glow's alpha lies between 0.5 and 0.81.
            EngineLoop.RunSeconds(0.2f);
            Assert.InRange(glow.color.a, 0.5f, 0.81f);
            voiceSource.Stop();
            EngineLoop.RunSeconds(0.1f);
            // Once the voice stops, a tenth of a second is enough for the glow color to reach
            // fully clear.
            Assert.Equal(Color.clear, glow.color);

            // These messages call the handlers that animation events call by name. The fly-in goes
            // to the root helper, and the hood sound is heard as playing.
            voiceSource.gameObject.SendMessage("RicksCar_FlyInSound");
            voiceSource.gameObject.SendMessage("RicksCar_HoodOpenSound");
            Assert.Equal(flyIn, voiceSource.GetComponent<AudioSourceHelper>().Clip);
            Assert.True(voiceSource.GetComponent<AudioSourceHelper>().IsPlaying);
            Assert.True(IsPlaying(hood));
        }
    
        [Fact]
        public void TheBodyWigglesWhileTheVoiceSpeaksAndSettlesWhenItEnds()
        {
            // A half-second line with a faster sine, so the voice level stays high and changes
            // quickly while it plays.
            AudioClip line = Clip("Line", 0.5f);
            float[] samples = new float[line.samples];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = 0.8f * Mathf.Sin(i * 0.3f);
            }
            line.SetData(samples, 0);
            Transform body = new GameObject("Body").transform;
            BrainControlledModule_Voice voice = null;
            Build("Meeseeks", Vector3.zero, go =>
            {
                voice = go.AddComponent<BrainControlledModule_Voice>();
                JobScene.Set(voice, "voiceLorvevelAudioSource", go.AddComponent<AudioSourceHelper>());
                ShakeBasedOnVoiceModule shake = go.AddComponent<ShakeBasedOnVoiceModule>();
                JobScene.Set(shake, "voiceModule", voice);
                JobScene.Set(shake, "speakingWiggleTransform", body);
                JobScene.Set(shake, "wiggleAmount", new Vector3(0f, 0f, 10f));
                JobScene.Set(shake, "wiggleSpeed", 5f);
            });

            voice.PlayVO(Effect(voice, () => { }), line);
            EngineLoop.RunSeconds(0.3f);
            // 0.3 seconds in, the voice is still playing and the body has been rotated away from
            // zero.
            Assert.NotEqual(Vector3.zero, body.localEulerAngles);
            // By 0.8 seconds the 0.5-second line has ended, and the body has settled back to zero
            // rotation.
            EngineLoop.RunSeconds(0.5f);

            Assert.Equal(Vector3.zero, body.localEulerAngles);
        }
    }
}
