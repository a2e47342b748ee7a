/*
 * Drives the garage blast-shield system through the lever, the panel buttons, teleports and
 * brain-module effects. Build loads all scenes, gives each destination scene a root with a portal,
 * then creates the garage portal with its teleport zone, the automatic portal gun, the lever
 * panel, and the system root with two shield spawners, the profile and the module, all wired by
 * field name before activation. Tests then check shield states, portal state and parent, the shown
 * label, scene activation and played clips. Private nested types and fields are reached through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.SceneManagement;
using LanlaLin.Teleportation;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.J25Scene;

namespace Game.Tests
{
    /// <summary>
    /// Each test starts from a fresh rig and event log; the shield, portal, lever and scene fields
    /// are set by Build.
    /// </summary>
    public class J26_BlastShieldTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        /// <summary>
        /// The first four name the garage portal, its teleport zone, the gun and the lever panel;
        /// the last two are the destination portals of the two initial locations.
        /// </summary>
        readonly UniqueObjectData portalData, zoneData, gunData, leverData, livingRoomPortal, bathroomPortal;
        /// <summary>
        /// Created per test instance and given to the shield prefabs and the profile, so tests can
        /// check which clip was played.
        /// </summary>
        readonly AudioClip openClip = JobScene.Clip("BlastOpen", 1f), closeClip = JobScene.Clip("BlastClose", 1f), errorClip = JobScene.Clip("Error", 1f);
        BlastShieldSystemController system;
        BlastShieldProfileController profile;
        BrainControlledModule_BlastShieldSystem module;
        GrabbableSlider lever;
        PushableButton prev, next;
        TextMeshPro label;
        SwirlyPortalEntranceController portal;
        TeleportZone portalZone;
        SceneController livingRoom, bathroom;

        public J26_BlastShieldTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
            portalData = JobScene.Asset<UniqueObjectData>("GaragePortal");
            zoneData = JobScene.Asset<UniqueObjectData>("GaragePortalZone");
            gunData = JobScene.Asset<UniqueObjectData>("AutoPortalGun");
            leverData = JobScene.Asset<UniqueObjectData>("BlastShieldLever");
            livingRoomPortal = JobScene.Asset<UniqueObjectData>("LivingRoomPortal");
            bathroomPortal = JobScene.Asset<UniqueObjectData>("BathroomPortal");
        }

        // A destination scene as its file would hold it, loaded by the multi-scene controller: its root with
        // inactive content, a portal the garage portal can lead to.
        static SceneController SceneRoot(string sceneName, UniqueObjectData portalData)
        {
            // Waits up to ten frames for the named scene to report that it is loaded.
            for (int i = 0; i < 10 && !SceneManager.GetSceneByName(sceneName).isLoaded; i++)
            {
                EngineLoop.Frame();
            }
            GameObject root = JobScene.Inactive(sceneName + "Root");
            // Sets the object's private scene handle by reflection so the root counts as part of
            // the named scene.
            typeof(GameObject).GetField("sceneHandle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(root, SceneManager.GetSceneByName(sceneName).handle);
            GameObject content = JobScene.Inactive(sceneName + "Portal", root.transform);
            // The garage passes null and gets a root with no portal.
            if (portalData != null)
            {
                Add<UniqueObject>(content, "uniqueObjectData", portalData);
                content.AddComponent<SwirlyPortalEntranceController>();
            }
            root.SetActive(true);
            return root.AddComponent<SceneController>();
        }

        static object Locations(params object[] entries)
        {
            // Builds an array of the profile's private PortalLocation type from flat triples of
            // portal data, label text and scene name, each passed in that order to its
            // constructor. The six entries in Build make two locations.
            Type type = typeof(BlastShieldProfileController).GetNestedType("PortalLocation", BindingFlags.NonPublic);
            Array array = Array.CreateInstance(type, entries.Length / 3);
            for (int i = 0; i < entries.Length; i += 3)
            {
                array.SetValue(Activator.CreateInstance(type, entries[i], entries[i + 1], entries[i + 2]), i / 3);
            }
            return array;
        }

        /// <summary>
        /// A shield prefab with an animator, the open and close clips, an audio helper and a portal
        /// attach point one metre up.
        /// </summary>
        BlastShieldController ShieldPrefab(string name)
        {
            GameObject shield = Prefab(new GameObject(name));
            GameObject point = Child(shield, "PortalPoint", new Vector3(0f, 1f, 0f));
            return Add<BlastShieldController>(shield, "animator", shield.AddComponent<Animator>(), "blastOpenClip", openClip, "blastCloseClip", closeClip,
                "lorvevelAudioSource", shield.AddComponent<AudioSourceHelper>(), "portalAttachPoint", point.AddComponent<AttachablePortalPoint>());
        }

        // The garage as its scene holds it: the portal with its teleport zone, the automatic portal gun, the lever
        // panel with its buttons and label, and the system spawning both shields. Locations: Living Room, Bathroom.
        void Build()
        {
            Zone(Resources.Load<UniqueObjectData>("Start/StartZone"), Vector3.zero);
            // All scenes are loaded before their roots are made, because SceneRoot waits on each
            // scene's loaded flag.
            GlobalStorage.Instance.MultiSceneController.LoadAllScenes();
            SceneRoot("RicksGarage", null);
            livingRoom = SceneRoot("LivingRoom", livingRoomPortal);
            bathroom = SceneRoot("Bathroom", bathroomPortal);

            // The teleport zone is at z 5 and the portal one metre past it at z 6, the same z as
            // the system root.
            portalZone = Zone(zoneData, new Vector3(0f, 0f, 5f));
            GameObject portalGo = Child(null, "GaragePortal", new Vector3(0f, 1f, 6f), false);
            Add<UniqueObject>(portalGo, "uniqueObjectData", portalData);
            portal = Add<SwirlyPortalEntranceController>(portalGo, "teleportZone", portalZone);
            portalGo.SetActive(true);

            GameObject gun = Child(null, "AutoPortalGun", new Vector3(0f, 2f, 6f), false);
            Add<UniqueObject>(gun, "uniqueObjectData", gunData);
            Add<PortalGunController>(gun, "fireFromPoint", gun.transform, "shotPrefab", Prefab(new GameObject("Shot")),
                "lorvevelAudioSource", gun.AddComponent<AudioSourceHelper>(), "fireClip", JobScene.Clip("Fire", 0.5f));
            gun.SetActive(true);

            GameObject panel = Child(null, "LeverPanel", new Vector3(3f, 1f, 3f), false);
            GameObject handle = Child(panel, "Lever", Vector3.zero);
            handle.AddComponent<Rigidbody>();
            handle.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            handle.AddComponent<GrabbableItem>();
            // The lever slides on Y, with its upper position at 0.3, and starts locked at the top.
            lever = Add<GrabbableSlider>(handle, "axis", IndirectGrabbableController.AxisTypes.Y, "upperPosition", 0.3f, "initialLock", LimitedIndirectGrabbableController.LockingPosition.Upper);
            prev = Add<PushableButton>(Child(panel, "Prev", new Vector3(-0.5f, 0f, 0f)));
            next = Add<PushableButton>(Child(panel, "Next", new Vector3(0.5f, 0f, 0f)));
            // One chained assignment gives both buttons the same small collider.
            prev.gameObject.AddComponent<BoxCollider>().size = next.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            label = Child(panel, "Label", new Vector3(0f, 0.5f, 0f)).AddComponent<TextMeshPro>();
            Add<UniqueObject>(panel, "uniqueObjectData", leverData);
            Add<BlastShieldLeverReference>(panel, "lever", lever, "buttonPrev", prev, "buttonNext", next, "locationLabel", label,
                "buttonMaterializer", Add<MaterializeEffect>(panel, "wireframeMaterial", Mat("Wireframe")));
            panel.SetActive(true);

            GameObject root = Child(null, "BlastShieldSystem", new Vector3(0f, 0f, 6f), false);
            GameObject back = Add<GameObjectPrefabSpawner>(Child(root, "BackSpawner", Vector3.zero), "prefab", ShieldPrefab("BackShield").gameObject, "spawnOnAwake", false).gameObject;
            GameObject front = Add<GameObjectPrefabSpawner>(Child(root, "FrontSpawner", new Vector3(0f, 0f, -2f)), "prefab", ShieldPrefab("FrontShield").gameObject, "spawnOnAwake", false).gameObject;
            // The back-side plane is at world z 5.5, half a metre in front of the root at z 6; the
            // head test steps across it.
            Transform backSide = Child(root, "BackSide", new Vector3(0f, 0f, -0.5f)).transform;
            system = Add<BlastShieldSystemController>(root, "portalData", portalData, "teleportZoneData", zoneData, "automaticPortalGunData", gunData,
                "leverData", leverData, "worldItem", JobScene.Item(root, JobScene.Asset<WorldItemData>("BlastShield")),
                "backBlastShieldSpawner", back.GetComponent<GameObjectPrefabSpawner>(), "frontBlastShieldSpawner", front.GetComponent<GameObjectPrefabSpawner>(), "backSide", backSide);
            profile = Add<BlastShieldProfileController>(root, "garageEntrancePortalData", portalData, "blastShieldLeverData", leverData, "blastShieldSystem", system,
                "errorSoundClip", errorClip, "initialAllowedPortalLocations", Locations(livingRoomPortal, "Living Room", "LivingRoom", bathroomPortal, "Bathroom", "Bathroom"));
            module = root.AddComponent<BrainControlledModule_BlastShieldSystem>();
            root.SetActive(true);
            // After these five frames the label already shows the first location, as the first
            // test checks.
            EngineLoop.RunFrames(5);
        }

        // The right hand grabs the lever and pulls it all the way down, then lets go.
        void PullLever()
        {
            // The top position is recorded before grabbing so every step is measured from the
            // lever's resting place.
            Vector3 top = lever.transform.position;
            Grab(rig, lever.gameObject);
            for (int i = 1; i <= 8; i++)
            {
                // The hand moves 0.05 down each frame for eight frames, 0.4 in all, with one frame
                // run per step so the slider can follow.
                rig.Hands[1].transform.position = top + Vector3.down * 0.05f * i;
                EngineLoop.RunFrames(1);
            }
            Release(rig);
            MoveHand(rig, new Vector3(0.25f, 1.2f, 0.3f));
        }

        static AudioClip Played(BlastShieldController shield)
        {
            // Returns the clip currently assigned to the shield's private audio helper.
            return ((AudioSourceHelper)JobScene.Get(shield, "lorvevelAudioSource")).Clip;
        }

        [Fact]
        public void PullingTheLeverRaisesTheBackShieldAndOpensThePortalToTheShownLocation()
        {
            // Any exception logged during the run fails the final assertion.
            List<string> exceptions = JobScene.Logs(LogType.Exception);
            Build();
            Assert.Equal("Living Room", label.text);

            PullLever();
            Assert.True(lever.IsLowerLocked);
            Assert.Contains("BlastShield ACTIVATED", events);
            // Three seconds let the back shield rise and the living room activate.
            EngineLoop.RunSeconds(3f);

            Assert.True(livingRoom.IsActivated);
            Assert.Equal(livingRoomPortal, portal.Target.UniqueObjectData);
            Assert.Equal(BlastShieldState.Raised, system.BackBlastShield.State);
            Assert.Equal(BlastShieldState.Lowered, system.FrontBlastShield.State);
            Assert.Same(openClip, Played(system.BackBlastShield));
            // The garage portal is re-parented onto the raised back shield's attach point.
            Assert.Same(system.BackBlastShield.PortalAttachPoint.transform, portal.transform.parent);
            Assert.Equal(LanlaLin.Portals.PortalEntranceState.Open, portal.State);

            // Pressing Next while the portal is open sends the lever back up, lowers the back
            // shield with the close clip, closes the portal and deactivates the living room.
            Press(rig, next);
            Assert.Equal("Bathroom", label.text);
            EngineLoop.RunSeconds(2f);

            Assert.True(lever.IsUpperLocked);
            Assert.Equal(BlastShieldState.Lowered, system.BackBlastShield.State);
            Assert.Same(closeClip, Played(system.BackBlastShield));
            Assert.Equal(LanlaLin.Portals.PortalEntranceState.Closed, portal.State);
            Assert.False(livingRoom.IsActivated);
            Assert.Equal(bathroomPortal, profile.TargetPortalLocationData);
            Assert.Empty(exceptions);
        }
    
        [Fact]
        public void RetargetingThePortalElsewhereDeactivatesTheFullyActivatedLocation()
        {
            Build();
            PullLever();
            EngineLoop.RunSeconds(3f);
            Assert.True(livingRoom.IsActivated);
            // The bathroom starts activating before the retarget; afterwards only the bathroom is
            // activated and the label follows the new target.
            bathroom.BeginDelayedActivation();
            EngineLoop.RunFrames(5);

            portal.SetTarget(bathroomPortal);
            EngineLoop.RunSeconds(2f);

            Assert.Equal("Bathroom", label.text);
            Assert.False(livingRoom.IsActivated);
            Assert.True(bathroom.IsActivated);
        }

        [Fact]
        public void ChangingTheLocationWhenNotAllowedPlaysTheErrorSoundAndBadLocationsAreRefused()
        {
            List<string> errors = JobScene.Logs(LogType.Error);
            Build();
            // Changes are disallowed through the module effect, which completes within a frame;
            // Next then plays the error clip and leaves the label unchanged.
            JobScene.EffectRun refused = JobScene.RunEffect(module, "AllowUserToChangePortalLocation", false);
            EngineLoop.RunFrames(1);
            Assert.True(refused.Completed);

            Press(rig, next);
            Assert.True(JobScene.IsPlaying(errorClip));
            Assert.Equal("Living Room", label.text);

            // An empty scene name and a null portal are both refused, each logging one error that
            // contains "Command aborted".
            Assert.False(profile.AddNewPortalLocation(JobScene.Asset<UniqueObjectData>("Nowhere"), "Nowhere", ""));
            Assert.False(profile.AddNewPortalLocation(null, "Nowhere", "Nowhere"));
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.Contains("Command aborted", e));
            // Changes are allowed again directly, and two Next presses cycle through both
            // locations back to Living Room.
            profile.canChangePortalLocation = true;
            Press(rig, next);
            Press(rig, next);
            Assert.Equal("Living Room", label.text);
        }

        [Fact]
        public void BrainEffectsAddAndRemoveLocationsAndWaitForOneToBeSelected()
        {
            Build();
            UniqueObjectData kitchen = JobScene.Asset<UniqueObjectData>("KitchenPortal");
            // Adds a kitchen location with an empty label. The wait effect stays pending until
            // that location is chosen.
            JobScene.RunEffect(module, "AddAvailablePortalLocation", kitchen, "", "RicksGarage");
            JobScene.EffectRun wait = JobScene.RunEffect(module, "WaitForLocationSelected", kitchen);
            EngineLoop.RunFrames(3);
            Assert.False(wait.Completed);

            // With locations Living Room, Bathroom and Kitchen, Prev from the first one wraps to
            // the kitchen. Its empty label shows as *NEW LOCATION*.
            Press(rig, prev);
            Assert.Equal("*NEW LOCATION*", label.text);
            Assert.True(wait.Completed);

            // Removing the shown kitchen moves the label back to Living Room. Removing every
            // location leaves an empty label, no target location and no portal target.
            JobScene.RunEffect(module, "RemoveAvailablePortalLocation", kitchen);
            EngineLoop.RunFrames(2);
            Assert.Equal("Living Room", label.text);
            JobScene.RunEffect(module, "RemoveAvailablePortalLocation", livingRoomPortal);
            JobScene.RunEffect(module, "RemoveAvailablePortalLocation", bathroomPortal);
            EngineLoop.RunFrames(2);
            Assert.Equal("", label.text);
            Assert.Null(profile.TargetPortalLocationData);
            Assert.Null(portal.Target);
        }

        [Fact]
        public void TeleportingAwaySendsTheLeverBackUpUnlessTheDestinationIsIgnored()
        {
            TeleportZone couch = Zone(JobScene.Asset<UniqueObjectData>("CouchZone"), new Vector3(-5f, 0f, 0f));
            TeleportZone toilet = Zone(JobScene.Asset<UniqueObjectData>("ToiletZone"), new Vector3(-10f, 0f, 0f));
            Build();
            // Set after Build, which puts the toilet zone's data on the system's ignore list.
            JobScene.Set(system, "ignoreDestinations", new[] { toilet.UniqueObjectData });
            PullLever();
            EngineLoop.RunSeconds(3f);
            Assert.Equal(BlastShieldState.Raised, system.BackBlastShield.State);

            // Teleporting to an ignored destination leaves the lever down and the back shield
            // raised.
            GlobalStorage.Instance.TeleportationController.Teleport(toilet);
            EngineLoop.RunSeconds(1f);
            Assert.Same(toilet, GlobalStorage.Instance.TeleportationController.CurrentZone);
            Assert.True(lever.IsLowerLocked);
            Assert.Equal(BlastShieldState.Raised, system.BackBlastShield.State);

            // Teleporting to the couch, which is not ignored, raises the lever, lowers the shield
            // and deactivates the living room.
            GlobalStorage.Instance.TeleportationController.Teleport(couch);
            EngineLoop.RunSeconds(2.5f);
            Assert.True(lever.IsUpperLocked);
            Assert.Equal(BlastShieldState.Lowered, system.BackBlastShield.State);
            Assert.False(livingRoom.IsActivated);
        }

        [Fact]
        public void TheHeadPassingTheBackPlaneLowersTheShields()
        {
            Build();
            // The rig is first placed in the portal zone at z 5, in front of the back plane at z
            // 5.5.
            GlobalStorage.Instance.TeleportationController.Teleport(portalZone);
            EngineLoop.RunSeconds(1f);
            PullLever();
            EngineLoop.RunSeconds(3f);
            Assert.Equal(BlastShieldState.Raised, system.BackBlastShield.State);

            // Moving the rig's parent one metre forward carries the head past that plane.
            rig.CameraTransform.parent.position += Vector3.forward;
            EngineLoop.RunSeconds(2f);

            Assert.True(lever.IsUpperLocked);
            Assert.Equal(BlastShieldState.Lowered, system.BackBlastShield.State);
        }

        [Fact]
        public void ReconfigureOpensThePortalOnTheFrontShieldButOnTheBackOnlyWithAutoOpen()
        {
            Build();
            // Auto-open is turned off first; the bathroom is then activated and targeted.
            JobScene.RunEffect(module, "SetAutoOpenPortal", false);
            bathroom.BeginDelayedActivation();
            EngineLoop.RunFrames(5);
            portal.SetTarget(bathroomPortal);
            Assert.Equal("Bathroom", label.text);
            // Raising the back shield completes, but the portal stays closed because auto-open is
            // off.
            JobScene.EffectRun back = JobScene.RunEffect(module, "Reconfigure", BlastShieldSystemConfiguration.RaisedBack);
            EngineLoop.RunSeconds(3f);
            Assert.True(back.Completed);
            Assert.Equal(BlastShieldState.Raised, system.BackBlastShield.State);
            Assert.Equal(LanlaLin.Portals.PortalEntranceState.Closed, portal.State);

            // Raising the front shield lowers the back one and moves the portal onto the front
            // shield's attach point, where it opens even with auto-open off.
            JobScene.RunEffect(module, "Reconfigure", BlastShieldSystemConfiguration.RaisedFront);
            EngineLoop.RunSeconds(4f);
            Assert.Equal(BlastShieldState.Lowered, system.BackBlastShield.State);
            Assert.Equal(BlastShieldState.Raised, system.FrontBlastShield.State);
            Assert.Same(system.FrontBlastShield.PortalAttachPoint.transform, portal.transform.parent);
            Assert.Equal(LanlaLin.Portals.PortalEntranceState.Open, portal.State);
        }
    }
}
