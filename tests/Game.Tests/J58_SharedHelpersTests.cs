/*
 * Exercises small shared scene components by building each scene by hand, stepping the engine loop
 * and checking the resulting component, physics and parent state. xUnit builds a new test object
 * for each test, so the constructor makes a fresh player rig every time. Socket, Plug and Bin are
 * local builders reused across tests. Components that need wiring are added to inactive objects,
 * their fields are set through JobScene.Set or SetAll, and only then are the objects switched on.
 * Checks that depend on engine callbacks come after RunFrames or RunSeconds.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Teleportation;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J58_SharedHelpersTests : GameTest
    {
        /// <summary>
        /// Tests use this rig's hand at index 1 as the grab position and its CameraTransform as the
        /// expected spectator view target.
        /// </summary>
        readonly MasterHMDAndInputController rig;

        public J58_SharedHelpersTests()
        {
            rig = FirstScene.Create();
        }

        /// <summary>
        /// The AttachablePoint sits on a new active object at the given position. Callers that add
        /// watchers to it deactivate the object first and reactivate it after wiring.
        /// </summary>
        static AttachablePoint Socket(Vector3 at)
        {
            GameObject go = new GameObject("Socket");
            go.transform.position = at;
            return go.AddComponent<AttachablePoint>();
        }

        /// <summary>
        /// The scene item gets an AttachableItem through J18SceneData.Item's setup callback, with
        /// null passed as its third argument.
        /// </summary>
        static GameObject Plug(string name, Vector3 at)
        {
            return J18SceneData.Item(name, at, null, go => go.AddComponent<AttachableItem>());
        }

        [Fact]
        public void APlugTakenOutOfItsSocketLosesItsAttachingAndTheSocketsSparksStopOnAttach()
        {
            AttachablePoint socket = Socket(new Vector3(0f, 1f, 2f));
            ParticleSystem sparks = JobScene.Child<ParticleSystem>(socket.gameObject, "Sparks");
            // The stopper stays inactive until both of its fields point at the socket and its
            // sparks. One frame later the sparks must still be playing, because nothing is
            // attached yet.
            GameObject go = JobScene.Inactive("SparkStopper");
            DisableOnAttach stopper = go.AddComponent<DisableOnAttach>();
            JobScene.Set(stopper, "mustBeAttached", socket);
            JobScene.Set(stopper, "disableMe", sparks);
            go.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.True(sparks.isPlaying);

            GameObject plug = Plug("Plug", new Vector3(0f, 1f, 3f));
            // The detach watcher is added before attaching, so it is already present when Detach
            // runs below.
            plug.AddComponent<DisableAttachableItemOnDetach>();
            plug.GetComponent<AttachableItem>().AttachTo(socket);
            // No frame is run between AttachTo and this check, so the stopper must stop the sparks
            // within the attach call itself.
            Assert.False(sparks.isPlaying);
            plug.GetComponent<AttachableItem>().Detach();
            EngineLoop.RunFrames(1);
            // After one frame both the AttachableItem and the watcher itself are expected to be
            // gone, and the socket counts zero attached items.
            Assert.Null(plug.GetComponent<AttachableItem>());
            Assert.Null(plug.GetComponent<DisableAttachableItemOnDetach>());
            Assert.Equal(0, socket.NumAttachedItems);
        }

        [Fact]
        public void WithoutAnAttachableItemTheDetachWatcherLogsAnError()
        {
            // Error log lines are collected from this point on, so the watcher's complaint lands
            // in this list.
            List<string> errors = JobScene.Logs(LogType.Error);
            // No setup callback is passed here, so the ball has no AttachableItem for the watcher
            // to find.
            GameObject ball = J18SceneData.Item("Ball", Vector3.zero);
            ball.AddComponent<DisableAttachableItemOnDetach>();
            EngineLoop.RunFrames(2);
            Assert.Contains("Attachable Item not found. Please remove this component.", errors);
            // Only an error is expected; the ball's PickupableItem must survive.
            Assert.NotNull(ball.GetComponent<PickupableItem>());
        }

        [Fact]
        public void TheBinDestroysWhatIsDroppedInIt()
        {
            ItemCollectionZone bin = Bin();
            GameObject can = J18SceneData.Item("Can", new Vector3(2f, 3f, 0f));
            // Two frames let the can register outside the bin before it is moved into the trigger.
            EngineLoop.RunFrames(2);

            can.transform.position = bin.transform.position;
            EngineLoop.RunFrames(3);
            // Unity's overloaded == reports a destroyed object as null, so this checks that the
            // can was destroyed.
            Assert.True(can == null);
        }

        [Fact]
        public void ALowGravityBodyFallsByItsOwnGravityOnlyWhileFree()
        {
            GameObject feather = J18SceneData.Item("Feather", new Vector3(0f, 5f, 0f));
            // The feather is deactivated so the custom gravity of (0, -10, 0) is in place before
            // LowGravityObject wakes. The component is expected to turn off the body's built-in
            // gravity.
            feather.SetActive(false);
            LowGravityObject low = feather.AddComponent<LowGravityObject>();
            JobScene.Set(low, "gravity", new Vector3(0f, -10f, 0f));
            feather.SetActive(true);
            Rigidbody body = feather.GetComponent<Rigidbody>();
            Assert.False(body.useGravity);
            EngineLoop.RunSeconds(1f);
            // The body is still kinematic here, so a second of simulation leaves its vertical
            // speed at zero.
            Assert.Equal(0f, body.velocity.y);

            body.isKinematic = false;
            EngineLoop.RunSeconds(1f);
            // One second under (0, -10, 0) gives about -10 vertical speed. The band of plus or
            // minus 0.25 absorbs frame timing.
            Assert.InRange(body.velocity.y, -10.25f, -9.75f);
        }

        /// <summary>
        /// The bin is a trigger box at (2, 0.5, 0). Its RigidbodyEnterExitTriggerEvents feed an
        /// ItemCollectionZone, and a DestroyObjectsOnEnterCollectionZone is pointed at that zone
        /// before the object is switched on.
        /// </summary>
        static ItemCollectionZone Bin()
        {
            GameObject bin = JobScene.Inactive("Bin");
            bin.transform.position = new Vector3(2f, 0.5f, 0f);
            bin.AddComponent<BoxCollider>().isTrigger = true;
            bin.AddComponent<RigidbodyEnterExitTriggerEvents>();
            ItemCollectionZone zone = bin.AddComponent<ItemCollectionZone>();
            JobScene.Set(bin.AddComponent<DestroyObjectsOnEnterCollectionZone>(), "itemCollectionZone", zone);
            bin.SetActive(true);
            return zone;
        }

        [Fact]
        public void TheBinSparesTheSpectatorCameraAndPointsTheViewBackAtTheHead()
        {
            GameObject external = JobScene.Inactive("ExternalCamera");
            external.AddComponent<Camera>();
            ExternalCameraController view = external.AddComponent<ExternalCameraController>();
            external.SetActive(true);
            SpectatorInterfaceController ui = JobScene.Inactive("SpectatorInterface").AddComponent<SpectatorInterfaceController>();
            // The logic object is a child of the interface object. The interface is registered in
            // LanlaLinStorage so other components can reach it.
            SpectatorModeLogic logic = JobScene.Inactive("Logic", ui.transform).AddComponent<SpectatorModeLogic>();
            JobScene.Set(ui, "spectatorModeLogic", logic);
            LanlaLinStorage.Instance.SetSpectatorInterfaceController(ui);
            GameObject cam = J18SceneData.Item("SpectatorCam", new Vector3(2f, 3f, 0f), null, go => go.AddComponent<SpectatorCameraController>());
            JobScene.Set(logic, "spectatorCamController", cam.GetComponent<SpectatorCameraController>());
            ItemCollectionZone bin = Bin();
            EngineLoop.RunFrames(2);
            // Jumping the spectator camera to any anchor makes the external view follow the
            // spectator camera's own transform.
            cam.GetComponent<SpectatorCameraController>().JumpTo(new GameObject("Anchor").transform);
            Assert.Same(cam.transform, view.SmoothFollow.target);

            // Here the spectator camera itself is dropped into the same kind of bin that destroyed
            // the can.
            cam.transform.position = bin.transform.position;
            EngineLoop.RunFrames(3);
            // The camera must survive the bin, and the external view must fall back to the rig's
            // head camera.
            Assert.True(cam != null);
            Assert.Same(rig.CameraTransform, view.SmoothFollow.target);
        }

        [Fact]
        public void AnItemCanBeGrabbedOnlyWhileThePlayerStandsInOneOfItsZones()
        {
            TeleportZone garage = JobScene.Zone(JobScene.Asset<UniqueObjectData>("Garage"), Vector3.zero);
            TeleportZone roof = JobScene.Zone(JobScene.Asset<UniqueObjectData>("Roof"), new Vector3(0f, 5f, 0f));
            // The grab restriction lists only the garage's data, so standing on the roof puts the
            // player outside every allowed zone.
            GameObject remote = J18SceneData.Item("Remote", rig.Hands[1].transform.position, null, go =>
                JobScene.SetAll(go.AddComponent<DisableGrabbableIfPlayerNotInZones>(), "grabbable", go.GetComponent<PickupableItem>(),
                    "teleportZoneDatas", new[] { garage.UniqueObjectData }));
            PickupableItem grab = remote.GetComponent<PickupableItem>();
            EngineLoop.RunFrames(2);
            GlobalStorage.Instance.TeleportationController.Teleport(garage, true, false, false, true);
            // One second lets the teleport complete before the grab state is checked.
            EngineLoop.RunSeconds(1f);
            Assert.True(grab.enabled);

            // The remote was placed at this hand, so grabbing with it picks the remote up.
            J18SceneData.SetGrabbing(rig.Hands[1], true);
            EngineLoop.RunFrames(2);
            Assert.True(grab.IsCurrInHand);
            GlobalStorage.Instance.TeleportationController.Teleport(roof, true, false, false, true);
            EngineLoop.RunSeconds(1f);
            // Teleporting to the roof disables the PickupableItem and also takes the remote out of
            // the hand.
            Assert.False(grab.enabled);
            Assert.False(grab.IsCurrInHand);
        }

        [Fact]
        public void ADrawerFreezesItsContentsWhileClosedAndRefillsItsPointWhenPulledOffItsUpperEnd()
        {
            GameObject drawer = JobScene.Inactive("Drawer");
            GrabbableSlider slider = JobScene.Child<GrabbableSlider>(drawer, "Slider");
            // The slider gets a small 0.1 box collider.
            slider.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            AttachablePoint point = Socket(new Vector3(0f, 0f, -3f));
            GameObject spoon = Plug("Spoon", new Vector3(0f, 0f, -3f));
            // The spoon is attached to the drawer's point, so the drawer controls it through
            // attachablePoints, while the loose sock is controlled through grabbableItems.
            spoon.GetComponent<AttachableItem>().AttachTo(point);
            GameObject sock = J18SceneData.Item("Sock", new Vector3(0f, 0f, -4f));
            JobScene.SetAll(drawer.AddComponent<DisableObjectsOnUpperOrLowerUnlock>(), "attachablePoints", new[] { point },
                "grabbableItems", new GrabbableItem[] { sock.GetComponent<PickupableItem>() }, "buttons", new PushableButton[0], "grabbableSlider", slider);
            AttachablePoint tray = Socket(new Vector3(0f, 0f, -5f));
            // The tray's fill prefab is a Fork item, deactivated below so it does not act on its
            // own in the scene.
            tray.prefabsToPopulateWith = new[] { Plug("Fork", Vector3.zero) };
            tray.prefabsToPopulateWith[0].SetActive(false);
            JobScene.SetAll(drawer.AddComponent<RefillAttachPointOnUnlock>(), "attachPoint", tray, "slider", slider);
            drawer.SetActive(true);
            EngineLoop.RunFrames(2);
            // Locking the lower end stands for the drawer being closed. One frame later neither
            // the sock nor the spoon can be picked up.
            slider.LockLower();
            EngineLoop.RunFrames(1);
            Assert.False(sock.GetComponent<PickupableItem>().enabled);
            Assert.False(spoon.GetComponent<PickupableItem>().enabled);
            // The tray already holds an item filled from its prefab. Detaching that item empties
            // the tray before the drawer opens.
            tray.AttachedItems[0].Detach();

            // The slider tweens to the upper end (1) over 0.1 seconds; 1.2 seconds leaves room for
            // it to finish. Reaching that end frees the contents but must not yet refill the tray.
            slider.TweenToNormalizedAxisValue(1f, 0.1f, 0f);
            EngineLoop.RunSeconds(1.2f);
            Assert.True(sock.GetComponent<PickupableItem>().enabled);
            Assert.True(spoon.GetComponent<PickupableItem>().enabled);
            Assert.False(tray.HasContents);
            // Pulling back off the upper end to 0.5 is what refills the tray.
            slider.TweenToNormalizedAxisValue(0.5f, 0.1f, 0f);
            EngineLoop.RunSeconds(1.2f);
            Assert.True(tray.HasContents);
        }

        [Fact]
        public void AttachingSwapsTheItemsMaterialAndLocksItToItsPoint()
        {
            Material on = JobScene.Mat(), off = JobScene.Mat();
            GameObject fuse = Plug("Fuse", new Vector3(0f, 1f, 3f));
            // The fuse is deactivated so the renderer, item and both materials are set before
            // MaterialSwapOnAttach wakes.
            fuse.SetActive(false);
            JobScene.SetAll(fuse.AddComponent<MaterialSwapOnAttach>(), "rendererToSwapMat", fuse.GetComponent<MeshRenderer>(),
                "item", fuse.GetComponent<AttachableItem>(), "attachMaterial", on, "detachMaterial", off);
            fuse.SetActive(true);
            AttachablePoint socket = Socket(new Vector3(0f, 1f, 2f));
            socket.gameObject.SetActive(false);
            JobScene.Set(socket.gameObject.AddComponent<DisablePickupableOnAttach>(), "attachPoint", socket);
            socket.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);

            fuse.GetComponent<AttachableItem>().AttachTo(socket);
            // The material is compared right after AttachTo with no frame run, so the swap and the
            // pickup lock both happen inside the attach call.
            Assert.Equal(on, fuse.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.False(fuse.GetComponent<PickupableItem>().enabled);
            fuse.GetComponent<AttachableItem>().Detach();
            // Detaching restores the detach material at once.
            Assert.Equal(off, fuse.GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void ItemsAreMovedToTheTransientRootsAndOutOfATrayWhenTakenOut()
        {
            GameObject shelf = new GameObject("Shelf");
            GameObject cup = JobScene.Inactive("Cup", shelf.transform);
            // ReparentOnStart is expected to move the cup under the shelf's transient scene root.
            // UnparentOnCreate is expected to move the spark under the global transient root.
            cup.AddComponent<ReparentOnStart>();
            GameObject spark = JobScene.Inactive("Spark", shelf.transform);
            spark.AddComponent<UnparentOnCreate>();
            cup.SetActive(true);
            spark.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Same(shelf.GetTransientSceneRoot(), cup.transform.parent);
            Assert.Same(GlobalStorage.Instance.GetTransientSceneRoot(), spark.transform.parent);

            GameObject tray = JobScene.Inactive("Tray");
            tray.transform.position = new Vector3(0f, 0f, -3f);
            tray.AddComponent<BoxCollider>().isTrigger = true;
            tray.AddComponent<RigidbodyEnterExitTriggerEvents>();
            // The tray's own ItemCollectionZone is wired into the component, so items leaving this
            // trigger are the ones moved.
            JobScene.Set(tray.AddComponent<UnpartentOnExitItemCollectionZone>(), "itemCollectionZone", tray.AddComponent<ItemCollectionZone>());
            tray.SetActive(true);
            GameObject nut = J18SceneData.Item("Nut", tray.transform.position);
            // Parenting keeps the nut's world position, so it starts inside the tray's trigger.
            nut.transform.SetParent(tray.transform, true);
            EngineLoop.RunFrames(2);
            // Moving the nut 3 units up takes it out of the trigger.
            nut.transform.position = new Vector3(0f, 3f, -3f);
            EngineLoop.RunFrames(2);
            // An item taken out of the tray ends up under the level controller's transform.
            Assert.Same(LanlaLinStorage.Instance.LevelController.transform, nut.transform.parent);
        }

        [Fact]
        public void AnAttachedItemLosesItsShatteringAndTheFirstGrabUnmasksIt()
        {
            AttachablePoint socket = Socket(new Vector3(0f, 1f, 2f));
            socket.gameObject.SetActive(false);
            // The shatter remover is wired to the socket while the socket is inactive, like the
            // other socket watchers.
            JobScene.Set(socket.gameObject.AddComponent<DestroyItemShatterOnCollisionWhenAttached>(), "attachPoint", socket);
            socket.gameObject.SetActive(true);
            GameObject bulb = Plug("Bulb", rig.Hands[1].transform.position);
            bulb.SetActive(false);
            bulb.AddComponent<ShatterOnCollision>();
            HighlightableMeshController highlight = bulb.AddComponent<HighlightableMeshController>();
            // An empty mesh filter array is set before the bulb wakes.
            highlight.MeshFilters = new MeshFilter[0];
            JobScene.SetAll(bulb.AddComponent<UnmaskOnGrab>(), "pickupableItem", bulb.GetComponent<PickupableItem>(), "highlightController", highlight,
                "meshRenderers", new[] { bulb.GetComponent<MeshRenderer>() }, "additionalRenderers", new Renderer[0]);
            bulb.SetActive(true);
            EngineLoop.RunFrames(2);
            // The masked material draws late, after the world.
            Material skin = bulb.GetComponent<MeshRenderer>().material;
            skin.renderQueue = 10001;

            // The bulb was created at this hand, so this grab is the first one that UnmaskOnGrab
            // sees.
            J18SceneData.SetGrabbing(rig.Hands[1], true);
            EngineLoop.RunFrames(2);
            // -1 hands the queue back to the shader: 2000 for Standard.
            Assert.Equal(2000, skin.renderQueue);
            J18SceneData.SetGrabbing(rig.Hands[1], false);
            // The bulb is released before it is attached, so the socket receives an item that is
            // no longer held.
            bulb.GetComponent<AttachableItem>().AttachTo(socket);
            EngineLoop.RunFrames(1);
            // After a frame attached to the socket, the bulb no longer has its ShatterOnCollision.
            Assert.Null(bulb.GetComponent<ShatterOnCollision>());
        }
    }
}
