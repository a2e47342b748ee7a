using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J58_SharedHelpersTests : GameTest
    {
        readonly MasterHMDAndInputController rig;

        public J58_SharedHelpersTests()
        {
            rig = FirstScene.Create();
        }

        static AttachablePoint Socket(Vector3 at)
        {
            GameObject go = new GameObject("Socket");
            go.transform.position = at;
            return go.AddComponent<AttachablePoint>();
        }

        static GameObject Plug(string name, Vector3 at)
        {
            return J18SceneData.Item(name, at, null, go => go.AddComponent<AttachableItem>());
        }

        [Fact]
        public void APlugTakenOutOfItsSocketLosesItsAttachingAndTheSocketsSparksStopOnAttach()
        {
            AttachablePoint socket = Socket(new Vector3(0f, 1f, 2f));
            ParticleSystem sparks = JobScene.Child<ParticleSystem>(socket.gameObject, "Sparks");
            GameObject go = JobScene.Inactive("SparkStopper");
            DisableOnAttach stopper = go.AddComponent<DisableOnAttach>();
            JobScene.Set(stopper, "mustBeAttached", socket);
            JobScene.Set(stopper, "disableMe", sparks);
            go.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.True(sparks.isPlaying);

            GameObject plug = Plug("Plug", new Vector3(0f, 1f, 3f));
            plug.AddComponent<DisableAttachableItemOnDetach>();
            plug.GetComponent<AttachableItem>().AttachTo(socket);
            Assert.False(sparks.isPlaying);
            plug.GetComponent<AttachableItem>().Detach();
            EngineLoop.RunFrames(1);
            Assert.Null(plug.GetComponent<AttachableItem>());
            Assert.Null(plug.GetComponent<DisableAttachableItemOnDetach>());
            Assert.Equal(0, socket.NumAttachedItems);
        }

        [Fact]
        public void WithoutAnAttachableItemTheDetachWatcherLogsAnError()
        {
            List<string> errors = JobScene.Logs(LogType.Error);
            GameObject ball = J18SceneData.Item("Ball", Vector3.zero);
            ball.AddComponent<DisableAttachableItemOnDetach>();
            EngineLoop.RunFrames(2);
            Assert.Contains("Attachable Item not found. Please remove this component.", errors);
            Assert.NotNull(ball.GetComponent<PickupableItem>());
        }

        [Fact]
        public void TheBinDestroysWhatIsDroppedInIt()
        {
            GameObject bin = new GameObject("Bin");
            bin.transform.position = new Vector3(2f, 0.5f, 0f);
            bin.AddComponent<BoxCollider>().isTrigger = true;
            bin.AddComponent<RigidbodyEnterExitTriggerEvents>();
            bin.SetActive(false);
            ItemCollectionZone zone = bin.AddComponent<ItemCollectionZone>();
            DestroyObjectsOnEnterCollectionZone destroyer = bin.AddComponent<DestroyObjectsOnEnterCollectionZone>();
            JobScene.Set(destroyer, "itemCollectionZone", zone);
            bin.SetActive(true);
            GameObject can = J18SceneData.Item("Can", new Vector3(2f, 3f, 0f));
            EngineLoop.RunFrames(2);

            can.transform.position = bin.transform.position;
            EngineLoop.RunFrames(3);
            Assert.True(can == null);
        }

        [Fact]
        public void ALowGravityBodyFallsSlowlyOnlyWhileFree()
        {
            GameObject feather = J18SceneData.Item("Feather", new Vector3(0f, 5f, 0f));
            feather.SetActive(false);
            LowGravityObject low = feather.AddComponent<LowGravityObject>();
            JobScene.Set(low, "gravity", new Vector3(0f, -10f, 0f));
            feather.SetActive(true);
            Rigidbody body = feather.GetComponent<Rigidbody>();
            Assert.False(body.useGravity);
            EngineLoop.RunSeconds(1f);
            Assert.Equal(0f, body.velocity.y);

            body.isKinematic = false;
            EngineLoop.RunSeconds(1f);
            Assert.InRange(body.velocity.y, -0.25f, -0.15f);
        }
    }
}
