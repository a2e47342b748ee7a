using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J57_SharedPropsTests : GameTest
    {
        public J57_SharedPropsTests()
        {
            FirstScene.Create();
        }

        static GameObject Attachable(string name, Vector3 at)
        {
            return J18SceneData.Item(name, at, null, go => go.AddComponent<AttachableItem>());
        }

        [Fact]
        public void ALampLightsOnlyWhenPoweredWithABulbInIt()
        {
            GameObject lamp = JobScene.Inactive("DeskLamp");
            AttachablePoint socket = JobScene.Child<AttachablePoint>(lamp, "Socket");
            Light light = JobScene.Child<Light>(lamp, "Light");
            LampController controller = lamp.AddComponent<LampController>();
            JobScene.Set(controller, "attachPoint", socket);
            JobScene.Set(controller, "lightSource", light);
            lamp.SetActive(true);
            Material on = JobScene.Mat(), off = JobScene.Mat();
            GameObject bulb = Attachable("Bulb", new Vector3(0f, 0f, 1f));
            LightBulbController bulbController = bulb.AddComponent<LightBulbController>();
            JobScene.Set(bulbController, "bulbRenderer", bulb.GetComponent<MeshRenderer>());
            JobScene.Set(bulbController, "baseRenderer", bulb.GetComponent<MeshRenderer>());
            JobScene.Set(bulbController, "onMaterial", on);
            JobScene.Set(bulbController, "offMaterial", off);
            EngineLoop.RunFrames(1);
            controller.SetPowered(true);
            Assert.False(light.gameObject.activeSelf);

            bulb.GetComponent<AttachableItem>().AttachTo(socket);
            Assert.True(light.gameObject.activeSelf);
            Assert.Equal(on, bulb.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Equal(10, bulb.layer);
            bulb.GetComponent<AttachableItem>().Detach();
            Assert.False(light.gameObject.activeSelf);
            Assert.Equal(off, bulb.GetComponent<MeshRenderer>().sharedMaterial);

            GameObject rock = Attachable("Rock", new Vector3(0f, 0f, 1f));
            rock.GetComponent<AttachableItem>().AttachTo(socket);
            Assert.False(light.gameObject.activeSelf);
        }

        ItemShrinkerController Shrinker(string name, Vector3 at)
        {
            GameObject go = JobScene.Inactive(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<RigidbodyEnterExitTriggerEvents>();
            Transform spawn = new GameObject("Spawn").transform;
            spawn.SetParent(go.transform, false);
            spawn.localPosition = Vector3.up * 2f;
            ItemShrinkerController shrinker = go.AddComponent<ItemShrinkerController>();
            JobScene.Set(shrinker, "itemCollectionZone", go.AddComponent<ItemCollectionZone>());
            JobScene.Set(shrinker, "itemSpawnPoint", spawn);
            JobScene.Set(shrinker, "lorvevelAudioSource", JobScene.Child<AudioSourceHelper>(go, "Audio"));
            JobScene.Set(shrinker, "audioClip", JobScene.Clip("Shrink", 1f));
            go.SetActive(true);
            return shrinker;
        }

        [Fact]
        public void AnItemDroppedInOneShrinkerRegrowsAtItsPartnerAndAThirdShrinkerIsRefused()
        {
            // The pairing is a static that outlives the previous test's objects.
            ItemShrinkerController.garageItemShrinker = null;
            ItemShrinkerController garage = Shrinker("GarageShrinker", new Vector3(5f, 0f, 0f));
            ItemShrinkerController lab = Shrinker("LabShrinker", new Vector3(-5f, 0f, 0f));
            List<string> warnings = JobScene.Logs(LogType.Warning);
            EngineLoop.RunFrames(1);
            Assert.Same(lab, garage.Destination);
            Assert.Same(garage, lab.Destination);
            Shrinker("ThirdShrinker", new Vector3(0f, 0f, 5f));
            EngineLoop.RunFrames(1);
            Assert.Contains("Too many ItemShrinkerControllers exist.  Only 2 are supported", warnings);

            GameObject cup = J18SceneData.Item("Cup", new Vector3(5f, 3f, 0f));
            EngineLoop.RunFrames(1);
            cup.transform.position = garage.transform.position;
            EngineLoop.RunFrames(2);
            Assert.True(garage.TransportInProgress);
            Assert.NotNull(GameObject.Find("ShrinkDummy"));
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal(new Vector3(-5f, 2f, 0f), cup.transform.position);
            Assert.True(cup.activeSelf);
            Assert.InRange(cup.transform.localScale.x, 0.98f, 1f);
            Assert.False(garage.TransportInProgress);
            Assert.Null(GameObject.Find("ShrinkDummy"));
        }

        [Fact]
        public void ACappedJarKeepsItsContentsUntilTheCapComesOff()
        {
            GameObject jar = JobScene.Inactive("Jar");
            AttachablePoint capPoint = JobScene.Child<AttachablePoint>(jar, "CapPoint");
            GameObject pickle = J18SceneData.Item("Pickle", Vector3.zero);
            CappedContainer container = jar.AddComponent<CappedContainer>();
            JobScene.Set(container, "items", new GrabbableItem[] { pickle.GetComponent<PickupableItem>() });
            JobScene.Set(container, "capAttachPoint", capPoint);
            jar.SetActive(true);
            GameObject cap = Attachable("Cap", Vector3.zero);
            cap.GetComponent<AttachableItem>().AttachTo(capPoint);
            EngineLoop.RunFrames(1);
            Assert.False(pickle.GetComponent<PickupableItem>().enabled);
            cap.GetComponent<AttachableItem>().Detach();
            Assert.True(pickle.GetComponent<PickupableItem>().enabled);

            List<string> errors = JobScene.Logs(LogType.Error);
            GameObject broken = JobScene.Inactive("CaplessJar");
            JobScene.Set(broken.AddComponent<CappedContainer>(), "items", new GrabbableItem[0]);
            broken.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Contains("AttachablePoint required", errors);
        }
    }
}
