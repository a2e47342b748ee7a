/*
 * Builds two laser weapons from bare GameObjects and drives them through the rig's debug hand
 * input. One is a charged gun, held by one hand and fired by pulling a cord handle with the other;
 * the other is a pistol that keeps firing while it is held. Build creates the rig, an inactive
 * Prefabs root for the beam templates, and two listeners that record non-plain log messages and
 * the verb of every world event. BuildRickGun and BuildPistol call Build, set each component's
 * private fields by name and then activate the gun. Targets are heavy, free bodies that record the
 * instigator of each hit, so a test can check both the beam type and the push it gives.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J36_LaserGunsTests : GameTest
    {
        MasterHMDAndInputController rig;
        Transform prefabs;
        /// <summary>
        /// Each clip has 4410 samples at 44100 Hz, which is one tenth of a second.
        /// </summary>
        AudioClip fireClip = AudioClip.Create("Fire", 4410, 1, 44100, false);
        AudioClip impactClip = AudioClip.Create("Impact", 4410, 1, 44100, false);
        /// <summary>
        /// A blank data asset used as the gun's identity, and later as the pistol target's harmless
        /// data.
        /// </summary>
        WorldItemData gunData = ScriptableObject.CreateInstance<WorldItemData>();
        /// <summary>
        /// Only the verb of each world event is kept.
        /// </summary>
        List<string> events = new List<string>();
        List<string> errs = new List<string>();

        // The charged gun, held in the right hand, with its cord handle where the left hand is.
        LaserGunController rickGun;
        AttachablePoint barrelPoint;
        GameObject muzzleFlash;

        // The automatic pistol.
        RicksLaserPistolController pistol;
        GameObject flag;

        void Build()
        {
            rig = FirstScene.Create();
            prefabs = new GameObject("Prefabs").transform;
            // Beam templates under this inactive root stay asleep; only the copies that the guns
            // create run.
            prefabs.gameObject.SetActive(false);
            Application.logMessageReceived += (text, stack, type) => { if (type != LogType.Log) errs.Add(text + stack); };
            WorldEventsManager.Instance.OnEventOccurred += (item, verb, other, amount) => events.Add(verb);
        }

        void BuildRickGun()
        {
            Build();
            Vector3 right = rig.Hands[1].transform.position;
            GameObject gun = Body("RickGun", null, right, 0.1f);
            // The gun is kept inactive while it is wired, and it is activated at the end of
            // BuildRickGun.
            gun.SetActive(false);
            // The model faces backwards, so the muzzle points along -forward.
            gun.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            JobScene.Set(gun.AddComponent<WorldItem>(), "data", gunData);
            PickupableItem pickup = gun.AddComponent<PickupableItem>();
            // With the gun turned 180° about y, a local z of -0.1 places the fire point 0.1 m
            // along world +z. The point's own 180° turn adds to the gun's to give 360°, so it
            // faces world +z, toward the targets.
            Transform firePoint = Child(gun.transform, "FirePoint").transform;
            firePoint.localPosition = new Vector3(0f, 0f, -0.1f);
            firePoint.localRotation = Quaternion.Euler(0f, 180f, 0f);
            // Local +0.3 z puts the barrel point 0.3 m behind the gun in world space. The pull
            // component requires something attached here.
            barrelPoint = Child(gun.transform, "BarrelPoint").AddComponent<AttachablePoint>();
            barrelPoint.transform.localPosition = new Vector3(0f, 0f, 0.3f);

            PullCordController cord = Child(gun.transform, "Cord").AddComponent<PullCordController>();
            Transform rest = Child(cord.transform, "Rest").transform;
            // The cord's rest point is where the left hand starts, so grabbing with that hand
            // takes the handle.
            rest.position = rig.Hands[0].transform.position;
            GameObject handle = Body("Handle", gun.transform, rest.position, 0.05f);
            GrabbableItem handleGrab = handle.AddComponent<GrabbableItem>();
            // The cord is given an empty collider list; the handle's own collider is given to the
            // pull component below.
            JobScene.Set(cord, "pullCordColliders", new Collider[0]);
            JobScene.Set(cord, "pullCordGrabbable", handleGrab);
            JobScene.Set(cord, "stringRenderer", cord.gameObject.AddComponent<LineRenderer>());
            JobScene.Set(cord, "stringBaseTransform", rest);
            JobScene.Set(cord, "stringHandleTransform", handle.transform);
            JobScene.Set(cord, "lockedPositionTransform", rest);

            RickGunPullCord pull = gun.AddComponent<RickGunPullCord>();
            rickGun = gun.AddComponent<LaserGunController>();
            InteractableColliderPointer pointer = handle.AddComponent<InteractableColliderPointer>();
            pointer.SetGrabbableItem(handleGrab);
            JobScene.Set(pull, "pullCord", cord);
            JobScene.Set(pull, "pullCordInteractableCollider", handle.GetComponent<Collider>());
            JobScene.Set(pull, "pullcordInteractablePointer", pointer);
            JobScene.Set(pull, "gun", rickGun);
            // In the second test, a full charge with nothing on this point fires nothing.
            JobScene.Set(pull, "mustBeAttached", barrelPoint);
            JobScene.Set(pull, "FirePoint", firePoint);
            JobScene.Set(pull, "grabbable", pickup);
            // Each particle field is set from a child of the same name.
            foreach (string name in new[] { "Sparks", "SparkBurst", "Charge", "ChargeBurst", "ChargeFizz", "CoolDown" })
            {
                JobScene.Set(pull, name, Particles(gun.transform, name));
            }
            ((ParticleSystem)JobScene.Get(pull, "Charge")).gameObject.AddComponent<RotateAtSpeed>();
            JobScene.Set(pull, "Orient", Child(gun.transform, "Orient").transform);
            JobScene.Set(pull, "GunGlow", new Material((Shader)null));
            JobScene.Set(pull, "audioSourceHelper", Audio(gun.transform, "ChargeAudio"));
            JobScene.Set(pull, "sparksAudioSourceHelper", Audio(gun.transform, "SparksAudio"));
            JobScene.Set(pull, "fullyChargedLoopHelper", Audio(gun.transform, "LoopAudio"));

            muzzleFlash = Particles(gun.transform, "MuzzleFlash").gameObject;
            // The controller fires from the same rotated point as the pull component.
            JobScene.Set(rickGun, "FireFromPoint", firePoint);
            JobScene.Set(rickGun, "muzzleFlashParticle", muzzleFlash);
            JobScene.Set(rickGun, "beamPrefab", RickBeamPrefab());
            JobScene.Set(rickGun, "barrelKick", gun.AddComponent<Animator>());
            JobScene.Set(rickGun, "fireClips", new[] { fireClip });
            JobScene.Set(rickGun, "lorvevelAudioSource", Audio(gun.transform, "GunAudio"));
            JobScene.Set(rickGun, "colliders", new[] { gun.GetComponent<Collider>() });
            gun.SetActive(true);
        }

        GameObject RickBeamPrefab()
        {
            // The beam template is created under the inactive Prefabs root.
            GameObject beam = Child(prefabs, "RickBeam");
            // The impact sound sits on the beam, ahead of the controller that hides the beam as it wakes.
            AudioSourceHelper audio = beam.AddComponent<AudioSourceHelper>();
            RickGunLaserBeamController controller = beam.AddComponent<RickGunLaserBeamController>();
            JobScene.Set(controller, "hitParticle", Particles(beam.transform, "Hit"));
            JobScene.Set(controller, "mainParticle", Particles(beam.transform, "Main"));
            JobScene.Set(controller, "lorvevelAudioSource", audio);
            JobScene.Set(controller, "impactlist", new[] { impactClip });
            // Each fired beam is given a duration of one second.
            JobScene.Set(controller, "duration", 1f);
            return beam;
        }

        void BuildPistol()
        {
            Build();
            // The pistol is put where the right hand is, so grabbing with that hand takes it.
            GameObject gun = Body("Pistol", null, rig.Hands[1].transform.position, 0.1f);
            gun.SetActive(false);
            PickupableItem pickup = gun.AddComponent<PickupableItem>();
            ProjectileGunController projectile = gun.AddComponent<ProjectileGunController>();
            pistol = gun.AddComponent<RicksLaserPistolController>();
            Transform firePoint = Child(gun.transform, "FirePoint").transform;
            // There is no rotation here, so local +0.1 z is world +z, toward the targets.
            firePoint.localPosition = new Vector3(0f, 0f, 0.1f);
            AudioSourceHelper audio = Audio(gun.transform, "PistolAudio");
            JobScene.Set(projectile, "beamPrefab", PistolBeamPrefab());
            JobScene.Set(projectile, "fireFromPoint", firePoint);
            JobScene.Set(projectile, "muzzleFlash", Particles(gun.transform, "MuzzleFlash"));
            JobScene.Set(projectile, "colliders", new[] { gun.GetComponent<Collider>() });
            JobScene.Set(projectile, "lorvevelAudioSource", audio);
            JobScene.Set(projectile, "fireClips", new[] { fireClip });
            // The joke clip's name is Bang, and the joke-gun test identifies it by that name.
            JobScene.Set(projectile, "jokeShotClip", AudioClip.Create("Bang", 4410, 1, 44100, false));
            flag = Child(gun.transform, "Flag");
            JobScene.Set(pistol, "grabbableItem", pickup);
            JobScene.Set(pistol, "lorvevelAudioSource", audio);
            JobScene.Set(pistol, "gun", projectile);
            JobScene.Set(pistol, "flag", flag);
            JobScene.Set(pistol, "flagRenderer", flag.AddComponent<MeshRenderer>());
            flag.GetComponent<MeshRenderer>().material = new Material((Shader)null);
            // A mask of all ones covers every layer.
            JobScene.Set(pistol, "safetyLayerMask", (LayerMask)(~0));
            JobScene.Set(pistol, "firePoint", firePoint);
            gun.SetActive(true);
            // Two frames let the pistol start before a test grabs it.
            EngineLoop.RunFrames(2);
        }

        LaserPistolBeamController PistolBeamPrefab()
        {
            // Returns the controller rather than the object, because the pistol's beamPrefab field
            // holds the controller.
            GameObject beam = Child(prefabs, "PistolBeam");
            Rigidbody body = beam.AddComponent<Rigidbody>();
            body.useGravity = false;
            SphereCollider collider = beam.AddComponent<SphereCollider>();
            // A small trigger sphere on a gravity-free body lets the beam report what it touches.
            collider.isTrigger = true;
            collider.radius = 0.02f;
            AudioSourceHelper audio = beam.AddComponent<AudioSourceHelper>();
            LaserPistolBeamController controller = beam.AddComponent<LaserPistolBeamController>();
            JobScene.Set(controller, "hitParticle", Particles(beam.transform, "Hit"));
            JobScene.Set(controller, "travelParticle", Particles(beam.transform, "Travel"));
            JobScene.Set(controller, "mesh", beam.AddComponent<MeshRenderer>());
            JobScene.Set(controller, "laserCollider", collider);
            JobScene.Set(controller, "body", body);
            JobScene.Set(controller, "lorvevelAudioSource", audio);
            JobScene.Set(controller, "back", beam.transform);
            JobScene.Set(controller, "impactlist", new[] { impactClip });
            return controller;
        }

        // A free body straight ahead of the gun that counts the hits it takes.
        HurtTarget Target(Vector3 position, List<DamageInstigator> hits)
        {
            GameObject target = Body("Alien", null, position, 0.5f);
            target.GetComponent<Rigidbody>().isKinematic = false;
            target.GetComponent<Rigidbody>().useGravity = false;
            target.GetComponent<Rigidbody>().mass = 100f;
            HurtTarget hurt = target.AddComponent<HurtTarget>();
            hurt.OnTargetHit += (damage, point, by) => hits.Add(by);
            return hurt;
        }

        /// <summary>
        /// Creates a kinematic body with a cube collider of the given edge. The position is set in
        /// world space after parenting.
        /// </summary>
        static GameObject Body(string name, Transform parent, Vector3 position, float size)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<BoxCollider>().size = Vector3.one * size;
            return go;
        }

        static ParticleSystem Particles(Transform parent, string name)
        {
            ParticleSystem ps = Child(parent, name).AddComponent<ParticleSystem>();
            // Turning playOnAwake off means a system plays only when code starts it, so isPlaying
            // shows that code did so.
            ps.playOnAwake = false;
            return ps;
        }

        static AudioSourceHelper Audio(Transform parent, string name)
        {
            return Child(parent, name).AddComponent<AudioSourceHelper>();
        }

        static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Sets the hand's debug grab input and runs two frames so the change is read.
        /// </summary>
        void Grab(int hand, bool grabbing)
        {
            rig.Hands[hand].GetComponent<Debug_TrackedInputController>().isGrabbing = grabbing;
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void PullingTheCordChargesTheGunAndLettingGoFiresABeam()
        {
            BuildRickGun();
            // The barrel is attached to the barrel point before the charge.
            GameObject barrel = Body("Barrel", null, Vector3.zero, 0.1f);
            barrel.AddComponent<AttachableItem>().AttachTo(barrelPoint);
            List<DamageInstigator> hits = new List<DamageInstigator>();
            HurtTarget alien = Target(rickGun.transform.position + new Vector3(0f, 0f, 3f), hits);
            // The sign stands between the gun and the alien, and the beam still hits the alien.
            // The test expects a POINTED_AT event.
            GameObject sign = Body("Sign", null, rickGun.transform.position + new Vector3(0f, 0f, 1.5f), 0.3f);
            sign.layer = 19;
            sign.AddComponent<WorldItem>();
            EngineLoop.RunFrames(2);

            // The right hand takes the gun, the left takes the handle and pulls it 0.3 m to -x. A
            // 2.5 s hold lands no hit, and letting go fires.
            Grab(1, true);
            Grab(0, true);
            rig.Hands[0].transform.position += new Vector3(-0.3f, 0f, 0f);
            EngineLoop.RunSeconds(2.5f);
            Assert.Empty(hits);
            Grab(0, false);

            Assert.Single(hits);
            Assert.IsType<RickGunLaserBeamController>(hits[0]);
            // The beam pushes the free target along +z, the firing direction.
            Assert.True(alien.GetComponent<Rigidbody>().velocity.z > 0f);
            Assert.True(muzzleFlash.activeSelf);
            Assert.Same(fireClip, ((AudioSourceHelper)JobScene.Get(rickGun, "lorvevelAudioSource")).Clip);
            Assert.True(rickGun.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("HandBlasterBarrel"));
            Assert.Contains("POINTED_AT", events);
            Assert.True(errs.Count == 0, string.Join("\n", errs));
        }

        [Fact]
        public void WithoutTheBarrelOrBeforeFullChargeLettingGoFiresNothing()
        {
            BuildRickGun();
            List<DamageInstigator> hits = new List<DamageInstigator>();
            Target(rickGun.transform.position + new Vector3(0f, 0f, 3f), hits);
            Grab(1, true);
            Grab(0, true);
            rig.Hands[0].transform.position += new Vector3(-0.3f, 0f, 0f);
            EngineLoop.RunSeconds(2.5f);
            Grab(0, false);
            Assert.Empty(hits);

            Body("Barrel", null, Vector3.zero, 0.1f).AddComponent<AttachableItem>().AttachTo(barrelPoint);
            // The left hand returns to the rest point before it grabs again.
            rig.Hands[0].transform.position += new Vector3(0.3f, 0f, 0f);
            Grab(0, true);
            rig.Hands[0].transform.position += new Vector3(-0.3f, 0f, 0f);
            EngineLoop.RunSeconds(1f);
            Grab(0, false);
            EngineLoop.RunSeconds(1f);
            Assert.Empty(hits);
        }

        [Fact]
        public void HoldingThePistolFiresBeamsAtItsRateThatHitAndPushTheTarget()
        {
            BuildPistol();
            List<DamageInstigator> hits = new List<DamageInstigator>();
            HurtTarget alien = Target(pistol.transform.position + new Vector3(0f, 0f, 1f), hits);
            int shots = 0;
            // OnShoot counts fired beams separately from the hits the target records.
            pistol.OnShoot += (gun, beam) => shots++;

            Grab(1, true);
            // A 1.8 s hold gives two shots, and each one hits the target 1 m ahead.
            EngineLoop.RunSeconds(1.8f);

            Assert.Equal(2, shots);
            Assert.Equal(2, hits.Count);
            Assert.IsType<LaserPistolBeamController>(hits[0]);
            Assert.True(alien.GetComponent<Rigidbody>().velocity.z > 0f);
            // The impact clip plays on the audio helper of the beam that hit.
            Assert.Same(impactClip, hits[0].GetComponent<AudioSourceHelper>().Clip);

            // Letting go stops the fire; a grab shorter than the half-second charge never starts it.
            Grab(1, false);
            EngineLoop.RunSeconds(1f);
            Grab(1, true);
            EngineLoop.RunSeconds(0.3f);
            Grab(1, false);
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal(2, shots);
        }

        [Fact]
        public void ThePistolWillNotFireWhileAimedAtASafetyTarget()
        {
            WorldItemData pet = ScriptableObject.CreateInstance<WorldItemData>();
            BuildPistol();
            // This pistol takes a list of safety targets.
            JobScene.Set(pistol, "safetyTargets", new List<WorldItemData> { pet });
            List<DamageInstigator> hits = new List<DamageInstigator>();
            HurtTarget alien = Target(pistol.transform.position + new Vector3(0f, 0f, 1f), hits);
            // The target's gaze data marks it as a safety target.
            GazeTargetController gaze = alien.gameObject.AddComponent<GazeTargetController>();
            JobScene.Set(gaze, "worldItemData", pet);
            int shots = 0;
            pistol.OnShoot += (gun, beam) => shots++;

            // Held for 2 s while aimed at the safety target, the pistol fires nothing.
            Grab(1, true);
            EngineLoop.RunSeconds(2f);
            Assert.Equal(0, shots);
            Assert.Empty(hits);

            // Changing the target's data lets the held pistol fire within 0.8 s.
            JobScene.Set(gaze, "worldItemData", gunData);
            EngineLoop.RunSeconds(0.8f);
            Assert.Equal(1, shots);
            Assert.Single(hits);
        }

        [Fact]
        public void BeamsRippleForceFieldsAndBreakShatterableItems()
        {
            BuildPistol();
            // The force field is a 0.5 m trigger 1 m ahead. The vase stands 2 m ahead, directly
            // behind it.
            GameObject field = Body("ForceField", null, pistol.transform.position + new Vector3(0f, 0f, 1f), 0.5f);
            field.GetComponent<Collider>().isTrigger = true;
            ForceFieldController forceField = field.AddComponent<ForceFieldController>();
            JobScene.Set(forceField, "impactParticles", Particles(field.transform, "Ripple"));
            JobScene.Set(forceField, "impactClips", new[] { impactClip });
            GameObject vase = Body("Vase", null, pistol.transform.position + new Vector3(0f, 0f, 2f), 0.3f);
            vase.AddComponent<PickupableItem>();
            vase.AddComponent<ShatterOnCollision>();

            // After 1.4 s of firing, the field is playing its ripple and the vase behind it is
            // still intact.
            Grab(1, true);
            EngineLoop.RunSeconds(1.4f);
            Assert.True(((ParticleSystem)JobScene.Get(forceField, "impactParticles")).isPlaying);
            Assert.True(vase);

            // With the field gone, the next beams reach the vase and shatter it within 0.8 s.
            Object.Destroy(field);
            EngineLoop.RunSeconds(0.8f);
            Assert.False(vase);
        }

        [Fact]
        public void AJokeGunBangsOnceAndShowsItsFlagInsteadOfShooting()
        {
            BuildPistol();
            List<DamageInstigator> hits = new List<DamageInstigator>();
            Target(pistol.transform.position + new Vector3(0f, 0f, 1f), hits);
            Texture2D picture = new Texture2D(2, 2);
            // Initializing the pistol as a joke gun with a 2×2 texture is expected to put that
            // texture on the flag's material.
            pistol.InitJokeGun(picture);
            AudioSourceHelper audio = (AudioSourceHelper)JobScene.Get(pistol, "lorvevelAudioSource");

            Grab(1, true);
            // The bang plays as soon as the grab registers, while the flag is still hidden. The
            // flag appears within 2 s.
            Assert.Equal("Bang", audio.Clip.name);
            Assert.False(flag.activeSelf);
            EngineLoop.RunSeconds(2f);
            Assert.True(flag.activeSelf);
            Assert.Same(picture, flag.GetComponent<MeshRenderer>().material.mainTexture);

            Grab(1, false);
            // The clip is reset so that a second bang or shot would replace it. After another 2 s
            // hold it is unchanged, and no hit has landed.
            audio.Clip = fireClip;
            Grab(1, true);
            EngineLoop.RunSeconds(2f);
            Assert.Same(fireClip, audio.Clip);
            Assert.Empty(hits);
        }
    }
}
