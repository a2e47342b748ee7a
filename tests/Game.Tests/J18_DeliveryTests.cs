/*
 * Tests the package delivery pad, the materialize effect, item recycling back to the pad, the
 * courier and delivery packages. Each test builds its scene objects with the shared builders,
 * steps the engine loop by frames or seconds, and asserts on positions, material names, rigidbody
 * and pickup state. Pad items start parked at y = -50 so that copies on the pad, named with
 * Unity's "(Clone)" suffix, can be told from their prefabs by name and position. Materialize
 * callbacks, logs and world events are watched through handlers that are added just around the
 * steps being checked.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using Xunit;
using static Game.Tests.J18SceneData;

namespace Game.Tests
{
    public class J18_DeliveryTests : GameTest
    {
        /// <summary>
        /// Where the pad's delivery location sits: delivered and recycled items are expected to end
        /// up exactly at this point.
        /// </summary>
        static readonly Vector3 PadSpot = new Vector3(2f, 0.5f, 1f);

        // The delivery pad: its location, wireframe, beam particles, coil animator and appear sound.
        static PackageDeliveryTeleportSystem Pad(out Animator coil, out ParticleSystem beam, out AudioClip appear, UniqueObjectData data = null)
        {
            // Coil, beam, clip and location are made as separate objects outside Build, so the
            // test can reach them later and assert on their state.
            Animator spinner = new GameObject("Coil").AddComponent<Animator>();
            ParticleSystem particles = new GameObject("Beam").AddComponent<ParticleSystem>();
            AudioClip clip = Clip("Appear");
            // Only the location's position is used, and it is set to PadSpot.
            Transform location = new GameObject("DeliveryLocation").transform;
            location.position = PadSpot;
            // Out parameters can't be captured by the lambda passed to Build, so the objects are
            // held in locals and copied out before Build runs.
            coil = spinner;
            beam = particles;
            appear = clip;
            // Build keeps the pad inactive while its fields are set, so the system wakes with
            // every reference already in place; GetComponent then returns the system added inside
            // the lambda.
            return Build("DeliveryPad", Vector3.zero, go =>
            {
                PackageDeliveryTeleportSystem system = go.AddComponent<PackageDeliveryTeleportSystem>();
                JobScene.Set(system, "deliveryLocation", location);
                // The material is named "Wireframe" because IsWireframe identifies the effect's
                // state by the shared material's name, not by reference.
                JobScene.Set(system, "wireframeMaterial", new Material(Shader.Find("Wireframe")) { name = "Wireframe" });
                JobScene.Set(system, "particleEffects", new[] { particles });
                JobScene.Set(system, "coilSpinnerAnimator", spinner);
                JobScene.Set(system, "appearClip", clip);
                // A UniqueObject is added only when data is given; the recycling test passes the
                // same asset it gives the recycle handler, and then expects the item at PadSpot.
                if (data != null)
                {
                    JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", data);
                }
            }).GetComponent<PackageDeliveryTeleportSystem>();
        }

        /// <summary>
        /// A deliverable prefab parked at y = -50 with a coloured material. Its body is made
        /// dynamic but gravity-free so it stays put, which lets the tests check that the effect
        /// turns it kinematic and back.
        /// </summary>
        static GameObject Solid(string name, Color color, WorldItemData data = null)
        {
            GameObject item = Item(name, new Vector3(0f, -50f, 0f), data);
            item.GetComponent<Renderer>().material.color = color;
            item.GetComponent<Rigidbody>().isKinematic = false;
            item.GetComponent<Rigidbody>().useGravity = false;
            return item;
        }

        static bool IsWireframe(GameObject item)
        {
            // Checks the shared material's name: the effect is expected to swap in the wireframe
            // material while materializing and to restore the item's own colour afterwards.
            return item.GetComponent<Renderer>().sharedMaterial.name == "Wireframe";
        }

        /// <summary>
        /// After one frame the module reports the effect complete, and a copy sits at PadSpot in
        /// wireframe, kinematic and not pickupable, with coil, beam and sound running; 2.2 s later
        /// it should be solid red, dynamic and pickupable, with coil and beam stopped.
        /// </summary>
        [Fact]
        public void BrainDeliverItemMaterializesThePrefabOnThePad()
        {
            PackageDeliveryTeleportSystem pad = Pad(out Animator coil, out ParticleSystem beam, out AudioClip appear);
            BrainControlledModule_PackageDeliveryTeleportSystem module = null;
            // The module variable is assigned inside the lambda, so it is only set once Build has
            // returned.
            Build("DeliveryBrain", Vector3.zero, go => JobScene.Set(module = go.AddComponent<BrainControlledModule_PackageDeliveryTeleportSystem>(), "deliverySystem", pad));
            GameObject prefab = Solid("Plumbus", Color.red);
            List<GameObject> started = new List<GameObject>(), completed = new List<GameObject>();
            // Only the item argument is recorded; the renderer, material and colour arrays go
            // unused here.
            System.Action<GameObject, Renderer[], Material[], Color[]> onStart = (item, r, m, c) => started.Add(item), onComplete = (item, r, m, c) => completed.Add(item);
            MaterializeHelper.OnMaterializeStart += onStart;
            MaterializeHelper.OnMaterializeComplete += onComplete;
            bool effectCompleted = false;

            // Effect subscribes to module.OnComplete before DeliverItem runs, so a completion
            // raised during the call or the next frame is caught.
            module.DeliverItem(Effect(module, () => effectCompleted = true), prefab);
            EngineLoop.RunFrames(1);

            Assert.True(effectCompleted);
            // Assert.Single also proves only one materialize started; the started object is the
            // copy on the pad, not the prefab.
            GameObject delivered = Assert.Single(started);
            Assert.Equal(PadSpot, delivered.transform.position);
            Assert.True(IsWireframe(delivered));
            Assert.True(delivered.GetComponent<Rigidbody>().isKinematic);
            Assert.False(delivered.GetComponent<PickupableItem>().enabled);
            Assert.True(coil.GetBool("Spin") && beam.isPlaying && IsPlaying(appear));

            EngineLoop.RunSeconds(2.2f);
            // The static handlers are removed only after the wait so that the completion is
            // recorded; left attached, they would keep filling these lists in later tests.
            MaterializeHelper.OnMaterializeStart -= onStart;
            MaterializeHelper.OnMaterializeComplete -= onComplete;

            Assert.Equal(delivered, Assert.Single(completed));
            Assert.Equal(Color.red, delivered.GetComponent<Renderer>().material.color);
            Assert.False(delivered.GetComponent<Rigidbody>().isKinematic);
            Assert.True(delivered.GetComponent<PickupableItem>().enabled);
            Assert.False(coil.GetBool("Spin") || beam.isPlaying);
        }

        /// <summary>
        /// Two items in one call are expected to materialize in turn: at 2.3 s the first is solid
        /// while the second is still kinematic and the coil spins; after 2.1 s more both are solid
        /// and the coil has stopped.
        /// </summary>
        [Fact]
        public void ABatchKeepsTheCoilSpinningUntilItsLastItemIsSolid()
        {
            PackageDeliveryTeleportSystem pad = Pad(out Animator coil, out ParticleSystem beam, out AudioClip appear);

            pad.DeliverItems(new[] { Solid("First", Color.red), Solid("Second", Color.blue) });
            EngineLoop.RunSeconds(2.3f);

            Assert.False(GameObject.Find("First(Clone)").GetComponent<Rigidbody>().isKinematic);
            Assert.True(GameObject.Find("Second(Clone)").GetComponent<Rigidbody>().isKinematic);
            Assert.True(coil.GetBool("Spin"));
            EngineLoop.RunSeconds(2.1f);

            Assert.False(GameObject.Find("Second(Clone)").GetComponent<Rigidbody>().isKinematic);
            Assert.False(coil.GetBool("Spin"));
        }

        /// <summary>
        /// The first material passed to OnMaterializeStart is destroyed. The test then expects
        /// exactly one error naming the item, and expects the effect still to finish, leaving the
        /// body dynamic and the item pickupable.
        /// </summary>
        [Fact]
        public void AMaterialDestroyedDuringTheEffectIsLoggedAndTheRestFinishes()
        {
            GameObject item = Solid("Crystal", Color.cyan);
            // The effect is added after the item is already awake, so its wireframe field is set
            // directly rather than inside Build.
            MaterializeEffect effect = item.AddComponent<MaterializeEffect>();
            JobScene.Set(effect, "wireframeMaterial", new Material(Shader.Find("Wireframe")));
            // Unity's Object.Destroy is deferred to the end of the frame, so the material turns
            // null while the effect is running rather than at once.
            System.Action<GameObject, Renderer[], Material[], Color[]> destroyFirst = (o, r, materials, c) => Object.Destroy(materials[0]);
            MaterializeHelper.OnMaterializeStart += destroyFirst;

            // Logged collects only Error messages, and only those printed during the call and the
            // 2.2 s wait.
            List<string> errors = Logged(LogType.Error, () =>
            {
                effect.Materialize();
                EngineLoop.RunSeconds(2.2f);
            });
            MaterializeHelper.OnMaterializeStart -= destroyFirst;

            Assert.Equal(new[] { "Material for Crystal became null" }, errors);
            Assert.False(item.GetComponent<Rigidbody>().isKinematic);
            Assert.True(item.GetComponent<PickupableItem>().enabled);
        }

        /// <summary>
        /// One item kind is watched with a minimum of one kept in the scene. The handler is
        /// expected to play its cleanup sound and hold the item kinematic in place at once, move it
        /// to PadSpot in wireframe by 1.9 s, and make it solid again about 2 s later.
        /// </summary>
        [Fact]
        public void ARecycledItemDematerializesAndReappearsOnThePad()
        {
            UniqueObjectData padData = Asset<UniqueObjectData>("Pad");
            Pad(out Animator coil, out ParticleSystem beam, out AudioClip appear, padData);
            WorldItemData plumbusData = Asset<WorldItemData>("Plumbus");
            RecycleInfo info = new RecycleInfo();
            info.WorldItemsToMonitor.Add(plumbusData);
            JobScene.Set(info, "minimumQuantityToMaintainInScene", 1);
            SceneRecyclingData recycling = Asset<SceneRecyclingData>("Recycling");
            recycling.EditorSetFallbackRespawnLocationUniqueObjectData(Asset<UniqueObjectData>("Fallback"));
            recycling.RecycleInfos.Add(info);
            AudioClip cleanupClip = Clip("Cleanup");
            ItemRecyclingManager manager = null;
            PackageDeliveryRecycleHandler handler = null;
            // Manager and handler share one object, built inactive so that each is wired to the
            // other before either wakes.
            Build("Recycler", Vector3.zero, go =>
            {
                manager = go.AddComponent<ItemRecyclingManager>();
                handler = go.AddComponent<PackageDeliveryRecycleHandler>();
                JobScene.Set(handler, "packageDeliverySystemUniqueObject", padData);
                JobScene.Set(handler, "soundToPlayOnCleanup", cleanupClip);
                JobScene.Set(manager, "recyclingData", recycling);
                JobScene.Set(manager, "recycleHandler", handler);
            });
            GameObject item = Solid("Plumbus", Color.red, plumbusData);
            // The item is given two frames before the manager's lookup is read by its data; the
            // test relies on the entry existing by then.
            EngineLoop.RunFrames(2);

            // The handler is called directly, with the item wrapped as a tracked recyclable and
            // with the info the manager holds for its data.
            handler.HandleRecyclerWantsToDestroyItem(new TrackedRecyclableItem(item.GetComponent<PickupableItem>()), manager.RecycleInfoLookupInternalReference[plumbusData], manager, true);
            EngineLoop.RunFrames(1);

            Assert.True(IsPlaying(cleanupClip));
            // Right after the call the item should be kinematic, not yet wireframe, and still at y
            // = -50.
            Assert.True(!IsWireframe(item) && item.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(new Vector3(0f, -50f, 0f), item.transform.position);
            EngineLoop.RunSeconds(1.9f);

            // The item itself, not a copy, is expected to have been moved to the pad.
            Assert.Equal(PadSpot, item.transform.position);
            Assert.True(coil.GetBool("Spin") && IsWireframe(item));
            EngineLoop.RunSeconds(2.1f);

            Assert.Equal(Color.red, item.GetComponent<Renderer>().material.color);
            Assert.False(item.GetComponent<Rigidbody>().isKinematic);
            Assert.False(coil.GetBool("Spin"));
        }

        /// <summary>
        /// The courier should fly from its rest object to the doorstep, drop a copy of the parcel
        /// and raise DELIVERED for the parcel's data. It reports the effect complete only after the
        /// dropped copy stops, then returns to rest with its body hidden.
        /// </summary>
        [Fact]
        public void TheCourierFliesInDropsTheItemRaisesDeliveredAndFliesBack()
        {
            UniqueObjectData restData = Asset<UniqueObjectData>("CourierRest"), doorData = Asset<UniqueObjectData>("Doorstep");
            // Rest and doorstep are marked with UniqueObjectData assets; their positions (0, 10,
            // 0) and (3, 2, 0) are what the courier's position is compared with.
            Build("CourierRest", new Vector3(0f, 10f, 0f), go => JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", restData));
            Build("Doorstep", new Vector3(3f, 2f, 0f), go => JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", doorData));
            WorldItemData parcelData = Asset<WorldItemData>("Parcel");
            GameObject parcel = Item("Parcel", new Vector3(0f, -50f, 0f), parcelData);
            // The body is parented inside Build, so it already belongs to the courier when the
            // module wakes; its active state shows whether the courier is visible.
            GameObject body = new GameObject("Body");
            BrainControlledModule_CourierFlap courier = Build("Courier", Vector3.zero, go =>
            {
                BrainControlledModule_CourierFlap flap = go.AddComponent<BrainControlledModule_CourierFlap>();
                body.transform.SetParent(go.transform, false);
                JobScene.Set(flap, "courierFlapRestingPosition", restData);
                JobScene.Set(flap, "animator", go.AddComponent<Animator>());
                JobScene.Set(flap, "bodyRoot", body);
                JobScene.Set(flap, "bodyCollider", body.AddComponent<SphereCollider>());
                JobScene.Set(flap, "dropPFX", new GameObject("DropPfx").AddComponent<ParticleSystem>());
                JobScene.Set(flap, "droppedItemHitPFX", new GameObject("HitPfx").AddComponent<ParticleSystem>());
                JobScene.Set(flap, "dropClip", Clip("Drop"));
                JobScene.Set(flap, "deliveredVOClip", Clip("Delivered"));
                JobScene.Set(flap, "motionAudioSourceHelper", new GameObject("Motion").AddComponent<LanlaLin.Audio.AudioSourceHelper>());
            }).GetComponent<BrainControlledModule_CourierFlap>();
            bool completed = false;
            EngineLoop.RunFrames(1);

            // Events records verbs only for parcelData, so the equality check below also proves
            // that nothing else was raised for the parcel during the 5.2 s run.
            List<string> events = Events(parcelData, () =>
            {
                courier.DeliverItemTo(Effect(courier, () => completed = true), parcel, doorData);
                EngineLoop.RunSeconds(3.2f);
                Assert.True(body.activeSelf);
                Assert.Equal(new Vector3(3f, 2f, 0f), courier.transform.position);
                Assert.True(courier.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("DropItem"));
                EngineLoop.RunSeconds(2f);
            });

            Assert.Equal(new[] { "DELIVERED" }, events);
            Rigidbody dropped = GameObject.Find("Parcel(Clone)").GetComponent<Rigidbody>();
            Assert.False(dropped.isKinematic);
            // The dropped copy is still moving, so completion has not been reported yet.
            Assert.False(completed);
            // The parcel lands (the physics stand-in has no floor to stop it).
            dropped.velocity = Vector3.zero;
            // Two frames after its velocity is zeroed, the effect is expected to be complete.
            EngineLoop.RunFrames(2);
            Assert.True(completed);
            // 3.2 s later the courier should be back at rest with its body hidden.
            EngineLoop.RunSeconds(3.2f);

            Assert.False(body.activeSelf);
            Assert.Equal(new Vector3(0f, 10f, 0f), courier.transform.position);
        }

        // A package whose contents replace it; a touch package opens through its child body-part zone.
        static DeliveryPackage Package(Vector3 position, bool byTouch)
        {
            // The contents are a separate item parked at y = -50; the package copies it when it
            // opens.
            GameObject contents = Item("Contents", new Vector3(0f, -50f, 0f));
            return Item("Package", position, null, go =>
            {
                GameObject touch = new GameObject("TouchZone");
                touch.transform.SetParent(go.transform, false);
                // Only a touch package gets a trigger collider on the zone; the
                // BodyPartDetectionZone is added either way, and triggerEnabledUnpackaging mirrors
                // byTouch.
                if (byTouch)
                {
                    touch.AddComponent<SphereCollider>().isTrigger = true;
                }
                DeliveryPackage package = go.AddComponent<DeliveryPackage>();
                JobScene.Set(package, "pickupableItem", go.GetComponent<PickupableItem>());
                JobScene.Set(package, "packageItemPrefab", contents);
                JobScene.Set(package, "packageCollider", go.GetComponent<BoxCollider>());
                // The one box collider serves as both the package collider and the interactable
                // collider.
                JobScene.Set(package, "interactableCollider", go.GetComponent<BoxCollider>());
                JobScene.Set(package, "supportsRegrab", true);
                JobScene.Set(package, "triggerEnabledUnpackaging", byTouch);
                JobScene.Set(package, "bodyPartDetectionZone", touch.AddComponent<BodyPartDetectionZone>());
            }).GetComponent<DeliveryPackage>();
        }

        /// <summary>
        /// After 0.5 s of holding, the package is still in hand; by 1.2 s it should be destroyed,
        /// with a contents copy held instead.
        /// </summary>
        [Fact]
        public void APackageHeldForASecondIsReplacedByItsContentsInTheHand()
        {
            HandController hand = FirstScene.Create().Hands[1];
            DeliveryPackage package = Package(hand.transform.position, false);
            EngineLoop.RunFrames(2);

            SetGrabbing(hand, true);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(package.GetComponent<PickupableItem>(), hand.InteractionHandController.CurrGrabbedItem);
            EngineLoop.RunSeconds(0.7f);

            // Assert.False on a component uses Unity's overloaded bool conversion, which is false
            // once the object is destroyed.
            Assert.False(package);
            Assert.Equal("Contents(Clone)", hand.InteractionHandController.CurrGrabbedItem.name);
        }

        /// <summary>
        /// A release at 0.5 s followed by a 1 s wait should leave the package whole. It is then
        /// made kinematic and moved back to the hand, so the second grab finds it where the first
        /// did and opens it after the full hold.
        /// </summary>
        [Fact]
        public void APackageLetGoBeforeASecondStaysShutAndCanBeGrabbedAgain()
        {
            HandController hand = FirstScene.Create().Hands[1];
            DeliveryPackage package = Package(hand.transform.position, false);
            EngineLoop.RunFrames(2);

            SetGrabbing(hand, true);
            EngineLoop.RunSeconds(0.5f);
            SetGrabbing(hand, false);
            EngineLoop.RunSeconds(1f);

            Assert.True(package);
            Assert.Null(GameObject.Find("Contents(Clone)"));
            package.GetComponent<Rigidbody>().isKinematic = true;
            package.transform.position = hand.transform.position;
            SetGrabbing(hand, true);
            EngineLoop.RunSeconds(1.2f);

            Assert.False(package);
            Assert.Equal("Contents(Clone)", hand.InteractionHandController.CurrGrabbedItem.name);
        }

        [Fact]
        public void ATouchPackageOpensOnceWhenAHandReachesIt()
        {
            HandController hand = FirstScene.Create().Hands[0];
            DeliveryPackage package = Package(new Vector3(0f, 5f, 0f), true);
            // Pickup is already disabled when Build returns, before any frame has run.
            Assert.False(package.GetComponent<PickupableItem>().enabled);
            EngineLoop.RunFrames(2);

            package.transform.position = hand.transform.position;
            EngineLoop.RunFrames(3);

            Assert.False(package);
            Assert.Equal(hand.transform.position, GameObject.Find("Contents(Clone)").transform.position);
            // The predicate form of Assert.Single checks that the contents were spawned only once.
            Assert.Single(Object.FindObjectsOfType<PickupableItem>(), p => p.name == "Contents(Clone)");
        }
    }
}
