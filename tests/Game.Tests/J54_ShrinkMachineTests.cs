using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Teleportation;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J54_ShrinkMachineTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        readonly TeleportZone garage, dish;
        readonly WorldItemData leverData = JobScene.Asset<WorldItemData>("ShrinkLever"), gunData = JobScene.Asset<WorldItemData>("PortalGun");
        readonly AudioClip failClip = JobScene.Clip("Fail", 1f);
        readonly Material lightOn = JobScene.Mat(), lightOff = JobScene.Mat();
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
            EngineLoop.RunSeconds(1f);
        }

        // The shrink lever as the machine's scene holds it: a hinge resting at its upper end that teleports
        // into the dish zone when pulled to its lower lock.
        LeverControlledTeleporter Lever()
        {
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
            JobScene.Set(lever, "forbiddenItems", new[] { gunData });
            go.SetActive(true);
            EngineLoop.RunFrames(1);
            hinge.LockUpper(false, true);
            return lever;
        }

        void Pull()
        {
            hinge.TweenToNormalizedAxisValue(0f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.15f);
        }

        [Fact]
        public void PullingTheLeverDropsForbiddenItemsTeleportsIntoTheDishAndSendsTheLeverBack()
        {
            LeverControlledTeleporter lever = Lever();
            GameObject gun = J18SceneData.Item("PortalGun", rig.Hands[1].transform.position, gunData);
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.NotNull(rig.Hands[1].InteractionHandController.CurrGrabbedItem);
            int activations = 0;
            lever.OnLeverActivated += l => activations++;

            Pull();
            Assert.Equal(1, activations);
            Assert.Contains("ShrinkLever ACTIVATED", events);
            Assert.Null(rig.Hands[1].InteractionHandController.CurrGrabbedItem);
            Assert.False(gun.GetComponent<GrabbableItem>().enabled);
            Assert.False(GlobalStorage.Instance.TeleportationController.CanTeleport);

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
            EngineLoop.RunSeconds(0.7f);
            Pull();
            Assert.Equal(1, activations);
            Assert.True(failPfx.isPlaying);
            Assert.True(JobScene.IsPlaying(failClip));

            EngineLoop.RunSeconds(5f);
            failPfx.Stop();
            lever.SetTeleportingEnabled(false);
            Assert.Equal(lightOff, leverLight.sharedMaterial);
            Pull();
            Assert.Equal(1, activations);
            Assert.True(failPfx.isPlaying);
            EngineLoop.RunSeconds(1f);
            Assert.Equal(1f, hinge.NormalizedAxisValue);
        }

        [Fact]
        public void TheBrainForcesAShrunkPlayerOutAndLeavesAFullSizedOneAlone()
        {
            GameObject go = JobScene.Inactive("ShrinkMachineBrain");
            BrainControlledModule_ShrinkMachine module = go.AddComponent<BrainControlledModule_ShrinkMachine>();
            JobScene.Set(module, "shrinkZoneData", dish.UniqueObjectData);
            JobScene.Set(module, "restoreZoneData", garage.UniqueObjectData);
            go.SetActive(true);

            Assert.True(JobScene.RunEffectNow(module, "TeleportOutIfShrunk"));
            Assert.DoesNotContain("FORCETELEPORT", events);

            GlobalStorage.Instance.TeleportationController.Teleport(dish, true, false, false, true);
            EngineLoop.RunSeconds(1f);
            Assert.True(JobScene.RunEffectNow(module, "TeleportOutIfShrunk"));
            Assert.Contains("FORCETELEPORT", events);
            EngineLoop.RunSeconds(2f);
            Assert.Equal(garage, GlobalStorage.Instance.TeleportationController.CurrentZone);
        }
    }
}
