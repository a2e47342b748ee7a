/*
 * Tests the shrink machine's parts: the lever that teleports the player into the dish, the brain
 * module that forces a shrunk player back out, the machine controller that changes the garage
 * while the player is shrunk, and the dish tray's eject button. The constructor builds a garage
 * zone and a dish zone and teleports the player into the garage, so each test starts there. Lever
 * and Machine build their objects inactive, fill the fields, then switch them on. Pull drives the
 * lever to its lower end, and the tests then advance seconds and check zones, render slices,
 * shadow settings and item states.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Teleportation;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J54_ShrinkMachineTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        /// <summary>
        /// The garage zone is at the origin and the dish zone at (3, 1, 0). Tests compare
        /// CurrentZone with these instances.
        /// </summary>
        readonly TeleportZone garage, dish;
        readonly WorldItemData leverData = JobScene.Asset<WorldItemData>("ShrinkLever"), gunData = JobScene.Asset<WorldItemData>("PortalGun");
        readonly AudioClip failClip = JobScene.Clip("Fail", 1f);
        readonly Material lightOn = JobScene.Mat(), lightOff = JobScene.Mat();
        /// <summary>
        /// Assigned by Lever and read by Pull and the asserts, so Lever must run before either.
        /// </summary>
        GrabbableHinge hinge;
        ParticleSystem failPfx;
        MeshRenderer leverLight;

        public J54_ShrinkMachineTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
            garage = JobScene.Zone(JobScene.Asset<UniqueObjectData>("GarageZone"), Vector3.zero);
            dish = JobScene.Zone(JobScene.Asset<UniqueObjectData>("DishZone"), new Vector3(3f, 1f, 0f));
            EngineLoop.RunFrames(2);
            GlobalStorage.Instance.TeleportationController.Teleport(garage, true, false, false, true);
            // One second lets the teleport into the garage finish before the test begins.
            EngineLoop.RunSeconds(1f);
        }

        // The shrink lever as the machine's scene holds it: a hinge resting at its upper end that teleports
        // into the dish zone when pulled to its lower lock.
        LeverControlledTeleporter Lever()
        {
            // Built inactive so every field is set before the teleporter wakes.
            GameObject go = JobScene.Inactive("ShrinkLever");
            go.transform.position = new Vector3(1f, 1f, 1f);
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            hinge = go.AddComponent<GrabbableHinge>();
            failPfx = JobScene.Child<ParticleSystem>(go, "FailSparks");
            failPfx.playOnAwake = false;
            leverLight = JobScene.Child<MeshRenderer>(go, "Light");
            LeverControlledTeleporter lever = go.AddComponent<LeverControlledTeleporter>();
            JobScene.Set(lever, "lever", hinge);
            JobScene.Set(lever, "teleportToData", dish.UniqueObjectData);
            JobScene.Set(lever, "myWorldItem", JobScene.Item(go, leverData));
            JobScene.Set(lever, "failPFX", new[] { failPfx });
            JobScene.Set(lever, "failAudioClip", failClip);
            JobScene.Set(lever, "leverLight", leverLight);
            JobScene.Set(lever, "leverLightEnabled", lightOn);
            JobScene.Set(lever, "leverLightDisabled", lightOff);
            // The portal gun's item data is listed as forbidden; the first test expects a held gun
            // to be dropped and disabled by a pull.
            JobScene.Set(lever, "forbiddenItems", new[] { gunData });
            go.SetActive(true);
            // One frame runs before the lock, then the hinge is locked at its upper end, so it
            // rests at a normalized value of 1.
            EngineLoop.RunFrames(1);
            hinge.LockUpper(false, true);
            return lever;
        }

        void Pull()
        {
            // Tweens the hinge to its lower end (normalized 0) over 0.1 s; the 0.15 s wait lets
            // the tween finish.
            hinge.TweenToNormalizedAxisValue(0f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.15f);
        }

        [Fact]
        public void PullingTheLeverDropsForbiddenItemsTeleportsIntoTheDishAndSendsTheLeverBack()
        {
            LeverControlledTeleporter lever = Lever();
            // The gun is spawned at the right hand and grabbed, so the pull can be seen taking it
            // away.
            GameObject gun = J18SceneData.Item("PortalGun", rig.Hands[1].transform.position, gunData);
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.NotNull(rig.Hands[1].InteractionHandController.CurrGrabbedItem);
            int activations = 0;
            lever.OnLeverActivated += l => activations++;

            Pull();
            // One pull gives exactly one activation and the "ShrinkLever ACTIVATED" event.
            Assert.Equal(1, activations);
            Assert.Contains("ShrinkLever ACTIVATED", events);
            Assert.Null(rig.Hands[1].InteractionHandController.CurrGrabbedItem);
            Assert.False(gun.GetComponent<GrabbableItem>().enabled);
            // Right after the pull, the gun is out of the hand and disabled, and further teleports
            // are blocked.
            Assert.False(GlobalStorage.Instance.TeleportationController.CanTeleport);

            // Four seconds covers the teleport. The player ends up in the dish, teleporting is
            // allowed again, the gun can be grabbed again and the lever is back at 1.
            EngineLoop.RunSeconds(4f);
            Assert.Equal(dish, GlobalStorage.Instance.TeleportationController.CurrentZone);
            Assert.True(GlobalStorage.Instance.TeleportationController.CanTeleport);
            Assert.True(gun.GetComponent<GrabbableItem>().enabled);
            Assert.Equal(1f, hinge.NormalizedAxisValue);
        }

        [Fact]
        public void APullWhileTeleportingOrWhileDisabledOnlyPlaysTheFailEffects()
        {
            LeverControlledTeleporter lever = Lever();
            int activations = 0;
            lever.OnLeverActivated += l => activations++;
            Pull();
            // A second pull 0.7 s into the teleport doesn't activate again; it only plays the
            // sparks and the fail clip.
            EngineLoop.RunSeconds(0.7f);
            Pull();
            Assert.Equal(1, activations);
            Assert.True(failPfx.isPlaying);
            Assert.True(JobScene.IsPlaying(failClip));

            EngineLoop.RunSeconds(5f);
            // The sparks are stopped first, so isPlaying after the next pull reflects that pull
            // only.
            failPfx.Stop();
            // Disabling teleporting switches the lever light to the off material straight away.
            lever.SetTeleportingEnabled(false);
            Assert.Equal(lightOff, leverLight.sharedMaterial);
            Pull();
            Assert.Equal(1, activations);
            Assert.True(failPfx.isPlaying);
            EngineLoop.RunSeconds(1f);
            // Even a failed pull sends the lever back to its upper end within a second.
            Assert.Equal(1f, hinge.NormalizedAxisValue);
        }

        [Fact]
        public void TheBrainForcesAShrunkPlayerOutAndLeavesAFullSizedOneAlone()
        {
            GameObject go = JobScene.Inactive("ShrinkMachineBrain");
            BrainControlledModule_ShrinkMachine module = go.AddComponent<BrainControlledModule_ShrinkMachine>();
            // The dish zone counts as shrunk and the garage as the place to restore to.
            JobScene.Set(module, "shrinkZoneData", dish.UniqueObjectData);
            JobScene.Set(module, "restoreZoneData", garage.UniqueObjectData);
            go.SetActive(true);

            // In the garage, the effect completes but sends no FORCETELEPORT.
            Assert.True(JobScene.RunEffectNow(module, "TeleportOutIfShrunk"));
            Assert.DoesNotContain("FORCETELEPORT", events);

            GlobalStorage.Instance.TeleportationController.Teleport(dish, true, false, false, true);
            EngineLoop.RunSeconds(1f);
            // In the dish, the effect sends FORCETELEPORT, and two seconds later the player is
            // back in the garage.
            Assert.True(JobScene.RunEffectNow(module, "TeleportOutIfShrunk"));
            Assert.Contains("FORCETELEPORT", events);
            EngineLoop.RunSeconds(2f);
            Assert.Equal(garage, GlobalStorage.Instance.TeleportationController.CurrentZone);
        }

        // The machine as the garage scene holds it: the tiny scene's return lever, objects hidden while shrunk,
        // the garage light's shadow settings, the arm, power-off effects and the teleport effects.
        ShrinkMachineController Machine(LeverControlledTeleporter lever, out GameObject[] hidden, out ValveRealtimeLight shadows, out AimSystem arm)
        {
            // The tiny scene is registered under its unique data, with an inactive return lever.
            GameObject tiny = JobScene.Inactive("TinyScene");
            UniqueObjectData tinyData = JobScene.Asset<UniqueObjectData>("TinyScene");
            JobScene.Unique(tiny, tinyData);
            JobScene.Set(tiny.AddComponent<TinySceneController>(), "returnLever", JobScene.Inactive("ReturnLever").AddComponent<LeverControlledTeleporter>());
            tiny.SetActive(true);

            GameObject garageLight = JobScene.Inactive("GarageLight");
            UniqueObjectData lightData = JobScene.Asset<UniqueObjectData>("GarageLight");
            JobScene.Unique(garageLight, lightData);
            Light sun = JobScene.Child<Light>(garageLight, "Sun");
            shadows = sun.gameObject.AddComponent<ValveRealtimeLight>();
            // Shadow values of 1, 2 and 3 are set so the test can tell the restored values from
            // the shrunk ones, 6.7, 100 and 103.
            shadows.m_shadowAngle = 1f;
            shadows.m_shadowNearClip = 2f;
            shadows.m_shadowFarClip = 3f;
            JobScene.Set(garageLight.AddComponent<BrainControlledModule_Lighting>(), "sceneDirectionalLight", sun);
            garageLight.SetActive(true);

            GameObject sky = JobScene.Inactive("OuterSky");
            UniqueObjectData skyData = JobScene.Asset<UniqueObjectData>("OuterSky");
            JobScene.Unique(sky, skyData);
            // The outer sky carries a RenderSliceView, which the shrink test expects as the remote
            // background slice.
            sky.AddComponent<RenderSliceView>();
            sky.SetActive(true);

            GameObject go = JobScene.Inactive("ShrinkMachine");
            hidden = new[] { new GameObject("Shelf"), new GameObject("Boxes") };
            // Shelf starts active and Boxes inactive, so the test can check that returning
            // restores each object's own earlier state rather than switching all of them on.
            hidden[1].SetActive(false);
            arm = JobScene.Child<AimSystem>(go, "Arm");
            // The arm gets no aim components; only its Target is checked.
            JobScene.Set(arm, "aimComponents", new AimSystem.AimComponent[0]);
            ShrinkMachineController machine = go.AddComponent<ShrinkMachineController>();
            // Name and value pairs, as in JobScene.SetAll's other uses.
            JobScene.SetAll(machine, "lorvevelAudioSource", JobScene.Child<AudioSourceHelper>(go, "Audio"), "shrinkLever", lever,
                "hideOnShrink", hidden, "garageLightUniqueObject", lightData, "rightArmAimSystem", arm,
                "powerOffEffects", new[] { new GameObject("PowerOffGlow") }, "teleportPFX", JobScene.Child<ParticleSystem>(go, "TeleportPfx"),
                "shrinkAudioClip", JobScene.Clip("Shrink", 1f), "tinySceneControllerData", tinyData, "dishZoneData", dish.UniqueObjectData,
                "trackableZoneDatas", new[] { garage.UniqueObjectData }, "outerEyeView", JobScene.Child<RenderSliceView>(go, "OuterEye"),
                "outerSkyData", skyData);
            go.SetActive(true);
            EngineLoop.RunFrames(1);
            return machine;
        }

        [Fact]
        public void ShrinkingHidesTheGarageSwitchesTheSlicesAndShadowsAndReturningRestoresThem()
        {
            ShrinkMachineController machine = Machine(Lever(), out GameObject[] hidden, out ValveRealtimeLight shadows, out AimSystem arm);
            RenderSliceManager slices = GlobalStorage.Instance.RenderSliceManager;
            ParticleSystem pfx = (ParticleSystem)JobScene.Get(machine, "teleportPFX");
            // Before shrinking, the arm aims at the player's head.
            Assert.Equal(rig.Head.transform, arm.Target);
            AttachablePoint hatPoint = rig.Head.GetComponent<HeadDecoManager>().HatAttachPoint;
            // A hat is placed on the head's hat point; the pull is expected to clear it.
            J18SceneData.Item("Hat", hatPoint.transform.position, null, go => go.AddComponent<AttachableItem>()).GetComponent<AttachableItem>().AttachTo(hatPoint);

            Pull();
            // The teleport particles start with the pull, before the move happens.
            Assert.True(pfx.isPlaying);
            Assert.False(hatPoint.IsOccupied);
            // After four seconds in the dish, the shelf is hidden, both remote slices show the
            // machine's outer eye and the outer sky, the shadows take the shrunk values, the arm
            // aims at the remote eye camera and the particle object is off.
            EngineLoop.RunSeconds(4f);
            Assert.Equal(dish, GlobalStorage.Instance.TeleportationController.CurrentZone);
            Assert.False(hidden[0].activeSelf);
            Assert.Same(JobScene.Get(machine, "outerEyeView"), slices.GetSliceView(RenderSlice.RemoteEye));
            Assert.Equal("OuterSky", slices.GetSliceView(RenderSlice.RemoteBackground).name);
            Assert.True(slices.IsSliceEnabled(RenderSlice.RemoteEye) && slices.IsSliceEnabled(RenderSlice.RemoteBackground));
            Assert.Equal(new[] { 6.7f, 100f, 103f }, new[] { shadows.m_shadowAngle, shadows.m_shadowNearClip, shadows.m_shadowFarClip });
            Assert.Equal(slices.GetHmdSliceCamera(RenderSlice.RemoteEye).transform, arm.Target);
            Assert.False(pfx.gameObject.activeSelf);

            // Teleporting back to the garage restores the shelf and leaves Boxes off, clears the
            // remote eye view, restores the shadows to 1, 2 and 3, and points the arm back at the
            // head.
            GlobalStorage.Instance.TeleportationController.Teleport(garage, true, false, false, true);
            EngineLoop.RunSeconds(1f);
            Assert.True(hidden[0].activeSelf);
            Assert.False(hidden[1].activeSelf);
            Assert.Null(slices.GetSliceView(RenderSlice.RemoteEye));
            Assert.Equal(new[] { 1f, 2f, 3f }, new[] { shadows.m_shadowAngle, shadows.m_shadowNearClip, shadows.m_shadowFarClip });
            Assert.Equal(rig.Head.transform, arm.Target);
        }

        [Fact]
        public void TheBrainTurnsShrinkingOffAndOnAndARedundantCallChangesNothing()
        {
            LeverControlledTeleporter lever = Lever();
            ShrinkMachineController machine = Machine(lever, out _, out _, out _);
            GameObject glow = ((GameObject[])JobScene.Get(machine, "powerOffEffects"))[0];
            GameObject go = JobScene.Inactive("ShrinkMachineBrain");
            BrainControlledModule_ShrinkMachine module = go.AddComponent<BrainControlledModule_ShrinkMachine>();
            JobScene.Set(module, "shrinkMachineController", machine);
            go.SetActive(true);

            // The glow is turned off by hand first; TurnOnTeleporting on an already-on machine
            // leaves it off, so that call changes nothing.
            glow.SetActive(false);
            Assert.True(JobScene.RunEffectNow(module, "TurnOnTeleporting"));
            Assert.False(glow.activeSelf);
            Assert.Equal(lightOn, leverLight.sharedMaterial);

            // Turning off keeps the glow hidden and sets the light to its off material; turning on
            // again then shows the glow and the on material.
            Assert.True(JobScene.RunEffectNow(module, "TurnOffTeleporting"));
            Assert.False(glow.activeSelf);
            Assert.Equal(lightOff, leverLight.sharedMaterial);
            Assert.True(JobScene.RunEffectNow(module, "TurnOnTeleporting"));
            Assert.True(glow.activeSelf);
            Assert.Equal(lightOn, leverLight.sharedMaterial);
        }

        [Fact]
        public void TheEjectButtonSlidesTheTrayAndOnlyAClosedTrayWithADishIsReady()
        {
            WorldItemData dishData = JobScene.Asset<WorldItemData>("PetriDish");
            GameObject dishPrefab = JobScene.Prefab("PetriDish");
            dishPrefab.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            dishPrefab.AddComponent<Rigidbody>().isKinematic = true;
            // The dish prefab is given collider, rigidbody, pickup and attach components, and item
            // data, so the tray's point can populate with a real item.
            dishPrefab.AddComponent<PickupableItem>();
            dishPrefab.AddComponent<AttachableItem>();
            JobScene.Item(dishPrefab, dishData);
            GameObject go = JobScene.Inactive("ShrinkTray");
            go.transform.position = new Vector3(0f, 1f, 1.5f);
            GrabbableSlider slider = JobScene.Child<GrabbableSlider>(go, "Slider");
            slider.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            AttachablePoint point = JobScene.Child<AttachablePoint>(slider.gameObject, "DishPoint");
            point.prefabsToPopulateWith = new[] { dishPrefab };
            GameObject cap = JobScene.Inactive("EjectButton", go.transform);
            // The eject button sits 0.5 m to the side of the tray.
            cap.transform.localPosition = new Vector3(0.5f, 0f, 0f);
            cap.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            PushableButton button = cap.AddComponent<PushableButton>();
            cap.SetActive(true);
            ShrinkMachineTrayController tray = go.AddComponent<ShrinkMachineTrayController>();
            AudioClip clip = JobScene.Clip("Tray", 1f);
            JobScene.SetAll(tray, "traySlider", slider, "dishAttachPoint", point, "ejectButton", button, "trayOpenClip", clip,
                "presetAudioSource", JobScene.Child<AudioSourceHelper>(go, "Audio"));
            List<string> changes = new List<string>();
            // Records every ready and not-ready change in order.
            tray.OnBecameReady += t => changes.Add("ready");
            tray.OnBecameNotReady += t => changes.Add("not ready");
            go.SetActive(true);
            EngineLoop.RunFrames(2);
            // Within two frames of activation, the point has populated with the dish, and the tray
            // reports its item data.
            Assert.Equal(dishData, tray.CurrentDishItemData);
            PickupableItem dish = point.AttachedItems[0].PickupableItem;

            // First press: the tray slides open to 1 within 0.6 s, isn't ready, leaves the dish
            // pickable and plays the tray clip.
            J25Scene.Press(rig, button);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(1f, slider.NormalizedAxisValue, 2);
            Assert.False(tray.IsReady);
            Assert.True(dish.enabled);
            Assert.True(JobScene.IsPlaying(clip));
            // Second press: the tray closes to 0, becomes ready and disables the dish pickup.
            J25Scene.Press(rig, button);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(0f, slider.NormalizedAxisValue, 2);
            Assert.True(tray.IsReady);
            Assert.False(dish.enabled);

            // With the dish detached, two presses in the same frame still leave the tray not
            // ready.
            point.AttachedItems[0].Detach();
            J25Scene.Press(rig, button);
            J25Scene.Press(rig, button);
            Assert.False(tray.IsReady);
            // Only three changes are recorded: opening, closing with the dish, then detaching.
            Assert.Equal(new[] { "not ready", "ready", "not ready" }, changes);
            // The tray still reports the detached dish's item data.
            Assert.Equal(dishData, tray.CurrentDishItemData);
        }
    }
}
