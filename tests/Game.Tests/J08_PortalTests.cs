/*
 * Exercises swirly portals between two hand-built teleport zones: the garage start zone at the
 * origin and a bathroom 10 m along x, each with a portal at z = 1. Tests open and target portals
 * through the portal brain module or directly, and move the headset to walk the player through.
 * They then check zone changes, crossing events, portal states, a thrown ball crossing, the portal
 * camera's render, and scenery switched by portal and zone. Build creates every object inactive,
 * sets private fields by name and activates it last, so components start fully configured. errors
 * gathers error and exception logs for the final assertions.
 */
using System;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using LanlaLin.Portals;
using LanlaLin.Teleportation;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J08_PortalTests : GameTest
    {
        readonly List<string> errors;
        /// <summary>
        /// Events from brain completions, crossings and entrance changes, in firing order; tests
        /// assert on slices and single positions of it.
        /// </summary>
        readonly List<string> seen = new List<string>();
        MasterHMDAndInputController rig;
        TeleportZone garage;
        TeleportZone bathroom;
        SwirlyPortalEntranceController garagePortal;
        SwirlyPortalEntranceController bathroomPortal;
        BrainControlledModule_Portal brain;

        // Logged after the base constructor has cleared the previous test's objects.
        public J08_PortalTests()
        {
            errors = JobScene.Logs(LogType.Error, LogType.Exception);
        }

        /// <summary>
        /// The UniqueObject and its data go on first so fill can fetch them, and fill runs while
        /// the object is inactive, so the component's enable logic sees everything fill adds.
        /// </summary>
        static T Build<T>(string name, Vector3 position, float yaw, UniqueObjectData data, Action<GameObject, T> fill) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", data);
            T component = go.AddComponent<T>();
            fill(go, component);
            go.SetActive(true);
            return component;
        }

        // A teleport zone as the scene holds it (only the parts a portal crossing uses).
        static TeleportZone Zone(string name, Vector3 position, UniqueObjectData data)
        {
            return Build<TeleportZone>(name, position, 0f, data, (go, zone) =>
            {
                JobScene.Set(zone, "worldItem", go.AddComponent<WorldItem>());
                JobScene.Set(zone, "uniqueObject", go.GetComponent<UniqueObject>());
                MeshRenderer spot = go.AddComponent<MeshRenderer>();
                spot.sharedMaterial = new Material((Shader)null);
                JobScene.Set(zone, "spotRenderer", spot);
                JobScene.Set(zone, "spotPFX", go.AddComponent<ParticleSystem>());
                JobScene.Set(zone, "teleportMarker", new GameObject("Marker").transform);
            });
        }

        // A swirly portal: a trigger in the wall, the surface that draws the far side and its camera.
        static SwirlyPortalEntranceController Portal(string name, Vector3 position, float yaw, TeleportZone zone)
        {
            // Each portal's UniqueObjectData is a test asset named like the portal; the brain
            // calls take this data to name a portal.
            return Build<SwirlyPortalEntranceController>(name, position, yaw, JobScene.Asset<UniqueObjectData>(name), (go, portal) =>
            {
                BoxCollider trigger = go.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                // 2 m wide, 3 m tall and 1 m deep around the portal centre, so the garage trigger
                // spans z 0.5 to 1.5: walking to 0.6 enters it and walking to 1.2 passes the plane
                // at z = 1.
                trigger.size = new Vector3(2f, 3f, 1f);
                GameObject surface = new GameObject("Surface");
                surface.transform.SetParent(go.transform, false);
                surface.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                PortalRenderer_RT renderer = surface.AddComponent<PortalRenderer_RT>();
                GameObject cam = new GameObject("PortalCamera");
                cam.transform.SetParent(surface.transform, false);
                // The portal camera sits under the surface and carries a CameraEventsListener,
                // which one test uses to catch the moment it renders.
                JobScene.Set(renderer, "portalCamera", cam.AddComponent<Camera>());
                cam.AddComponent<CameraEventsListener>();
                JobScene.Set(portal, "teleportZone", zone);
                JobScene.Set(portal, "portalRenderer", renderer);
            });
        }

        static BrainEffectInstance Effect(string name)
        {
            BrainEffect effect = new BrainEffect();
            effect.EditorSetFunctionName(name);
            return new BrainEffectInstance(effect, null);
        }

        // The garage (start zone) has a portal 1 m ahead, facing the player; the bathroom 10 m away has its pair.
        void StartGame()
        {
            rig = FirstScene.Create();
            garage = Zone("Garage", Vector3.zero, Resources.Load<UniqueObjectData>("Start/StartZone"));
            bathroom = Zone("Bathroom", new Vector3(10f, 0f, 0f), JobScene.Asset<UniqueObjectData>("Bathroom"));
            // The garage portal is turned 180° to face the player; the bathroom portal at 0° faces
            // the other way, and the tests expect a crossing to come out shifted by +10 in x with
            // the same heading.
            garagePortal = Portal("GaragePortal", new Vector3(0f, 1.5f, 1f), 180f, garage);
            bathroomPortal = Portal("BathroomPortal", new Vector3(10f, 1.5f, 1f), 0f, bathroom);
            brain = new GameObject("Brain").AddComponent<BrainControlledModule_Portal>();
            brain.OnComplete += (module, effect) => seen.Add("done " + effect.Effect.FunctionToCall);
            // Two frames let the new components initialise before a test acts.
            EngineLoop.RunFrames(2);
        }

        void WalkTo(float z)
        {
            // Moves only the headset's local position, then runs three frames so crossing
            // detection can react.
            rig.HMDCamera.transform.localPosition = new Vector3(0f, 1.7f, z);
            EngineLoop.RunFrames(3);
        }

        [Fact]
        public void TheBrainOpensThePortalAndThePlayerWalksThroughIt()
        {
            StartGame();
            garagePortal.OnPlayerCrossedOutgoing += portal => seen.Add("out " + portal.name);
            bathroomPortal.OnPlayerCrossedIncoming += portal => seen.Add("in " + portal.name);
            bathroomPortal.OnPlayerFullyCrossedIncoming += portal => seen.Add("fully in " + portal.name);
            rig.Head.GetComponent<PortalCrosser>().Crossed += (crosser, from, to) => seen.Add("crossed " + from.name + ">" + to.name);

            // Targeting and opening are two brain effects; opening the garage portal also starts
            // opening its target, which shows as Opening on the bathroom portal.
            brain.SetPortalTarget(Effect("SetPortalTarget"), garagePortal.UniqueObjectData, bathroomPortal.UniqueObjectData);
            brain.OpenPortal(Effect("OpenPortal"), garagePortal.UniqueObjectData);
            Assert.Equal(PortalEntranceState.Opening, bathroomPortal.State);
            // After 0.6 s both effects have completed in order and both portals show the far side.
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(new[] { "done SetPortalTarget", "done OpenPortal" }, seen);
            Assert.True(garagePortal.CanSeeOtherSide && bathroomPortal.CanSeeOtherSide);

            // Stepping to 0.6 enters the trigger and 1.2 passes the plane, moving the player to
            // the bathroom zone: the head at (0, 1.7, 1.2) ends at (10, 1.7, 1.2).
            WalkTo(0.6f);
            WalkTo(1.2f);

            Assert.Same(bathroom, GlobalStorage.Instance.TeleportationController.CurrentZone);
            Assert.Equal(new Vector3(10f, 1.7f, 1.2f), rig.Head.transform.position);
            // Index 2 skips the two completions; the crosser's event comes before the outgoing and
            // incoming portal events.
            Assert.Equal(new[] { "crossed GaragePortal>BathroomPortal", "out GaragePortal", "in BathroomPortal" }, seen.GetRange(2, 3));
            // At z = 2.5 the head has left the bathroom trigger, and only then is the
            // fully-crossed event raised.
            WalkTo(2.5f);
            Assert.Equal("fully in BathroomPortal", seen[5]);

            // Closing through the bathroom portal's data also closes the garage portal at the
            // other end.
            brain.ClosePortal(Effect("ClosePortal"), bathroomPortal.UniqueObjectData);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal("done ClosePortal", seen[6]);
            Assert.Equal(PortalEntranceState.Closed, garagePortal.State);
            Assert.Empty(errors);
        }
    
        /// <summary>
        /// Opens the garage-to-bathroom pair directly and waits the 0.6 s these tests allow for
        /// opening.
        /// </summary>
        void OpenGaragePortal()
        {
            garagePortal.SetTarget(bathroomPortal);
            garagePortal.Open();
            EngineLoop.RunSeconds(0.6f);
        }

        [Fact]
        public void CrossingAPortalOutwardTogglesTheListeningPortal()
        {
            StartGame();
            // The shower portal opens without a target; only its State is watched.
            SwirlyPortalEntranceController shower = Portal("ShowerPortal", new Vector3(20f, 1.5f, 1f), 0f, garage);
            shower.Open();
            OpenGaragePortal();
            GameObject go = new GameObject("Toggle");
            go.SetActive(false);
            TogglePortalOnPlayerCross toggle = go.AddComponent<TogglePortalOnPlayerCross>();
            JobScene.Set(toggle, "portalToToggle", shower);
            JobScene.Set(toggle, "portalToListenTo", garagePortal);
            // With onIncoming false the toggle reacts to the player leaving through the listened
            // portal, not arriving.
            JobScene.Set(toggle, "onIncoming", false);
            go.SetActive(true);

            WalkTo(0.6f);
            WalkTo(1.2f);
            Assert.Same(bathroom, GlobalStorage.Instance.TeleportationController.CurrentZone);
            // Just after the crossing the shower is still Open; by 0.5 s later the toggle has set
            // it Closing.
            Assert.Equal(PortalEntranceState.Open, shower.State);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(PortalEntranceState.Closing, shower.State);
        }
    
        [Fact]
        public void ThePortalIsClosedOpenedOrRetargetedOnlyFromASettledState()
        {
            StartGame();
            SwirlyPortalEntranceController shower = Portal("ShowerPortal", new Vector3(20f, 1.5f, 1f), 0f, bathroom);
            // The garage portal is opening, not settled, when the close request arrives.
            garagePortal.SetTarget(bathroomPortal);
            garagePortal.Open();

            // The close waits for opening to finish: at 0.6 s the portal is Closing, and the
            // effect has completed by 1.1 s.
            brain.ClosePortal(Effect("ClosePortal"), garagePortal.UniqueObjectData);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(PortalEntranceState.Closing, garagePortal.State);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "done ClosePortal" }, seen);

            // Open and retarget requested during closing are held: at 0.6 s the portal is still
            // Closing with the old target; by 1.7 s both complete, the shower is target and open,
            // and the bathroom portal is released and closed.
            brain.OpenPortal(Effect("OpenPortal"), garagePortal.UniqueObjectData);
            brain.SetPortalTarget(Effect("SetPortalTarget"), garagePortal.UniqueObjectData, shower.UniqueObjectData);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(PortalEntranceState.Closing, garagePortal.State);
            Assert.Same(bathroomPortal, garagePortal.Target);
            EngineLoop.RunSeconds(1.1f);
            Assert.Equal(new[] { "done ClosePortal", "done OpenPortal", "done SetPortalTarget" }, seen);
            Assert.Same(shower, garagePortal.Target);
            Assert.Equal(PortalEntranceState.Open, shower.State);
            Assert.Null(bathroomPortal.Target);
            Assert.Equal(PortalEntranceState.Closed, bathroomPortal.State);
        }

        [Fact]
        public void AThrownItemShowsAcrossPassesTheWallAndComesOutKeepingItsMotion()
        {
            StartGame();
            OpenGaragePortal();
            // A 4 m wide, 0.2 m thick wall on the portal plane; listing it in tunneledColliders
            // lets the ball pass through it at the portal without a collision.
            BoxCollider wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(0f, 1.5f, 1f);
            wall.size = new Vector3(4f, 3f, 0.2f);
            garagePortal.tunneledColliders.Add(wall);
            GameObject ball = new GameObject("Ball");
            // The ball starts at z = 0.2 moving 1 m/s along +z with no gravity, so after 1.5 s it
            // has gone 1.5 m: across the plane at z = 1 and out of the bathroom portal near z =
            // 1.7, x = 10.
            ball.transform.position = new Vector3(0f, 1.5f, 0.2f);
            Rigidbody body = ball.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.velocity = new Vector3(0f, 0f, 1f);
            ball.AddComponent<SphereCollider>().radius = 0.1f;
            int hits = 0;
            ball.AddComponent<CollisionEvents>().OnEnterCollision += collision => hits++;
            PortalCrosser crosser = ball.AddComponent<PortalCrosser>();
            // Logs each entrance the crosser is assigned, with "none" once it is cleared.
            crosser.EntranceSet += (c, entrance) => seen.Add("at " + (entrance != null ? entrance.name : "none"));
            crosser.Crossed += (c, from, to) => seen.Add("crossed " + from.name + ">" + to.name);

            // At 0.5 s the ball is near z = 0.7, inside the trigger, so its replica is shown 10 m
            // along x at the other portal.
            EngineLoop.RunSeconds(0.5f);
            Assert.True(crosser.CrossRenderReplica.gameObject.activeSelf);
            Assert.True(Vector3.Distance(ball.transform.position + new Vector3(10f, 0f, 0f), crosser.CrossRenderReplica.transform.position) < 0.001f);
            EngineLoop.RunSeconds(1f);

            // Full order: garage portal, bathroom portal, the crossing, then no entrance past the
            // trigger; the velocity is unchanged and the wall was never hit.
            Assert.Equal(new[] { "at GaragePortal", "at BathroomPortal", "crossed GaragePortal>BathroomPortal", "at none" }, seen);
            Assert.InRange(ball.transform.position.z, 1.6f, 1.8f);
            Assert.Equal(10f, ball.transform.position.x, 3);
            Assert.Equal(new Vector3(0f, 0f, 1f), body.velocity);
            Assert.Equal(0, hits);
            // At x = 1.8 the ball is outside the portal trigger but inside the wall, so the wall
            // collides there: one hit.
            ball.transform.position = new Vector3(1.8f, 1.5f, 1f);
            EngineLoop.RunFrames(3);
            Assert.Equal(1, hits);
        }

        [Fact]
        public void TheEyeRenderDrawsTheFarSideButNotFarOrNestedPortals()
        {
            StartGame();
            OpenGaragePortal();
            PortalRenderer_RT surface = garagePortal.GetComponentInChildren<PortalRenderer_RT>();
            Camera portalCam = surface.GetComponentInChildren<Camera>();
            MeshRenderer sign = new GameObject("Sign").AddComponent<MeshRenderer>();
            // The sign is excluded from the portal view: it is expected disabled while the portal
            // camera draws and enabled again afterwards.
            surface.AddExcludedRenderer(sign);
            WalkTo(0.6f);
            string during = null;
            // Captures the head position and the sign's state at the moment the portal camera
            // renders.
            portalCam.GetComponent<CameraEventsListener>().OnPreRenderEvent += cam => during = rig.Head.transform.position + " " + sign.enabled;
            // A portal 70 m ahead and one whose surface goes on layer 9, culled by the HMD camera,
            // each target their own exit.
            SwirlyPortalEntranceController far = Portal("FarPortal", new Vector3(0f, 1.5f, 70f), 180f, garage);
            SwirlyPortalEntranceController nested = Portal("NestedPortal", new Vector3(3f, 1.5f, 1f), 180f, garage);
            foreach (SwirlyPortalEntranceController portal in new[] { far, nested })
            {
                portal.SetTarget(Portal(portal.name + "Exit", new Vector3(30f, 1.5f, 1f), 0f, bathroom));
                portal.Open();
            }
            nested.GetComponentInChildren<PortalRenderer_RT>().gameObject.layer = 9;
            rig.HMDCamera.cullingMask = ~(1 << 9);
            EngineLoop.RunSeconds(0.6f);

            // During the portal render the head is placed on the far side at (10, 1.7, 0.6) and
            // afterwards is back at (0, 1.7, 0.6); only the near garage portal's camera gets a
            // target texture.
            rig.HMDCamera.Render();

            Assert.Equal(new Vector3(10f, 1.7f, 0.6f) + " False", during);
            Assert.Equal(new Vector3(0f, 1.7f, 0.6f), rig.Head.transform.position);
            Assert.True(sign.enabled);
            Assert.True(Vector3.Distance(new Vector3(10.011f, 1.7f, 0.6f), portalCam.transform.position) < 0.001f);
            Assert.NotNull(portalCam.targetTexture);
            Assert.Null(far.GetComponentInChildren<Camera>().targetTexture);
            Assert.Null(nested.GetComponentInChildren<Camera>().targetTexture);
            // With every layer visible again, the nested portal's camera also gets a target
            // texture.
            rig.HMDCamera.cullingMask = -1;
            rig.HMDCamera.Render();
            Assert.NotNull(nested.GetComponentInChildren<Camera>().targetTexture);
        }

        [Fact]
        public void SceneryFollowsThePortalAndTheZoneThePlayerIsIn()
        {
            StartGame();
            Light light = new GameObject("GarageLight").AddComponent<Light>();
            GameObject lightGo = new GameObject("GarageLightController");
            lightGo.SetActive(false);
            GarageLightVisibilityController lights = lightGo.AddComponent<GarageLightVisibilityController>();
            JobScene.Set(lights, "garageLight", light);
            // The light controller watches the garage zone and portal; the slice hider and shower
            // toggler watch the bathroom portal, and the toggler also the bathroom zone.
            JobScene.Set(lights, "garageZoneDatas", new[] { garage.UniqueObjectData });
            JobScene.Set(lights, "garagePortalData", garagePortal.UniqueObjectData);
            GameObject seenThrough = new GameObject("Hallway");
            GameObject hidden = new GameObject("BathroomDoor");
            GameObject simple = new GameObject("SimpleShower");
            GameObject complex = new GameObject("ComplexShower");
            HideSliceWhenPortalOpen hider = lightGo.AddComponent<HideSliceWhenPortalOpen>();
            JobScene.Set(hider, "portalData", bathroomPortal.UniqueObjectData);
            JobScene.Set(hider, "additionalObjectsToShowWhenPortalOpen", new[] { seenThrough });
            JobScene.Set(hider, "additionalObjectsToHideWhenPortalOpen", new[] { hidden });
            ShowerComplexityToggler shower = lightGo.AddComponent<ShowerComplexityToggler>();
            JobScene.Set(shower, "portalData", bathroomPortal.UniqueObjectData);
            JobScene.Set(shower, "zoneData", bathroom.UniqueObjectData);
            JobScene.Set(shower, "simpleShowerObjects", new[] { simple });
            JobScene.Set(shower, "complexShowerObjects", new[] { complex });
            lightGo.SetActive(true);
            RenderSliceManager slices = GlobalStorage.Instance.RenderSliceManager;
            // Starting with Background enabled makes its switch-off on opening visible.
            slices.SetSliceEnabled(RenderSlice.Background, true);

            // In the bathroom the garage light is off; opening the bathroom portal toward the
            // garage lights it, hides the background slice and swaps the extra objects at once,
            // while the simple shower appears only after the opening time.
            GlobalStorage.Instance.TeleportationController.Teleport(bathroom, true);
            Assert.False(light.enabled);
            bathroomPortal.SetTarget(garagePortal);
            bathroomPortal.Open();
            Assert.True(light.enabled);
            Assert.False(slices.IsSliceEnabled(RenderSlice.Background));
            Assert.True(seenThrough.activeSelf);
            Assert.False(hidden.activeSelf);
            EngineLoop.RunSeconds(0.6f);
            Assert.True(simple.activeSelf);
            Assert.False(complex.activeSelf);

            // Closing undoes every change: light off, background on, extra objects swapped back
            // and the complex shower shown.
            bathroomPortal.Close();
            EngineLoop.RunSeconds(0.6f);
            Assert.False(light.enabled);
            Assert.True(slices.IsSliceEnabled(RenderSlice.Background));
            Assert.True(hidden.activeSelf);
            Assert.False(seenThrough.activeSelf);
            Assert.True(complex.activeSelf);
            Assert.False(simple.activeSelf);
            Assert.Empty(errors);
        }
    }
}
