/*
 * Builds a small Unity world by hand and drives a player rig through it frame by frame to check
 * how the box, its ball and the doubles spawned from that ball behave. The world holds two
 * teleport zones, a garage scene with a box, button, ball point and tray, and a spawner floor in
 * front of the box. The constructor creates the rig, captures the event log and teleports the
 * player into the garage zone. It then clears the log, so each test's exact event sequences start
 * empty. Build must run before any test touches box, button, openArt or the prefabs, and
 * SpawnDouble depends on the ball prefab that Build makes. Most setup goes through Add, which
 * writes serialized fields by name in name/value pairs.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using LanlaLin.SceneManagement;
using LanlaLin.Teleportation;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Parts;

namespace Game.Tests
{
    public class J51_YouseeksTests : GameTest
    {
        /// <summary>
        /// Player rig that the tests move directly: Hands[1] presses the button and is mirrored by
        /// the double, Hands[0] pulls the headset, and Head's parent is moved to walk the player.
        /// </summary>
        readonly MasterHMDAndInputController rig;
        /// <summary>
        /// Event log from JobScene.Events; asserts compare it in order and in full, so setup noise
        /// is cleared before a test runs.
        /// </summary>
        readonly List<string> events;
        /// <summary>
        /// The box's identity is also handed to the ball controller as youseeksBoxUniqueObject;
        /// garage is the only zone listed in the double's validPlayerTeleportZones, so standing in
        /// rooftop gets a new double killed.
        /// </summary>
        readonly UniqueObjectData boxData = JobScene.Asset<UniqueObjectData>("YouseeksBox"), garage = JobScene.Asset<UniqueObjectData>("Garage"),
            rooftop = JobScene.Asset<UniqueObjectData>("Rooftop");
        /// <summary>
        /// Ball data: passed to the box, to the ball controller and to each hand's itemsToIgnore,
        /// which is why a double lets go of a ball at once.
        /// </summary>
        readonly WorldItemData ballData = JobScene.Asset<WorldItemData>("YouseeksBall");
        /// <summary>
        /// Clips are kept as fields because tests check playback through JobScene.IsPlaying on
        /// these exact instances; fastFive serves the two higher high-five bands and slowFive the
        /// two lower.
        /// </summary>
        readonly AudioClip teleportClip = JobScene.Clip("YouseeksTeleport", 1f), spawnVoice = JobScene.Clip("ImMrYouseeks", 1f), snapHurt = JobScene.Clip("Ow", 0.5f),
            death = JobScene.Clip("Aaargh", 0.5f), slowFive = JobScene.Clip("SlowFive", 0.5f), fastFive = JobScene.Clip("FastFive", 0.5f);
        /// <summary>
        /// Set by Build; they stay null in a test that never calls Build.
        /// </summary>
        Transform sceneRoot;
        YouseeksBoxController box;
        PushableButton button;
        GameObject openArt, youseeksPrefab, ballPrefab;

        /// <summary>
        /// Runs before every test, so each one starts with the player standing in the garage zone
        /// and an empty event log.
        /// </summary>
        public J51_YouseeksTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
            // The project's layers: a double's hands (9) are not seen by high-five zones (10), which don't see each other.
            Physics.IgnoreLayerCollision(9, 10);
            Physics.IgnoreLayerCollision(10, 10);
            // The player stands in the garage zone; the rooftop zone is elsewhere.
            Zone(rooftop, new Vector3(30f, 0f, 0f));
            // Zone returns the component it built, so the garage zone is created and the player
            // teleported into it in one step; the rooftop sits 30 m along x, far enough that its
            // trigger box cannot overlap the garage at the origin.
            GlobalStorage.Instance.TeleportationController.Teleport(Zone(garage, Vector3.zero), true);
            // Two frames let the teleport finish before its events are thrown away on the next
            // line.
            EngineLoop.RunFrames(2);
            events.Clear();
        }

        // A teleport zone as the scene holds it: its floor, spot, markers and walls.
        static TeleportZone Zone(UniqueObjectData data, Vector3 at)
        {
            // Built inactive so every field is set before the zone's components wake; activating
            // it at the end runs their Awake and OnEnable against a complete object.
            GameObject go = JobScene.Inactive(data.name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            // Add reuses the zone's existing component if there is one and writes each name/value
            // pair as a field.
            TeleportZone zone = Add<TeleportZone>(go, "worldItem", go.AddComponent<WorldItem>(), "uniqueObject", JobScene.Unique(go, data),
                "spotRenderer", Part(go, "Spot", Vector3.zero).AddComponent<MeshRenderer>(), "spotPFX", Part(go, "SpotPFX", Vector3.zero).AddComponent<ParticleSystem>(),
                "teleportMarker", Part(go, "Marker", Vector3.zero).transform, "playerMimic", Part(go, "PlayerMimic", Vector3.zero));
            // The true flag includes inactive children; Spot's renderer is the only MeshRenderer
            // under the zone at this point, so it is the one that gets the material.
            zone.GetComponentInChildren<MeshRenderer>(true).sharedMaterial = JobScene.Mat();
            foreach (string size in new[] { "Small", "Medium", "Large" })
            {
                // Fills dividerSmall, dividerMedium and dividerLarge, each with a new child
                // object.
                JobScene.Set(zone, "divider" + size, Part(go, size, Vector3.zero));
            }
            foreach (string side in new[] { "front", "back", "left", "right", "top", "bottom" })
            {
                // Fills frontCollider through bottomCollider, one box collider per side.
                JobScene.Set(zone, side + "Collider", Part(go, side, Vector3.zero).AddComponent<BoxCollider>());
            }
            go.SetActive(true);
            return zone;
        }

        /// <summary>
        /// Reuses the component when it already exists, which matters where fields are filled in
        /// more than one call: YouseeksHeadController gets two Add calls, and YouseeksController is
        /// created early by AddComponent and filled later. Arguments alternate name, value; an odd
        /// count throws IndexOutOfRangeException on the last fields[i + 1], and a non-string name
        /// throws InvalidCastException.
        /// </summary>
        static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(c, (string)fields[i], fields[i + 1]);
            }
            return c;
        }

        /// <summary>
        /// Gives the component a child with a trigger sphere of the given radius; tests later look
        /// these children up by name with transform.Find.
        /// </summary>
        static T Trigger<T>(GameObject parent, string name, Vector3 at, float radius) where T : Component
        {
            GameObject go = Part(parent, name, at);
            SphereCollider sphere = go.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = radius;
            return go.AddComponent<T>();
        }

        // A double's hand as its prefab holds it: hand, grab reach, a high-five zone and a hurt target.
        GameObject HandPrefab()
        {
            // Built as a prefab that each double copies for its hands; the kinematic body lets the
            // hand be moved without physics pushing it.
            GameObject hand = JobScene.Prefab("YouseeksHand");
            hand.AddComponent<Rigidbody>().isKinematic = true;
            SphereCollider reach = hand.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            // Grab reach of 6 cm, a radius in the hand's own space; the auto-grab trigger below is
            // only 1 cm.
            reach.radius = 0.06f;
            HandController handController = hand.AddComponent<HandController>();
            InteractionHandController interaction = hand.AddComponent<InteractionHandController>();
            GameObject mesh = Part(hand, "Mesh", Vector3.zero);
            SkinnedMeshRenderer skin = mesh.AddComponent<SkinnedMeshRenderer>();
            Add<HandPassingController>(hand, "myHandController", handController, "autoGrabTrigger", Trigger<RigidbodyEnterExitTriggerEvents>(hand, "AutoGrab", Vector3.zero, 0.01f));
            // The ball listed here makes a double's hand drop a grabbed ball, which the grab test
            // checks.
            Add<YouseeksGrabIgnore>(hand, "interactionHandController", interaction, "itemsToIgnore", new[] { ballData }, "handRenderer", skin);
            // Wires the double's hand: hurt target, explosion, animator, visible mesh, the Orient
            // point that receives ball-given hand objects, the high-five zone, clap audio and the
            // four speed bands of clips.
            Add<YouseeksHandController>(hand, "myHandController", handController, "interactionHandController", interaction,
                "hurtTargets", new[] { Part(hand, "Hurt", Vector3.zero).AddComponent<HurtTarget>() }, "explosionParticle", Part(hand, "Boom", Vector3.zero).AddComponent<ParticleSystem>(),
                "handAnimator", hand.AddComponent<Animator>(), "animatedHandController", Add<AnimatedHandController>(hand, "interactionHand", interaction, "handRenderers", new Renderer[] { skin }),
                "handMesh", mesh, "handObjectOrient", Part(hand, "Orient", Vector3.zero).transform, "handColliderGO", Part(hand, "Collider", Vector3.zero), "grabSphere", reach,
                "detectionZone", Trigger<BodyPartDetectionZone>(hand, "HighFive", Vector3.zero, 0.05f), "highFiveLorvevelAudioSource", Part(hand, "Clap", Vector3.zero).AddComponent<AudioSourceHelper>(),
                "handPassingController", hand.GetComponent<HandPassingController>(), "highFiveClipsHigh", new List<AudioClip> { fastFive }, "highFiveClipsMedHigh", new List<AudioClip> { fastFive },
                "highFiveClipsMedLow", new List<AudioClip> { slowFive }, "highFiveClipsLow", new List<AudioClip> { slowFive });
            // Only the HighFive child goes on layer 10; the root and every other part go on 9.
            // With the constructor's rules, the hand's own colliders never set off its high-five
            // zone and two high-five zones never set each other off.
            foreach (Transform part in hand.GetComponentsInChildren<Transform>(true))
            {
                part.gameObject.layer = part.name == "HighFive" ? 10 : 9;
            }
            return hand;
        }

        // The double's prefab, saved inactive: a mirror, the hands' root, a head with its headset (pulled 0.3 m it
        // bursts), a hurt target and the death effects. It may stand in the garage zone of this scene.
        GameObject YouseeksPrefab()
        {
            GameObject root = JobScene.Prefab("Youseeks");
            // Kept inactive until it is copied; a copy is the first thing whose components wake.
            root.SetActive(false);
            // The voice wakes before the controller, which speaks in its Awake.
            AudioSourceHelper voice = root.AddComponent<AudioSourceHelper>();
            // Head stands 1.7 m above the root, with the headset 0.15 m in front of it.
            GameObject head = Part(root, "Head", new Vector3(0f, 1.7f, 0f));
            head.AddComponent<Rigidbody>().isKinematic = true;
            SphereCollider skull = head.AddComponent<SphereCollider>();
            skull.radius = 0.1f;
            head.AddComponent<HeadController>();
            Animator headAnimator = head.AddComponent<Animator>();
            GameObject headset = Part(head, "Headset", new Vector3(0f, 0f, 0.15f));
            headset.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            headset.AddComponent<Rigidbody>().isKinematic = true;
            PickupableItem headsetPickup = headset.AddComponent<PickupableItem>();
            MouthController mouth = Add<MouthController>(Part(head, "Mouth", Vector3.zero), "headController", head.GetComponent<HeadController>());
            WorldItemDataCollection food = JobScene.Asset<WorldItemDataCollection>("Food");
            // The food collection given to the barf effect is replaced with an empty list, so no
            // food item is listed.
            JobScene.Set(food, "collection", new List<WorldItemData>());
            // headsetOrigin sits at the headset's start and maxDistanceTransform 0.3 m farther
            // along z. The headset test pulls 0.2 m, which snaps back, and 0.35 m, which bursts.
            Add<YouseeksHeadController>(head, "mouthController", mouth, "drinkingParticleCollectionZone", Part(head, "Drink", Vector3.zero).AddComponent<ParticleCollectionZone>(),
                "headAnimator", headAnimator, "maskPullAnimator", Part(head, "MaskPull", Vector3.zero).AddComponent<Animator>(), "explodeAnimator", Part(head, "Explode", Vector3.zero).AddComponent<Animator>(),
                "worldItem", JobScene.Item(head, JobScene.Asset<WorldItemData>("YouseeksHead")), "youseeksController", root.AddComponent<YouseeksController>(), "headColliders", new Collider[] { skull },
                "youseeksHeadPlayerHeadDetectionZone", Trigger<BodyPartDetectionZone>(head, "Face", Vector3.zero, 0.06f), "hmdGrabTrigger", Trigger<Transform>(head, "HmdGrab", Vector3.zero, 0.1f).GetComponent<Collider>(),
                "grabbableHeadset", headsetPickup, "grabbableHeadsetRigidbody", headset.GetComponent<Rigidbody>(), "headsetOrigin", Part(head, "HeadsetOrigin", headset.transform.localPosition).transform,
                "maxDistanceTransform", Part(head, "HeadsetMax", headset.transform.localPosition + Vector3.forward * 0.3f).transform, "headsetMesh", Part(head, "HeadsetMesh", Vector3.zero).transform,
                "headBase", Part(head, "HeadBase", Vector3.zero), "headsetBase", Part(head, "HeadsetBase", Vector3.zero), "headsetMeshHighlight", headset.AddComponent<HighlightableMeshController>(),
                "barfingController", Add<ItemConsumptionEffect>(Part(head, "Barf", Vector3.zero), "mouthController", mouth, "worldItemDataCollection", food),
                "hairTuft", Part(head, "Hair", Vector3.zero), "voiceAudioSourceHelper", voice,
                "screamLowClips", new[] { JobScene.Clip("Eek", 0.3f) }, "screamMedClips", new[] { JobScene.Clip("Eeek", 0.3f) }, "screamHiClips", new[] { JobScene.Clip("Eeeek", 0.3f) },
                "deathClip", new[] { death }, "snapSFXClip", JobScene.Clip("Snap", 0.3f), "snapHurtClip", new[] { snapHurt }, "gotItClips", new[] { JobScene.Clip("GotIt", 0.5f) });
            // MaskPull and Explode start inactive; the headset test reads them turning active as
            // the signs of a pull and of a burst.
            head.transform.Find("MaskPull").gameObject.SetActive(false);
            head.transform.Find("Explode").gameObject.SetActive(false);
            // Second Add on the same head controller; the VolumeAnalyzer goes on the root beside
            // the voice source.
            Add<YouseeksHeadController>(head, "volumeAnalyzer", root.AddComponent<VolumeAnalyzer>(),
                "snapSFXPreset", Part(head, "SnapPreset", Vector3.zero).AddComponent<AudioSourceHelper>());
            // Valid scenes is only the current active scene's name and valid zones is only the
            // garage. The second test changes the scene list to force a kill while the player
            // stands in the garage.
            Add<YouseeksController>(root, "head", head.transform, "youseeksHandPrefab", HandPrefab(), "handRoot", Part(root, "Hands", Vector3.zero).transform,
                "mirrorTransform", Part(root, "Mirror", Vector3.zero).transform, "hurtTargets", new List<HurtTarget> { Part(root, "Body", Vector3.up).AddComponent<HurtTarget>() },
                "deathParticle", Part(root, "Death", Vector3.zero).AddComponent<ParticleSystem>(), "grabbableHeadset", headsetPickup, "attachPointsToDetachOnDeath", new AttachablePoint[0],
                "validPlayerTeleportZones", new[] { garage }, "validYouseeksScenes", new[] { SceneManager.GetActiveScene().name },
                "deathLorvevelAudioSource", Part(root, "DeathAudio", Vector3.zero).AddComponent<AudioSourceHelper>(), "explosionClip", new[] { JobScene.Clip("Pop", 0.5f) },
                "voiceLorvevelAudioSource", voice, "spawningVoiceClip", new[] { spawnVoice },
                "youseeksHeadController", head.GetComponent<YouseeksHeadController>(), "headAnimator", headAnimator, "headCollider", skull);
            return root;
        }

        GameObject BallPrefab()
        {
            GameObject ball = JobScene.Prefab("YouseeksBall");
            ball.AddComponent<SphereCollider>().radius = 0.04f;
            ball.AddComponent<Rigidbody>().isKinematic = true;
            ball.AddComponent<AttachableItem>();
            // The ball's pickup starts disabled; the first test expects it enabled once the box
            // hands the ball out.
            ball.GetComponent<PickupableItem>().enabled = false;
            JobScene.Item(ball, ballData);
            // The ball is given the box's identity and the teleport clip whose playback the first
            // test checks when a double appears.
            Add<YouseeksBallController>(ball, "pickupable", ball.GetComponent<PickupableItem>(), "teleportLorvevelAudioSource", Part(ball, "Teleport", Vector3.zero).AddComponent<AudioSourceHelper>(),
                "teleportClip", teleportClip, "worldItemData", ballData, "triggerEvents", ball.AddComponent<TriggerEvents>(), "collisionEvents", ball.AddComponent<CollisionEvents>(),
                "youseeksBoxUniqueObject", boxData);
            return ball;
        }

        // The garage scene's root, the box by the right hand (button, ball point, tray) and a spawner floor 2 m ahead.
        void Build(int maxYouseeks = 4)
        {
            // The scene object gets its SceneController before it is activated, so the controller
            // wakes with the Content child already there.
            GameObject scene = JobScene.Inactive("GarageScene");
            Part(scene, "Content", Vector3.zero);
            sceneRoot = scene.transform;
            scene.AddComponent<SceneController>();
            scene.SetActive(true);
            youseeksPrefab = YouseeksPrefab();
            ballPrefab = BallPrefab();

            GameObject root = JobScene.Inactive("YouseeksBox", sceneRoot);
            // Box at (0.6, 1.2, 0.3); its button sits 0.2 m above, at (0.6, 1.4, 0.3), where
            // PushButton sends the hand.
            root.transform.position = new Vector3(0.6f, 1.2f, 0.3f);
            JobScene.Item(root, JobScene.Asset<WorldItemData>("YouseeksBox"));
            JobScene.Unique(root, boxData);
            GameObject cap = Part(root, "Button", new Vector3(0f, 0.2f, 0f));
            cap.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            button = cap.AddComponent<PushableButton>();
            openArt = Part(root, "Open", Vector3.zero);
            // The ball point is populated from the ball prefab but starts disabled.
            AttachablePoint point = Trigger<AttachablePoint>(root, "BallPoint", Vector3.zero, 0.05f);
            point.prefabsToPopulateWith = new[] { ballPrefab };
            point.enabled = false;
            // maxYouseeks defaults to 4; the hit test builds with 2 to reach the cap quickly.
            box = Add<YouseeksBoxController>(root, "button", button, "youseeksPrefab", youseeksPrefab, "maxYouseeks", maxYouseeks, "closedArt", Part(root, "Closed", Vector3.zero),
                "openArt", openArt, "animator", root.AddComponent<Animator>(), "closeAnimation", JobScene.Anim("Close", 0.3f), "youseeksBallAttachPoint", point,
                "itemCollectionZone", Trigger<ItemCollectionZone>(root, "Tray", new Vector3(0f, -0.3f, 0f), 0.1f), "youseeksBallWItemData", ballData,
                "youSeeksBoxOpenClip", JobScene.Clip("BoxOpen", 1f), "youSeeksBoxCloseClip", JobScene.Clip("BoxClose", 1f));
            // The trigger events component goes on the tray after the box has its collection zone.
            root.transform.Find("Tray").gameObject.AddComponent<RigidbodyEnterExitTriggerEvents>();
            root.SetActive(true);

            // A 4 m by 0.1 m by 1 m trigger centred at (0, 0.5, 2) under the scene root spans x -2
            // to 2, y 0.45 to 0.55 and z 1.5 to 2.5. A ball entering it becomes a double, which
            // the first test finds between z 1.4 and 2.6.
            GameObject floor = Part(sceneRoot.gameObject, "SpawnerFloor", new Vector3(0f, 0.5f, 2f));
            BoxCollider surface = floor.AddComponent<BoxCollider>();
            surface.isTrigger = true;
            surface.size = new Vector3(4f, 0.1f, 1f);
            floor.AddComponent<YouseeksSurfaceSpawner>();
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Moves the hand in straight, equal steps, one frame per step: with the default 6 steps
        /// each frame covers a sixth of the distance. Two extra frames follow so triggers entered
        /// on the last step are processed.
        /// </summary>
        void HandTo(int hand, Vector3 to, int steps = 6)
        {
            Transform t = rig.Hands[hand].transform;
            Vector3 from = t.position;
            for (int i = 1; i <= steps; i++)
            {
                t.position = Vector3.Lerp(from, to, i / (float)steps);
                EngineLoop.RunFrames(1);
            }
            EngineLoop.RunFrames(2);
        }

        void Grabbing(int hand, bool grabbing)
        {
            // Sets the debug controller's grab flag, then waits two frames so grabs and releases
            // take effect before the next assert.
            rig.Hands[hand].GetDebugTrackedController().isGrabbing = grabbing;
            EngineLoop.RunFrames(2);
        }

        void PushButton()
        {
            // Presses into the cap, then pulls 0.4 m back to (0.6, 1.4, -0.1) so the button is
            // released.
            HandTo(1, button.transform.position);
            HandTo(1, button.transform.position + Vector3.back * 0.4f);
        }

        // A ball dropped by the tube into the spawner floor: the quickest way to a double.
        YouseeksController SpawnDouble(float x)
        {
            // Tube built inactive so its fields are set before it wakes; its spawn mouth is at (x,
            // 0.5, 2), level with the middle of the spawner floor.
            GameObject tube = JobScene.Inactive("Tube");
            tube.AddComponent<BrainControlledObjectInstance>();
            BrainControlledModule_YouseeksTube module = Add<BrainControlledModule_YouseeksTube>(tube, "youseeksBallPrefab", ballPrefab,
                "youseeksBallSpawnPoint", Part(tube, "Mouth", new Vector3(x, 0.5f, 2f)).transform);
            tube.SetActive(true);
            // Controllers that exist before the run are recorded, so Single below picks the one
            // new double; it throws if none or more than one appears.
            List<YouseeksController> before = Object.FindObjectsOfType<YouseeksController>().ToList();
            JobScene.EffectRun run = JobScene.RunEffect(module, "SpawnYouseeksBall");
            // Four frames are given for the spawned ball to enter the floor and turn into a double
            // before the effect's completion is checked.
            EngineLoop.RunFrames(4);
            Assert.True(run.Completed);
            return Object.FindObjectsOfType<YouseeksController>().Single(y => !before.Contains(y));
        }

        [Fact]
        public void ThePushedBoxHandsOutABallThatThrownOnTheSpawnerFloorBecomesADouble()
        {
            Build();
            // The box opens on one press: one event, open art shown, and a ball attached at the
            // first slot with its pickup enabled.
            PushButton();
            Assert.Equal(new[] { "YouseeksBox ACTIVATED" }, events);
            Assert.True(openArt.activeSelf);
            AttachableItem ball = box.transform.Find("BallPoint").GetComponent<AttachablePoint>().GetAttachedObject(0);
            Assert.True(ball.PickupableItem.enabled);

            HandTo(1, ball.transform.position);
            Grabbing(1, true);
            // Carried half a metre forward to (0.6, 1.2, 0.8); after 1.5 s the box has closed
            // again.
            HandTo(1, new Vector3(0.6f, 1.2f, 0.8f));
            EngineLoop.RunSeconds(1.5f);
            Assert.False(openArt.activeSelf);

            // Let fall onto the floor ahead: the double appears on the ground below, with the teleport sound.
            Grabbing(1, false);
            // With gravity off, the velocity (0, -1, 1.5) is the only motion: from y 1.2 and z 0.8
            // the ball reaches y 0.55 after 0.65 s, at z of about 1.78, inside the floor's
            // trigger.
            ball.PickupableItem.Rigidbody.useGravity = false;
            ball.PickupableItem.Rigidbody.velocity = new Vector3(0f, -1f, 1.5f);
            // The hand moves away in three steps so it is clear of where the ball falls.
            HandTo(1, new Vector3(0.25f, 1.2f, 0.3f), 3);
            EngineLoop.RunSeconds(1f);
            YouseeksController double1 = box.ActiveYouseeks.Single();
            // The double lands on the ground at y 0, not at the floor's height, within the floor's
            // z span.
            Assert.Equal(0f, double1.transform.position.y);
            Assert.InRange(double1.transform.position.z, 1.4f, 2.6f);
            // Unity's overloaded == reports the destroyed ball as null.
            Assert.True(ball == null);
            Assert.True(JobScene.IsPlaying(teleportClip) && JobScene.IsPlaying(spawnVoice));
            Assert.Equal(new[] { "YouseeksBox ACTIVATED", "YouseeksBall ACTIVATED" }, events);
            Assert.Equal(2, double1.YouseeksHandControllers.Count);
            Assert.True(double1.gameObject.activeSelf);
        }

        [Fact]
        public void ABoxPushWhileOpenIsIgnoredAndADoubleSpawnedOutsideTheValidZoneOrSceneDiesNextFrame()
        {
            Build();
            PushButton();
            // The second press comes while the box is still open, so it adds no event.
            PushButton();
            Assert.Equal(new[] { "YouseeksBox ACTIVATED" }, events);

            // Rooftop is not in the double's valid zones, so the double spawned next is killed in
            // the same step that spawns it.
            GlobalStorage.Instance.TeleportationController.Teleport(rooftop, true);
            EngineLoop.RunFrames(2);
            YouseeksController stranded = SpawnDouble(0f);
            // Head TELEPORTED comes from the rooftop teleport above, logged before the ball
            // activates.
            Assert.Equal(new[] { "YouseeksBox ACTIVATED", "Head TELEPORTED", "YouseeksBall ACTIVATED", "YOUSEEKS_KILLED" }, events);
            // The head is hidden at once, and the object is gone 5.1 s later.
            Assert.False(stranded.Head.gameObject.activeSelf);
            EngineLoop.RunSeconds(5.1f);
            Assert.True(stranded == null);

            GlobalStorage.Instance.TeleportationController.Teleport(garage, true);
            EngineLoop.RunFrames(2);
            // The prefab's only valid scene becomes Rooftop, a name that does not match the active
            // scene. The box's preloaded double is replaced with a copy of it, and the test
            // expects the next double to die even though the player is back in the garage.
            JobScene.Set(youseeksPrefab.GetComponent<YouseeksController>(), "validYouseeksScenes", new[] { "Rooftop" });
            JobScene.Set(box, "preloadedYouseeksPrefab", Object.Instantiate(youseeksPrefab));
            events.Clear();
            SpawnDouble(0f);
            Assert.Equal(new[] { "YouseeksBall ACTIVATED", "YOUSEEKS_KILLED" }, events);
        }

        /// <summary>
        /// A loose pickup: kinematic, 4 cm cube, with optional item data, and optionally marked as
        /// something a double may not keep.
        /// </summary>
        static GameObject Loose(string name, Vector3 at, WorldItemData data = null, bool ungrabbableByYouseeks = false)
        {
            GameObject go = JobScene.Inactive(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<PickupableItem>();
            if (data != null)
            {
                JobScene.Item(go, data);
            }
            if (ungrabbableByYouseeks)
            {
                // Marking wires the marker to the same pickup the double would grab.
                JobScene.Set(go.AddComponent<UngrabbableByYouseeks>(), "grabbable", go.GetComponent<PickupableItem>());
            }
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void TheDoubleCopiesThePlayersGrabsAndHighFivesAnEmptyHand()
        {
            Build();
            YouseeksController twin = SpawnDouble(0f);
            EngineLoop.RunFrames(2);
            // The player's right hand is mirrored across the mirror halfway to the double.
            Vector3 reflected = twin.YouseeksHandControllers[1].transform.position;
            // The player's right hand at (0.25, 1.2, 0.3) is reflected across the mirror at z 1.0,
            // midway between the player and the double at z 2, giving z 1.7.
            Assert.Equal(new Vector3(0.25f, 1.2f, 1.7f), reflected);
            GameObject wrench = Loose("Wrench", reflected);
            // The ball sits 0.3 m above the reflected hand and the bomb 0.3 m below, so moving the
            // player's hand up or down selects which item the double reaches.
            GameObject ball = Loose("StrayBall", reflected + Vector3.up * 0.3f, ballData);
            GameObject bomb = Loose("Bomb", reflected + Vector3.down * 0.3f, null, true);
            EngineLoop.RunFrames(2);

            // Grabbing with the player makes the double grab the wrench in its mirrored hand, and
            // releasing drops it.
            Grabbing(1, true);
            InteractionHandController twinHand = twin.YouseeksHandControllers[1].myInteractionController;
            Assert.Same(wrench.GetComponent<PickupableItem>(), twinHand.CurrGrabbedItem);
            Grabbing(1, false);
            Assert.Null(twinHand.CurrGrabbedItem);

            // Items it may not keep: a ball is dropped at once, a bomb the frame after.
            Object.Destroy(wrench);
            HandTo(1, new Vector3(0.25f, 1.5f, 0.3f));
            Grabbing(1, true);
            Assert.Null(twinHand.CurrGrabbedItem);
            Assert.False(ball.GetComponent<PickupableItem>().IsCurrInHand);
            Grabbing(1, false);
            HandTo(1, new Vector3(0.25f, 0.9f, 0.3f));
            // The flag is set directly with a single frame, unlike Grabbing's two, to see the
            // frame where the bomb is held before it is dropped.
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(1);
            Assert.Same(bomb.GetComponent<PickupableItem>(), twinHand.CurrGrabbedItem);
            EngineLoop.RunFrames(2);
            Assert.Null(twinHand.CurrGrabbedItem);
            Grabbing(1, false);
            // No high-five happens while the hands are busy with items.
            Assert.DoesNotContain("YOUSEEKS_HIGH_FIVED", events);

            // The empty hand swung to the mirror meets its reflection's palm.
            HandTo(1, new Vector3(0.25f, 1.2f, 0.3f));
            HandTo(1, new Vector3(0.25f, 1.2f, 0.99f), 4);
            Assert.Contains("YOUSEEKS_HIGH_FIVED", events);
            Assert.True(JobScene.IsPlaying(fastFive));
        }

        [Fact]
        public void APulledHeadsetSnapsBackWhenLetGoButPulledFullyOffTheDoubleBursts()
        {
            Build();
            YouseeksController twin = SpawnDouble(0f);
            GameObject headset = twin.Head.transform.Find("Headset").gameObject;
            // The headset pickup is disabled when the double appears and enabled again after 1.1
            // s.
            Assert.False(headset.GetComponent<PickupableItem>().enabled);
            EngineLoop.RunSeconds(1.1f);
            Assert.True(headset.GetComponent<PickupableItem>().enabled);
            Vector3 origin = headset.transform.position;
            // Pulling along this direction moves the headset toward the player and away from its
            // origin.
            Vector3 towardsPlayer = (rig.Head.transform.position - origin).normalized;

            HandTo(0, origin);
            Grabbing(0, true);
            // 0.2 m is short of the 0.3 m limit: the mask-pull object turns on, and after release
            // the headset returns within 0.1 m in five frames, plays the hurt clip and is locked
            // again.
            HandTo(0, origin + towardsPlayer * 0.2f);
            Assert.True(twin.Head.transform.Find("MaskPull").gameObject.activeSelf);
            Grabbing(0, false);
            EngineLoop.RunFrames(5);
            Assert.True((headset.transform.position - origin).magnitude < 0.1f);
            Assert.True(JobScene.IsPlaying(snapHurt));
            Assert.False(headset.GetComponent<PickupableItem>().enabled);

            // Waits out the lock again before the second grab.
            EngineLoop.RunSeconds(1.1f);
            HandTo(0, origin);
            Grabbing(0, true);
            // 0.35 m passes the 0.3 m limit: the headset vanishes, the death clip and explosion
            // start, and the player's hand is left empty.
            HandTo(0, origin + towardsPlayer * 0.35f);
            Assert.False(headset.activeSelf);
            Assert.True(JobScene.IsPlaying(death) && twin.Head.transform.Find("Explode").gameObject.activeSelf);
            Assert.Null(rig.Hands[0].InteractionHandController.CurrGrabbedItem);
            // The kill event comes only after a delay: not yet here, but within 1.2 s, and the
            // object is destroyed 5 s after that.
            Assert.DoesNotContain("YOUSEEKS_KILLED", events);
            EngineLoop.RunSeconds(1.2f);
            Assert.Contains("YOUSEEKS_KILLED", events);
            Assert.Empty(box.ActiveYouseeks);
            EngineLoop.RunSeconds(5f);
            Assert.True(twin == null);
        }

        [Fact]
        public void HitsTeleportsHeadsTheCapAndTheBrainKillDoubles()
        {
            // A cap of two doubles. A hit of 1 on the first double's body kills it, which logs one
            // kill.
            Build(2);
            YouseeksController shot = SpawnDouble(-0.5f);
            twinHurt(shot).Hit(1f, Vector3.zero);
            Assert.Equal(1, events.Count(e => e == "YOUSEEKS_KILLED"));

            // A third double over the cap of two: the oldest goes.
            YouseeksController first = SpawnDouble(-1f), second = SpawnDouble(0f);
            SpawnDouble(1.5f);
            Assert.False(first.Head.gameObject.activeSelf);
            Assert.Equal(2, box.ActiveYouseeks.Count);

            // The player walks to the mirror and meets the double's face.
            rig.Head.transform.parent.position = new Vector3(0f, 1.7f, 0.98f);
            EngineLoop.RunFrames(3);
            Assert.Contains("YOUSEEKS_ENTERED_PLAYER_HEAD", events);
            Assert.False(second.Head.gameObject.activeSelf);
            // The player is put back at the origin before the next spawns.
            rig.Head.transform.parent.position = new Vector3(0f, 1.7f, 0f);

            GameObject go = JobScene.Inactive("Dispenser");
            go.AddComponent<BrainControlledObjectInstance>();
            BrainControlledModule_YouseeksDispenser dispenser = Add<BrainControlledModule_YouseeksDispenser>(go, "youseeksBoxController", box);
            go.SetActive(true);
            // The spawn refills the box to its cap of two before the dispenser's effect kills them
            // all.
            SpawnDouble(-1f);
            Assert.Equal(2, box.ActiveYouseeks.Count);
            JobScene.EffectRun kill = JobScene.RunEffect(dispenser, "KillAllActiveYouseeks");
            EngineLoop.RunFrames(2);
            Assert.True(kill.Completed);
            Assert.Empty(box.ActiveYouseeks);

            // Teleported off to the rooftop, the player leaves a new double to die.
            YouseeksController left = SpawnDouble(0f);
            GlobalStorage.Instance.TeleportationController.Teleport(rooftop, true);
            EngineLoop.RunFrames(3);
            Assert.False(left.Head.gameObject.activeSelf);
        }

        /// <summary>
        /// Finds the body hurt target that the double prefab placed under its root.
        /// </summary>
        static HurtTarget twinHurt(YouseeksController twin)
        {
            return twin.transform.Find("Body").GetComponent<HurtTarget>();
        }

        [Fact]
        public void ABallGivenHandsPassesThemToTheDoubleWhichDrinksAndIsTelefraggedAtADestination()
        {
            Build();
            // The ball is placed at y 1.2, above the floor's top at 0.55, so it does not spawn
            // yet; the hand object given to it is hidden at once.
            GameObject ball = Object.Instantiate(ballPrefab, new Vector3(0f, 1.2f, 2f), Quaternion.identity);
            GameObject claws = new GameObject("Claws");
            claws.AddComponent<MeshRenderer>();
            ball.GetComponent<YouseeksBallController>().SetYouseeksHandObject(claws);
            Assert.False(claws.activeSelf);
            // Dropping it into the floor spawns the double. Each hand's Orient then holds one
            // active object and its own mesh is hidden, with the original claws on hand 0.
            ball.transform.position = new Vector3(0f, 0.5f, 2f);
            EngineLoop.RunFrames(3);
            YouseeksController twin = box.ActiveYouseeks.Single();
            foreach (YouseeksHandController hand in twin.YouseeksHandControllers)
            {
                Transform orient = hand.transform.Find("Orient");
                Assert.Equal(1, orient.childCount);
                Assert.True(orient.GetChild(0).gameObject.activeSelf);
                Assert.False(hand.transform.Find("Mesh").gameObject.activeSelf);
            }
            Assert.Same(claws.transform.parent, twin.YouseeksHandControllers[0].transform.Find("Orient"));

            // Fluid poured into its mouth opens it, and it closes 0.1 s after the last swallow.
            Animator face = twin.Head.GetComponent<Animator>();
            // 20 units of water in the drink zone open the mouth; 0.2 s later the face has moved
            // on to its closing state.
            twin.Head.transform.Find("Drink").GetComponent<ParticleCollectionZone>().ApplyParticleQuantity(JobScene.Asset<WorldItemData>("Water"), 20f, 20f);
            Assert.True(face.GetCurrentAnimatorStateInfo(0).IsName("DrinkOpen"));
            EngineLoop.RunSeconds(0.2f);
            Assert.True(face.GetCurrentAnimatorStateInfo(0).IsName("DrinkClose"));

            // A telefragging zone kills a double's head that comes into it, not the player's.
            GameObject zone = JobScene.Inactive("Telefragger");
            // A 0.3 m telefrag trigger on the double's head. Its copy is made while the zone is
            // still inactive, so it starts inactive too, at the player's head; both wake together.
            zone.transform.position = twin.Head.transform.position;
            SphereCollider area = zone.AddComponent<SphereCollider>();
            area.isTrigger = true;
            area.radius = 0.3f;
            JobScene.Set(zone.AddComponent<YouseeksHeadTelefragger>(), "bodyPartDetectionZone", zone.AddComponent<BodyPartDetectionZone>());
            GameObject playerZone = Object.Instantiate(zone, rig.Head.transform.position, Quaternion.identity);
            zone.SetActive(true);
            playerZone.SetActive(true);
            EngineLoop.RunFrames(3);
            // Only the double dies: the log shows its spawn and one kill, and the player's head
            // stays active.
            Assert.Equal(new[] { "YouseeksBall ACTIVATED", "YOUSEEKS_KILLED" }, events);
            Assert.True(rig.Head.gameObject.activeSelf);

            // The sparks of an animation event.
            GameObject rig2 = JobScene.Inactive("SparkRig");
            ParticleSystem sparks = rig2.AddComponent<ParticleSystem>();
            JobScene.Set(rig2.AddComponent<YouseeksAnimationEventController>(), "sparks", sparks);
            rig2.SetActive(true);
            // SendMessage calls the controller's Spark method by name, the way an animation event
            // would.
            rig2.SendMessage("Spark");
            Assert.True(sparks.isPlaying);
        }

        [Fact]
        public void ABallWithNoBoxInTheSceneMakesNoDouble()
        {
            // Exception logs are captured before Build so any exception thrown during setup would
            // also fail the test.
            List<string> exceptions = JobScene.Logs(LogType.Exception);
            Build();
            // DestroyImmediate removes the box at once, before the frame runs, so no box is in the
            // scene when the ball lands.
            Object.DestroyImmediate(box.gameObject);
            EngineLoop.RunFrames(1);
            // Dropped straight into the floor: no exception, no double, and the ball is not
            // consumed.
            GameObject ball = Object.Instantiate(ballPrefab, new Vector3(0f, 0.5f, 2f), Quaternion.identity);
            EngineLoop.RunFrames(3);
            Assert.Empty(exceptions);
            Assert.Empty(Object.FindObjectsOfType<YouseeksController>());
            Assert.True(ball != null);
        }
    }
}
