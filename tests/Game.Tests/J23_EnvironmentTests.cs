/*
 * Checks the brain-controlled world modules: the storm and calm sky, scene light fades, the
 * effect, z-offset, garage and celestial switches, the car explosion, spawned traffic hitting a
 * target, and the visor and the garage start. Each test builds its objects through Build, whose
 * callback adds the module and fills its serialized fields by name with JobScene.Set. Requests go
 * through Effect wrappers, whose callbacks count or record completions. Time is advanced with
 * EngineLoop.RunSeconds or RunFrames, so fades and physics can be checked partway through and at
 * the end.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;
using static Game.Tests.J18SceneData;

namespace Game.Tests
{
    public class J23_EnvironmentTests : GameTest
    {
        /// <summary>
        /// The tints the storm test fades between; the sky's red channel goes from 0.4 when calm to
        /// 0.2 in the storm.
        /// </summary>
        static readonly Color CalmSky = new Color(0.4f, 0.6f, 1f), StormSky = new Color(0.2f, 0.2f, 0.25f);
        static readonly Color CalmCloud = Color.white, StormCloud = Color.gray;

        /// <summary>
        /// Passes when the absolute differences summed over all four channels come to at most
        /// 0.001, so the tolerance is shared between channels rather than given to each; two
        /// channels each off by 0.0006 already fail.
        /// </summary>
        static void Near(Color expected, Color actual)
        {
            Assert.InRange(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a), 0f, 1e-3f);
        }

        /// <summary>
        /// Gives the renderer its own material in the given colour, so the module's tint changes
        /// can be read back from renderer.material.color.
        /// </summary>
        static MeshRenderer Tinted(string name, Color color)
        {
            MeshRenderer renderer = new GameObject(name).AddComponent<MeshRenderer>();
            renderer.material = new Material(Shader.Find("Unlit")) { color = color };
            return renderer;
        }

        /// <summary>
        /// The storm fades over 2 seconds; the test samples it at the midpoint, just past the end
        /// and later for the trees, then checks that calm reverses each part.
        /// </summary>
        [Fact]
        public void TheStormFadesTheSkyInStartsRainThunderAndTreesThenCalmUndoesIt()
        {
            MeshRenderer sky = Tinted("Sky", CalmSky), cloud = Tinted("Clouds", CalmCloud);
            ParticleSystem rain = new GameObject("Rain").AddComponent<ParticleSystem>();
            // The rain is stopped first, so a later isPlaying can only come from the storm
            // request.
            rain.Stop();
            AudioClip wind = Clip("Wind", 20f);
            AudioSourceHelper windSource = new GameObject("Wind").AddComponent<AudioSourceHelper>();
            windSource.Clip = wind;
            ParticleSoundEmmitter thunder = new GameObject("Thunder").AddComponent<ParticleSoundEmmitter>();
            Animator trees = new GameObject("Trees").AddComponent<Animator>();
            BrainControlledModule_Environment environment = null;
            Build("Environment", Vector3.zero, go =>
            {
                environment = go.AddComponent<BrainControlledModule_Environment>();
                JobScene.Set(environment, "skyBox", sky);
                // An empty set of alternative sky boxes leaves only the one sky renderer to fade.
                JobScene.Set(environment, "altSkyBox", new MeshRenderer[0]);
                JobScene.Set(environment, "transitionDuration", 2f);
                JobScene.Set(environment, "stormSkyColor", StormSky);
                JobScene.Set(environment, "stormCloudColor", StormCloud);
                JobScene.Set(environment, "stormFX", new[] { rain });
                // The null entry ahead of the wind source means the wind only plays if the module
                // passes over empty slots in this array.
                JobScene.Set(environment, "stormAudioSources", new[] { null, windSource });
                JobScene.Set(environment, "cloudRingRenderers", new Renderer[] { cloud });
                JobScene.Set(environment, "thunderSoundEmmitter", thunder);
                JobScene.Set(environment, "calmSkyColor", CalmSky);
                JobScene.Set(environment, "calmCloudColor", CalmCloud);
                JobScene.Set(environment, "treeAnimator", trees);
            });
            int completed = 0;

            environment.GoToStorm(Effect(environment, () => completed++));
            EngineLoop.RunSeconds(1f);

            Assert.True(rain.isPlaying);
            Assert.True(windSource.IsPlaying);
            Assert.True(thunder.activateSoundEmitter);
            // One second into the 2 second fade the red channel should sit halfway: Lerp(0.4, 0.2,
            // 0.5) gives 0.3, compared to one decimal place.
            Assert.Equal(Color.Lerp(CalmSky, StormSky, 0.5f).r, sky.material.color.r, 1);
            // The completion waits for the whole fade, so it has not fired at 1 second but has at
            // 2.1 seconds.
            Assert.Equal(0, completed);
            EngineLoop.RunSeconds(1.1f);
            Assert.Equal(1, completed);
            Near(StormSky, sky.material.color);
            Near(StormCloud, cloud.material.color);
            // The trees are only checked 3.6 seconds in, well after the sky fade ends;
            // TreesBlowing is the Animator state the storm is expected to reach.
            EngineLoop.RunSeconds(1.5f);
            Assert.True(trees.GetCurrentAnimatorStateInfo(0).IsName("TreesBlowing"));

            // Calm uses the same 2 second duration, so 2.2 seconds is enough for its completion
            // and for the sky to reach the calm colour.
            environment.GoToCalm(Effect(environment, () => completed++));
            EngineLoop.RunSeconds(2.2f);

            Assert.Equal(2, completed);
            Assert.False(rain.isPlaying);
            Assert.False(windSource.IsPlaying);
            Assert.False(thunder.activateSoundEmitter);
            Near(CalmSky, sky.material.color);
        }

        /// <summary>
        /// Two fades are requested back to back on the same module, then a timed fade back and an
        /// instant reset.
        /// </summary>
        [Fact]
        public void LightFadesTweenTheSunAndAmbientAndEveryRequestCompletes()
        {
            Light sun = new GameObject("Sun").AddComponent<Light>();
            sun.color = Color.white;
            RenderSettings.ambientLight = Color.gray;
            BrainControlledModule_Lighting lighting = null;
            Build("Lighting", Vector3.zero, go =>
            {
                lighting = go.AddComponent<BrainControlledModule_Lighting>();
                JobScene.Set(lighting, "sceneDirectionalLight", sun);
            });
            List<string> completed = new List<string>();

            // A 1 second linear fade of the sun to red and the ambient light to black, starting
            // from the white sun and gray ambient set above.
            lighting.SetSceneLightColor(Effect(lighting, () => completed.Add("dusk")), 1f, GoEaseType.Linear, Color.red, Color.black);
            // Made while the first fade runs, this request is expected to complete at once and
            // change nothing: by 0.5 seconds only it has completed, and the sun ends red rather
            // than blue.
            lighting.SetSceneLightColor(Effect(lighting, () => completed.Add("dropped")), 1f, GoEaseType.Linear, Color.blue, Color.blue);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "dropped" }, completed);
            // Halfway through a linear fade from white to red the green channel is about 0.5; the
            // range allows for frame timing.
            Assert.InRange(sun.color.g, 0.3f, 0.7f);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(new[] { "dropped", "dusk" }, completed);
            Near(Color.red, sun.color);
            Near(Color.black, RenderSettings.ambientLight);

            // The reset is expected to bring back the colours the scene had before the first fade,
            // a white sun and gray ambient, within 0.5 seconds.
            lighting.ResetSceneLightColor(Effect(lighting, () => completed.Add("dawn")), 0.5f, GoEaseType.Linear);
            EngineLoop.RunSeconds(0.6f);
            Near(Color.white, sun.color);
            Near(Color.gray, RenderSettings.ambientLight);
            // The sun is set to red by hand so the instant reset has a visible change to undo.
            sun.color = Color.red;
            lighting.ResetSceneLightColorInstant(Effect(lighting, () => completed.Add("instant")));

            // No frame runs after the instant reset, so both the colour and the completion must
            // happen inside the call itself; the colour is compared exactly.
            Assert.Equal(Color.white, sun.color);
            Assert.Equal(new[] { "dropped", "dusk", "dawn", "instant" }, completed);
        }

        /// <summary>
        /// Each module here applies its change and completes during the call, so no frames are run
        /// between the requests.
        /// </summary>
        [Fact]
        public void EffectModulesSwitchTheirGroupsScaleZOffsetAndSpawnersAndComplete()
        {
            ParticleSystem sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
            AudioSourceHelper hum = new GameObject("Hum").AddComponent<AudioSourceHelper>();
            hum.Clip = Clip("Hum", 10f);
            Material road = new Material(Shader.Find("Road"));
            CarSpawner lane = new GameObject("Lane").AddComponent<CarSpawner>();
            GameObject planet = null;
            int completed = 0;
            Build("Garage", Vector3.zero, go =>
            {
                planet = go;
                BrainControlledModule_Effects effects = go.AddComponent<BrainControlledModule_Effects>();
                JobScene.Set(effects, "particleSystems", new[] { sparks });
                JobScene.Set(effects, "audioSourceHelpers", new[] { hum });
                BrainControlledModule_SetMaterialZOffset zOffset = go.AddComponent<BrainControlledModule_SetMaterialZOffset>();
                JobScene.Set(zOffset, "defaultScale", 1f);
                JobScene.Set(zOffset, "defaultBias", 2f);
                JobScene.Set(zOffset, "material", road);
                // The garage module gets a single spawner, so disabling it can be read from that
                // spawner's enabled flag.
                JobScene.Set(go.AddComponent<BrainControlledModule_GarageExterior>(), "carSpawners", new[] { lane });
                go.AddComponent<BrainControlledModule_CelestialBodies>();
            });
            // The default bias of 2 is already on the material right after the build, before any
            // request is made.
            Assert.Equal(2f, road.GetFloat("_ZOffsetBias"));
            BrainControlledModule_Effects fx = planet.GetComponent<BrainControlledModule_Effects>();
            BrainControlledModule_SetMaterialZOffset z = planet.GetComponent<BrainControlledModule_SetMaterialZOffset>();
            BrainControlledModule_GarageExterior exterior = planet.GetComponent<BrainControlledModule_GarageExterior>();
            BrainControlledModule_CelestialBodies celestial = planet.GetComponent<BrainControlledModule_CelestialBodies>();

            fx.SetParticleAndAudioEffects(Effect(fx, () => completed++), false);
            Assert.False(sparks.isPlaying);
            fx.SetParticleAndAudioEffects(Effect(fx, () => completed++), true);
            Assert.True(sparks.isPlaying && hum.IsPlaying);
            // The override sets the scale and bias properties to 3 and 4; the reset that follows
            // restores only the bias, to its default of 2.
            z.OverrideZOffset(Effect(z, () => completed++), 3f, 4f);
            Assert.Equal(new[] { 3f, 4f }, new[] { road.GetFloat("_ZOffsetScale"), road.GetFloat("_ZOffsetBias") });
            z.ResetToDefaultBias(Effect(z, () => completed++));
            Assert.Equal(2f, road.GetFloat("_ZOffsetBias"));
            exterior.CarSpawnerEnabled(Effect(exterior, () => completed++), false);
            Assert.False(lane.enabled);
            // Scaling acts on the module's own object, the planet, setting a uniform local scale
            // of 0.5.
            celestial.ScaleObject(Effect(celestial, () => completed++), 0.5f);
            Assert.Equal(Vector3.one * 0.5f, planet.transform.localScale);
            // Six requests were made and each completed exactly once.
            Assert.Equal(6, completed);
        }

        /// <summary>
        /// The spawner holds one explosion made ahead of time; a second spawn has to make its own.
        /// </summary>
        [Fact]
        public void TheCarExplosionShowsThePreloadedOneOrMakesAFreshOneWithAWarning()
        {
            GameObject boom = new GameObject("Boom");
            Transform spot = new GameObject("Spot").transform;
            spot.position = new Vector3(1f, 0f, 5f);
            BrainControlledModule_RicksCarExplosion explosion = null;
            Build("RicksCar", Vector3.zero, go =>
            {
                explosion = go.AddComponent<BrainControlledModule_RicksCarExplosion>();
                JobScene.Set(explosion, "explosionToSpawn", boom);
                JobScene.Set(explosion, "transformToSpawnObjectAt", spot);
            });
            int completed = 0;

            // The first spawn is expected to log no warning; its clone is then found by name and
            // checked to stand at the spawn point (1, 0, 5).
            Assert.Empty(Logged(LogType.Warning, () => explosion.SpawnExplosion(Effect(explosion, () => completed++))));
            GameObject shown = GameObject.Find("Boom(Clone)");
            Assert.Equal(spot.position, shown.transform.position);
            // Destroy only takes effect at the end of the frame, so a frame runs before the second
            // spawn; otherwise Find could still return the old clone.
            Object.Destroy(shown);
            EngineLoop.RunFrames(1);

            // With the first one gone, the second spawn is expected to log exactly this warning
            // and still place a new clone at the spawn point.
            Assert.Equal(new[] { "Rick's car didn't have an explosion preloaded so it had to instantiate a new one." }, Logged(LogType.Warning, () => explosion.SpawnExplosion(Effect(explosion, () => completed++))));
            Assert.Equal(spot.position, GameObject.Find("Boom(Clone)").transform.position);
            Assert.Equal(2, completed);
        }

        /// <summary>
        /// A spawner drives buses along a lane from z 0 to z 20 through a target standing at z 10.
        /// </summary>
        [Fact]
        public void TrafficFromTheSpawnerHitsWhatStandsInTheLaneAndABusUnlocksTheAchievement()
        {
            // The bus template stands 50 below the lane, away from the target; its trigger box and
            // kinematic body let it report overlaps while it is moved.
            GameObject bus = Build("Bus", new Vector3(0f, -50f, 0f), go =>
            {
                go.AddComponent<BoxCollider>().isTrigger = true;
                go.AddComponent<Rigidbody>().isKinematic = true;
                // isBus marks this vehicle as the kind whose hit is expected to set the
                // achievement key checked at the end.
                JobScene.Set(go.AddComponent<VehicleKillYouseeksScript>(), "isBus", true);
                MeshRenderer body = go.AddComponent<MeshRenderer>();
                // The second material is the paint slot; with yellow as the only possible colour,
                // the spawned bus's colour can be asserted exactly.
                body.materials = new[] { new Material(Shader.Find("Chrome")), new Material(Shader.Find("Paint")) };
                VehicleColorRandomizer paint = go.AddComponent<VehicleColorRandomizer>();
                JobScene.Set(paint, "possibleColors", new[] { Color.yellow });
                JobScene.Set(paint, "carRenderer", body);
            });
            Transform start = new GameObject("LaneStart").transform, end = new GameObject("LaneEnd").transform;
            end.position = new Vector3(0f, 0f, 20f);
            List<float> hits = new List<float>();
            HurtTarget meeseeks = Build("Meeseeks", new Vector3(0f, 0f, 10f), go => go.AddComponent<BoxCollider>()).AddComponent<HurtTarget>();
            meeseeks.OnTargetHit += (damage, point, instigator) => { hits.Add(damage); Assert.IsType<VehicleKillYouseeksScript>(instigator); };
            BrainControlledModule_GarageExterior exterior = null;
            Build("Street", Vector3.zero, go =>
            {
                CarSpawner spawner = go.AddComponent<CarSpawner>();
                // The spawner starts disabled, so traffic only begins once the garage module
                // enables it.
                spawner.enabled = false;
                JobScene.Set(spawner, "carPrefabs", new[] { bus });
                JobScene.Set(spawner, "laneStart", start);
                JobScene.Set(spawner, "laneEnd", end);
                // Equal minimum and maximum intervals make every gap between cars exactly 0.5
                // seconds.
                JobScene.Set(spawner, "minInterval", 0.5f);
                JobScene.Set(spawner, "maxInterval", 0.5f);
                exterior = go.AddComponent<BrainControlledModule_GarageExterior>();
                JobScene.Set(exterior, "carSpawners", new[] { spawner });
            });

            exterior.CarSpawnerEnabled(Effect(exterior, () => { }), true);
            EngineLoop.RunSeconds(1.5f);

            // Within 1.5 seconds the target is expected to be hit once, for 100 damage, with the
            // vehicle script as the instigator.
            Assert.Equal(new[] { 100f }, hits);
            Assert.True(PlayerPrefs.HasKey("RickAndMortySimAchievement-0"));
            Assert.Equal(Color.yellow, GameObject.Find("Bus(Clone)").GetComponent<Renderer>().materials[1].color);
        }

        [Fact]
        public void TheVisorHidesItsHandlesWhenAttachedAndGoesWhenDetachedAndTheGarageStartIsRaised()
        {
            WorldItemData garageData = Asset<WorldItemData>("Garage");
            // Events records the world events raised for the garage's data while the garage is
            // built and one frame runs; exactly one, ACTIVATED, is expected.
            List<string> events = Events(garageData, () =>
            {
                Build("RicksGarage", Vector3.zero, go =>
                {
                    JobScene.Set(go.AddComponent<WorldItem>(), "data", garageData);
                    JobScene.Set(go.AddComponent<RicksGarageManager>(), "worldItem", go.GetComponent<WorldItem>());
                });
                EngineLoop.RunFrames(1);
            });
            Assert.Equal(new[] { "ACTIVATED" }, events);
            AttachablePoint mount = new GameObject("VisorMount").AddComponent<AttachablePoint>();
            GameObject handles = new GameObject("Handles");
            GameObject visor = Item("Visor", Vector3.zero, null, go =>
            {
                // The handles become a child of the visor and serve as the collider root the
                // controller hides while the visor is attached.
                handles.transform.SetParent(go.transform, false);
                VisorController controller = go.AddComponent<VisorController>();
                JobScene.Set(controller, "attachableItem", go.AddComponent<AttachableItem>());
                JobScene.Set(controller, "interactableColliderRoot", handles);
            });

            visor.GetComponent<AttachableItem>().AttachTo(mount);
            Assert.False(handles.activeSelf);
            visor.GetComponent<AttachableItem>().Detach();
            EngineLoop.RunFrames(1);

            // A destroyed Unity object compares as false, so this checks that the visor itself is
            // gone one frame after being detached.
            Assert.False(visor);
        }
    }
}
