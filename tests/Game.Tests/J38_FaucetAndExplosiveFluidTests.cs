/*
 * Builds small Unity scenes and steps them frame by frame to check a sink and a can of explosive
 * fluid. BuildFaucet wires one sink whose two hinged handles drive a FaucetController, which
 * switches the tap on and off, sets its flow and audio, and drains the basin. Turn moves the
 * tracked right hand to grab and rotate a handle. The explosive tests pour from a Can either into
 * a Bowl whose data it accepts or onto the floor, then read the explosion's particle system to see
 * where and when the fluid popped. Every test starts with BuildWorld, which creates the rig, the
 * warning log and the impact particle manager.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J38_FaucetAndExplosiveFluidTests : GameTest
    {
        MasterHMDAndInputController rig;
        Transform prefabs;
        /// <summary>
        /// Holds the text of every log message whose type is not Log, so a test can assert that a
        /// run raised no warnings or errors.
        /// </summary>
        List<string> warnings = new List<string>();
        WorldItemData water = ScriptableObject.CreateInstance<WorldItemData>();
        /// <summary>
        /// Separate clip instances, so assertions can tell by reference which sound a source holds
        /// or plays.
        /// </summary>
        AudioClip handleClip = Clip("Squeak"), offClip = Clip("Clunk"), drainLoop = Clip("Gurgle"), drainEnd = Clip("Glug");

        FaucetController faucet;
        GrabbableHinge hotHinge, coldHinge;
        GravityDispensingItem tap;
        AudioSourceHelper waterAudio, drainAudio;
        FluidContainerController basin;
        ParticleCollectionZone basinZone;

        static AudioClip Clip(string name)
        {
            // 44100 samples at 44100 Hz on one channel make each clip one second long.
            return AudioClip.Create(name, 44100, 1, 44100, false);
        }

        void BuildWorld()
        {
            rig = FirstScene.Create();
            // Warnings, errors, assertions and exceptions all land in warnings; plain Debug.Log
            // output is ignored.
            Application.logMessageReceived += (text, stack, type) => { if (type != LogType.Log) warnings.Add(text); };
            // Created once per world because the explosive tests change it: one shrinks its pool
            // and another destroys it.
            new GameObject("FluidImpactParticleManager").AddComponent<FluidImpactParticleManager>();
            prefabs = new GameObject("Prefabs").transform;
            // Inactive, so anything parented under it, such as the explosion template, stays
            // dormant.
            prefabs.gameObject.SetActive(false);
            GameObject floor = new GameObject("Floor");
            // The floor's top face is at y = 0.05, half its 0.1 height, which is where fluid that
            // misses the bowl is expected to explode.
            floor.AddComponent<BoxCollider>().size = new Vector3(10f, 0.1f, 10f);
        }

        // A sink: two handles turning about z, the tap above the basin, and the basin's drain.
        void BuildFaucet(bool dual = false)
        {
            BuildWorld();
            GameObject sink = new GameObject("Sink");
            // Kept inactive while components are added and wired, so their Awake and OnEnable run
            // only on SetActive(true) below, after every field is set.
            sink.SetActive(false);
            hotHinge = Hinge(sink.transform, new Vector3(-0.25f, 1.2f, 1f), dual);
            coldHinge = Hinge(sink.transform, new Vector3(0.25f, 1.2f, 1f), dual);
            GameObject spout = Child(sink.transform, "Tap");
            spout.transform.position = new Vector3(0f, 1.4f, 1.2f);
            tap = spout.AddComponent<GravityDispensingItem>();
            JobScene.Set(tap, "fluidToDispense", water);
            // This is the full flow. In the first test one fully open handle yields half of it,
            // 150 mL/s, and both handles yield all 300.
            JobScene.Set(tap, "dispenseQuantityMLPerSecond", 300f);
            JobScene.Set(tap, "pourAngle", 0f);
            JobScene.Set(tap, "particleEffect", Stream(spout.transform));
            GameObject basinObject = Child(sink.transform, "Basin");
            basinObject.transform.position = new Vector3(0f, 0.9f, 1.2f);
            // The basin is 0.4 by 0.1 by 0.4 at y 0.9, half a metre under the tap, so the stream
            // falls into it.
            basinObject.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.1f, 0.4f);
            basinZone = basinObject.AddComponent<ParticleCollectionZone>();
            basinObject.AddComponent<ParticleImpactZone>();
            basin = basinObject.AddComponent<FluidContainerController>();
            JobScene.Set(basin, "particleCollectionZone", basinZone);

            faucet = sink.AddComponent<FaucetController>();
            waterAudio = Child(sink.transform, "WaterAudio").AddComponent<AudioSourceHelper>();
            drainAudio = Child(sink.transform, "DrainAudio").AddComponent<AudioSourceHelper>();
            JobScene.Set(faucet, "waterHinges", new[] { hotHinge, coldHinge });
            JobScene.Set(faucet, "dualDirectional", dual);
            JobScene.Set(faucet, "waterDispenser", tap);
            JobScene.Set(faucet, "waterLorvevelAudioSource", waterAudio);
            JobScene.Set(faucet, "handleAudio", new[] { handleClip });
            JobScene.Set(faucet, "handlesShuttingOffSound", offClip);
            JobScene.Set(faucet, "fluidDrainingSoundSource", drainAudio);
            JobScene.Set(faucet, "fluidDrainingLoop", drainLoop);
            JobScene.Set(faucet, "fluidDrainingFinish", drainEnd);
            JobScene.Set(faucet, "particleCollectionZone", basinZone);
            JobScene.Set(faucet, "fluidContainer", basin);
            JobScene.Set(faucet, "fluidDrainSpot", basinObject.transform);
            sink.SetActive(true);
            // Two frames let the newly active components run Start and a first Update before any
            // handle is touched.
            EngineLoop.RunFrames(2);
        }

        // A handle closed at its upper end (90 degrees); turned down to 0 it is fully open. A dual one rests
        // unlocked in the middle of -90 to 90 degrees.
        static GrabbableHinge Hinge(Transform parent, Vector3 position, bool dual)
        {
            GameObject handle = Child(parent, "Handle");
            handle.transform.position = position;
            handle.AddComponent<Rigidbody>().isKinematic = true;
            handle.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            handle.AddComponent<GrabbableItem>();
            GrabbableHinge hinge = handle.AddComponent<GrabbableHinge>();
            // Plain handles lock at the upper end and span 0 upward. Dual handles start unlocked
            // and span from -90, so their closed rest point is the middle.
            JobScene.Set(hinge, "axis", IndirectGrabbableController.AxisTypes.Z);
            JobScene.Set(hinge, "initialLock", dual ? LimitedIndirectGrabbableController.LockingPosition.None : LimitedIndirectGrabbableController.LockingPosition.Upper);
            JobScene.Set(hinge, "lowerAngle", dual ? -90f : 0f);
            return hinge;
        }

        static ParticleSystem Stream(Transform parent)
        {
            ParticleSystem stream = Child(parent, "Stream").AddComponent<ParticleSystem>();
            // The stream waits for the dispenser to start it, and gravityModifier 1 makes its
            // particles fall under full gravity toward whatever is below.
            stream.playOnAwake = false;
            stream.gravityModifier = 1f;
            return stream;
        }

        static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        static bool Playing(AudioClip clip)
        {
            // True when any AudioSourceHelper in the scene is playing this exact clip instance,
            // whichever source that is.
            return Object.FindObjectsOfType<AudioSourceHelper>().Any(a => a.Clip == clip && a.IsPlaying);
        }

        // The right hand takes the handle and turns it about its axis from one angle to another.
        void Turn(GrabbableHinge hinge, float from, float to)
        {
            Transform hand = rig.Hands[1].transform;
            Debug_TrackedInputController input = hand.GetComponent<Debug_TrackedInputController>();
            // The hand sits 0.08 m from the hinge along x rotated about z by the start angle, so
            // its position stands for the handle angle. Three frames pass before grabbing so it
            // registers at the handle.
            hand.position = hinge.transform.position + Quaternion.Euler(0f, 0f, from) * new Vector3(0.08f, 0f, 0f);
            EngineLoop.RunFrames(3);
            input.isGrabbing = true;
            EngineLoop.RunFrames(2);
            // Ten equal steps, one per frame. From 90 to 0 the hand passes 81, 72 and so on down
            // to 0, so the hinge follows in small increments.
            for (int i = 1; i <= 10; i++)
            {
                hand.position = hinge.transform.position + Quaternion.Euler(0f, 0f, Mathf.Lerp(from, to, i / 10f)) * new Vector3(0.08f, 0f, 0f);
                EngineLoop.RunFrames(1);
            }
            // After release the hand is parked at the origin, away from the handle, so later
            // frames do not involve it.
            input.isGrabbing = false;
            EngineLoop.RunFrames(2);
            hand.position = Vector3.zero;
        }

        [Fact]
        public void OpeningBothHandlesRunsTheTapIntoTheBasinWhichDrains()
        {
            BuildFaucet();
            Turn(hotHinge, 90f, 0f);
            // Angle 0 is the lower limit, which normalizes to 0 and is fully open for these
            // handles.
            Assert.Equal(0f, hotHinge.NormalizedAxisValue);
            Assert.True(tap.enabled);
            Assert.True(Playing(handleClip));
            EngineLoop.RunFrames(2);
            // With one handle open the tap gives half of the 300 mL/s set on it.
            Assert.Equal(150f, tap.DispenseQuantityMLPerSecond, 3);

            Turn(coldHinge, 90f, 0f);
            // During one second at 300 mL/s the stream still has to fall and the drain is already
            // running, so the basin is expected to hold 120 to 240 mL, not the full 300.
            EngineLoop.RunSeconds(1f);
            Assert.Equal(300f, tap.DispenseQuantityMLPerSecond, 3);
            Assert.True(tap.IsDispensing);
            Assert.Equal(1.1f, waterAudio.Pitch, 3);
            Assert.InRange(basin.FluidFullPercent * basin.TotalContainerVolume, 120f, 240f);
            Assert.Same(drainLoop, drainAudio.Clip);
            Assert.True(drainAudio.Loop);

            Turn(hotHinge, 0f, 90f);
            Turn(coldHinge, 0f, 90f);
            Assert.False(tap.enabled);
            Assert.True(Playing(offClip));
            // With the tap off, four seconds let the basin empty and the drain sound switch from
            // the looping gurgle to the one-shot end clip.
            EngineLoop.RunSeconds(4f);
            Assert.Equal(0f, basin.FluidFullPercent);
            Assert.Same(drainEnd, drainAudio.Clip);
            Assert.False(drainAudio.Loop);
            Assert.True(warnings.Count == 0, string.Join("\n", warnings));
        }

        [Fact]
        public void UnmatchedHandleEventsAreClampedAndDoNoHarm()
        {
            BuildFaucet();
            // Raises the hinge's reset event twice with no open before it. The tap must stay off,
            // and one later open and close must still switch it on and then off.
            System.Action<GrabbableHinge> reset = (System.Action<GrabbableHinge>)JobScene.Get(hotHinge, "OnHingeReset");
            reset(hotHinge);
            reset(hotHinge);
            Assert.False(tap.enabled);

            Turn(hotHinge, 90f, 0f);
            Assert.True(tap.enabled);
            Turn(hotHinge, 0f, 90f);
            Assert.False(tap.enabled);
        }

        [Fact]
        public void InDualModeEachHandleOpensBothWaysFromTheMiddle()
        {
            BuildFaucet(true);
            Assert.False(tap.enabled);

            // In dual mode the handle rests at 0, the middle of -90 to 90. Turning it to 45 puts
            // it three quarters along: (45 + 90) / 180 = 0.75.
            Turn(hotHinge, 0f, 45f);
            EngineLoop.RunFrames(1);
            Assert.Equal(0.75f, hotHinge.NormalizedAxisValue, 3);
            Assert.True(tap.enabled);
            // At this partial setting the expected flow is 37.5 mL/s and the pitch stays 1,
            // against 1.1 with both handles fully open.
            Assert.Equal(37.5f, tap.DispenseQuantityMLPerSecond, 3);
            Assert.Equal(1f, waterAudio.Pitch);
        }

        // A can of explosive fluid that is safe to pour only into the bowl.
        GravityDispensingExplosiveFluid Can(WorldItemData bowl)
        {
            GameObject can = new GameObject("ExplosiveCan");
            // Inactive while wired, as with the sink, so the component starts with every field
            // set.
            can.SetActive(false);
            Transform spout = Child(can.transform, "Spout").transform;
            // With the can turned 180 degrees about z, this offset points down, putting the tip at
            // y 0.9 when the can is at y 1.
            spout.localPosition = new Vector3(0f, 0.1f, 0f);
            GravityDispensingExplosiveFluid fluid = can.AddComponent<GravityDispensingExplosiveFluid>();
            // The template sits under the inactive Prefabs root. The can is given it as
            // pourMiniExplosionPrefab, and the tests read the instance the can keeps as
            // pourMiniExplosionPFX.
            GameObject explosion = Child(prefabs, "MiniExplosion");
            Child(explosion.transform, "Flash").AddComponent<ParticleSystem>().playOnAwake = false;
            JobScene.Set(fluid, "fluidToDispense", water);
            JobScene.Set(fluid, "dispenseQuantityMLPerSecond", 200f);
            JobScene.Set(fluid, "tipLocation", spout);
            JobScene.Set(fluid, "particleEffect", Stream(spout));
            JobScene.Set(fluid, "pourMiniExplosionPrefab", explosion);
            // Only fluid landing in a container whose WorldItem data is this bowl's counts as
            // safely poured.
            JobScene.Set(fluid, "acceptableContainersToPourInto", new[] { bowl });
            can.SetActive(true);
            return fluid;
        }

        ParticleCollectionZone Bowl(WorldItemData data)
        {
            GameObject bowl = new GameObject("Bowl");
            // The bowl's top is at y 0.6, straight below a can held at (1, 1, 0).
            bowl.transform.position = new Vector3(1f, 0.5f, 0f);
            bowl.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            JobScene.Set(bowl.AddComponent<WorldItem>(), "data", data);
            ParticleCollectionZone zone = bowl.AddComponent<ParticleCollectionZone>();
            bowl.AddComponent<ParticleImpactZone>();
            return zone;
        }

        static ParticleSystem Explosion(GravityDispensingExplosiveFluid can)
        {
            // Returns the first ParticleSystem under the can's explosion object, which is the
            // Flash child made in Can.
            return ((GameObject)JobScene.Get(can, "pourMiniExplosionPFX")).GetComponentInChildren<ParticleSystem>();
        }

        [Fact]
        public void ExplosiveFluidPopsWhereItLandsOutsideTheAcceptedContainers()
        {
            BuildWorld();
            WorldItemData bowlData = ScriptableObject.CreateInstance<WorldItemData>();
            ParticleCollectionZone bowl = Bowl(bowlData);
            GravityDispensingExplosiveFluid can = Can(bowlData);
            can.transform.position = new Vector3(1f, 1f, 0f);
            // Upside down at (1, 1, 0), the can pours into the bowl. At 200 mL/s for one second,
            // less the fall time, the bowl should hold 100 to 200 mL and nothing should explode.
            can.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            EngineLoop.RunSeconds(1f);
            Assert.InRange(bowl.GetTotalQuantity(), 100f, 200f);
            Assert.False(Explosion(can).isPlaying);

            // Over the floor the stream has not landed after 0.3 s and has exploded by 0.6 s, at
            // the floor's top face, y 0.05.
            can.transform.position = new Vector3(0f, 1f, 0f);
            EngineLoop.RunSeconds(0.3f);
            Assert.False(Explosion(can).isPlaying);
            EngineLoop.RunSeconds(0.3f);
            Assert.True(Explosion(can).isPlaying);
            Assert.Equal(0.05f, Explosion(can).transform.position.y, 3);

            // Turned upright, the fluid still falling pops on landing, then the pops die down.
            can.transform.rotation = Quaternion.identity;
            EngineLoop.RunSeconds(0.3f);
            Assert.True(Explosion(can).isPlaying);
            // About 0.6 s after the can is righted, no falling fluid is left to land and the
            // explosion has stopped.
            EngineLoop.RunSeconds(0.3f);
            Assert.False(Explosion(can).isPlaying);
        }

        [Fact]
        public void WithNoImpactRecordLeftTheFluidIsDroppedQuietly()
        {
            BuildWorld();
            // With only one pooled impact record, the bowl collects just 1 to 50 mL. The rest of
            // the fluid is dropped with no explosion and no logged warning.
            JobScene.Set(FluidImpactParticleManager.Instance, "poolLimit", 1);
            WorldItemData bowlData = ScriptableObject.CreateInstance<WorldItemData>();
            ParticleCollectionZone bowl = Bowl(bowlData);
            GravityDispensingExplosiveFluid can = Can(bowlData);
            can.transform.position = new Vector3(1f, 1f, 0f);
            can.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            EngineLoop.RunSeconds(1f);

            Assert.InRange(bowl.GetTotalQuantity(), 1f, 50f);
            Assert.False(Explosion(can).isPlaying);
            Assert.Empty(warnings);

            // Without a manager nothing is taken as poured into the bowl, so it all pops.
            Object.Destroy(FluidImpactParticleManager.Instance.gameObject);
            EngineLoop.RunSeconds(1f);
            Assert.True(Explosion(can).isPlaying);
        }
    }
}
