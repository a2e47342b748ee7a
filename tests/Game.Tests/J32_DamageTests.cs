/*
 * Drives damage-related components through the engine loop and checks what they do: grenades that
 * are thrown, passed between hands and caught again, props and limbs hit by weapons, the capture
 * box, kill zones, the hot planet's flames, hurt sounds from head hits and the beam hit effect.
 * Most tests call Start first, which builds the scene and keeps its rig. Hand moves the rig's
 * hands and toggles their grab. Objects are mostly built with Inactive, wired through SetAll
 * name/value pairs and only then activated, so Unity's Awake and OnEnable on the added components
 * run after the fields are filled. Time moves only through EngineLoop frames and seconds, so every
 * assertion sits between explicit waits.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J32_DamageTests : GameTest
    {
        /// <summary>
        /// Rig from the scene built by Start. Hand and the rig lookups only work in tests that call
        /// Start first.
        /// </summary>
        private MasterHMDAndInputController rig;

        /// <summary>
        /// Tests call this themselves. The five frames let the scene's components start before a
        /// test adds its own objects.
        /// </summary>
        private void Start()
        {
            rig = FirstScene.Create();
            EngineLoop.RunFrames(5);
        }

        /// <summary>
        /// The body is kinematic and has no gravity, so the grenade stays where it is put until a
        /// hand moves it. The delay is 2 s. useDelay chooses between a timed fuse and going off on
        /// the first hit, as the second test asserts.
        /// </summary>
        private Grenade MakeGrenade(bool useDelay, Vector3 at)
        {
            // This template stays in the scene. The tests look for an "Explosion(Clone)" copy of
            // it, not for the template itself.
            GameObject explosion = new GameObject("Explosion", typeof(ParticleSystem));
            GameObject go = Inactive("Grenade");
            go.transform.position = at;
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.08f;
            Grenade grenade = go.AddComponent<Grenade>();
            SetAll(grenade, "item", go.AddComponent<PickupableItem>(), "explosionParticle", explosion, "delay", 2f, "useDelay", useDelay,
                "lorvevelAudioSource", go.AddComponent<AudioSourceHelper>(), "grenadeArmingClip", Clip("Arming", 0.5f), "explosionClip", Clip("Boom", 1f),
                "mesh", go.AddComponent<MeshRenderer>());
            go.SetActive(true);
            return grenade;
        }

        /// <summary>
        /// Moves the hand first and runs two frames before changing the grab flag, so the new
        /// position is processed before the grab or release. Two more frames let that change take
        /// effect. A grab followed by a release at the same spot is how these tests throw.
        /// </summary>
        private void Hand(int index, Vector3 at, bool grab)
        {
            HandController hand = rig.Hands[index];
            hand.transform.position = at;
            EngineLoop.RunFrames(2);
            hand.GetDebugTrackedController().isGrabbing = grab;
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Has no gravity but is not kinematic, so blasts and hits can change its velocity. Tests
        /// use it as a target, as a thrown ball and as the cassette template.
        /// </summary>
        private static Rigidbody Crate(Vector3 at)
        {
            Rigidbody body = new GameObject("Crate", typeof(BoxCollider)).AddComponent<Rigidbody>();
            body.useGravity = false;
            body.transform.position = at;
            return body;
        }

        [Fact]
        public void AThrownGrenadeGoesOffOnItsTimerPushingBodiesAndKillingThePlayerInRange()
        {
            Start();
            Vector3 handAt = new Vector3(0.25f, 1.2f, 0.3f);
            Grenade grenade = MakeGrenade(true, handAt);
            Rigidbody crate = Crate(handAt + new Vector3(1f, 0f, 0f));
            GameObject enemy = new GameObject("TestEnemy", typeof(BoxCollider), typeof(TestEnemy));
            enemy.transform.position = handAt + new Vector3(-1f, 0f, 0f);
            List<string> errors = Logs(LogType.Error, LogType.Exception);
            // A grab and a release in place count as a throw, which arms the timed fuse.
            Hand(1, handAt, true);
            Hand(1, handAt, false);

            // At 1.5 s the 2 s delay has not run out, so the player is alive and the mesh still
            // shows.
            EngineLoop.RunSeconds(1.5f);
            Assert.False(DeathController.Instance.PlayerIsDead);
            Assert.True(grenade.GetComponent<MeshRenderer>().enabled);

            // By 2.5 s the grenade has gone off. The player in range is dead, the crate 1 m along
            // +x has been pushed along +x, and the enemy 1 m along -x is disabled. The mesh is
            // hidden and the explosion copy is playing.
            EngineLoop.RunSeconds(1f);
            Assert.True(DeathController.Instance.PlayerIsDead);
            Assert.True(crate.velocity.x > 0f);
            Assert.False(enemy.activeSelf);
            Assert.False(grenade.GetComponent<MeshRenderer>().enabled);
            Assert.True(GameObject.Find("Explosion(Clone)").GetComponent<ParticleSystem>().isPlaying);

            // Both objects are gone 6 s after the throw. The grenade == null check relies on
            // Unity's overloaded equality, where a destroyed component compares equal to null.
            EngineLoop.RunSeconds(3.5f);
            Assert.True(grenade == null);
            Assert.Null(GameObject.Find("Explosion(Clone)"));
            Assert.Empty(errors);
        }

        [Fact]
        public void AGrenadePassedBetweenHandsIsNotArmedAndAnUntimedOneGoesOffOnItsFirstHit()
        {
            Start();
            Vector3 handAt = new Vector3(0.25f, 1.2f, 5f);
            Grenade timed = MakeGrenade(true, handAt);
            // Hand 1 grabs and then hand 0 grabs with no release in between, which is a pass. A
            // pass must not arm the grenade, so the mesh still shows 3 s later, past the 2 s
            // delay.
            Hand(1, handAt, true);
            Hand(0, handAt, true);
            EngineLoop.RunSeconds(3f);
            Assert.True(timed.GetComponent<MeshRenderer>().enabled);

            Grenade untimed = MakeGrenade(false, handAt + new Vector3(0f, 0f, 5f));
            // The hand moves to the grenade open, then grabs and releases to throw it. With no
            // fuse, the grenade is still whole 3 s later.
            Hand(1, untimed.transform.position, false);
            Hand(1, untimed.transform.position, true);
            Hand(1, untimed.transform.position, false);
            EngineLoop.RunSeconds(3f);
            Assert.True(untimed.GetComponent<MeshRenderer>().enabled);
            // A wall collider placed on the grenade gives it its first hit, and within three
            // frames the mesh is hidden.
            new GameObject("Wall", typeof(BoxCollider)).transform.position = untimed.transform.position;
            EngineLoop.RunFrames(3);
            Assert.False(untimed.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void ATimedGrenadeCaughtAndThrownAgainGoesOffOnce()
        {
            Start();
            Vector3 handAt = new Vector3(0.25f, 1.2f, 5f);
            Grenade grenade = MakeGrenade(true, handAt);
            Hand(1, handAt, true);
            Hand(1, handAt, false);
            EngineLoop.RunSeconds(0.5f);
            // The grenade is caught and thrown again 0.5 s after the first throw. Both fuses would
            // run out before the 3 s mark, so finding exactly one explosion copy means the second
            // throw must not start another one.
            Hand(1, handAt, true);
            Hand(1, handAt, false);

            EngineLoop.RunSeconds(2.5f);
            Assert.Single(System.Array.FindAll(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Explosion(Clone)"));
            EngineLoop.RunSeconds(3.5f);
            Assert.True(grenade == null);
            Assert.Null(GameObject.Find("Explosion(Clone)"));
        }

        [Fact]
        public void WeaponHitsPlayTheHitAndBlastLimbsOff()
        {
            GameObject prop = Inactive("Prop");
            ParticleSystem sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
            Collider propCollider = prop.AddComponent<BoxCollider>();
            DamageableProp damageable = prop.AddComponent<DamageableProp>();
            SetAll(damageable, "_animator", prop.AddComponent<Animator>(), "_particleSystem", sparks, "disableCollidersOnHit", true,
                "colliders", new[] { propCollider });
            prop.SetActive(true);

            // A single hit puts the animator into "Hit" and starts the sparks. Because
            // disableCollidersOnHit is set, it also turns off the listed collider.
            damageable.Hit(1f, Vector3.zero);
            Assert.True(prop.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Hit"));
            Assert.True(sparks.isPlaying);
            Assert.False(propCollider.enabled);

            GameObject limb = Inactive("Arm");
            DestructableLimbController limbController = limb.AddComponent<DestructableLimbController>();
            Collider limbCollider = limb.AddComponent<BoxCollider>();
            SetAll(limbController, "jointRenderer", limb.AddComponent<SkinnedMeshRenderer>(), "removedJointFX", sparks, "colliders", new[] { limbCollider },
                "damageMultiplyer", 1.5f);
            DestructableLimbPointer pointer = limb.AddComponent<DestructableLimbPointer>();
            Set(pointer, "limbController", limbController);
            limb.SetActive(true);
            float blasted = 0f;
            limbController.OnJointBlastOff += (l, damage) => blasted = damage;

            // The pointer passes the hit on to its controller. With damageMultiplyer 1.5, a hit of
            // 20 reaches OnJointBlastOff as 30. The joint renderer and the colliders end up
            // disabled.
            pointer.Hit(20f, Vector3.zero, null);
            Assert.Equal(30f, blasted);
            Assert.False(limb.GetComponent<SkinnedMeshRenderer>().enabled);
            Assert.False(limbCollider.enabled);
        }

        [Fact]
        public void TheCaptureBoxBreaksOnAFastHitButNotFromLayer21BodiesOrInTheHand()
        {
            Start();
            GameObject ghost = new GameObject("Ghost");
            Rigidbody cassette = Crate(new Vector3(0f, -50f, 0f));
            cassette.name = "Cassette";
            GameObject go = Inactive("CaptureBox");
            go.transform.position = new Vector3(0f, 1f, 10f);
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.useGravity = false;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            DemonCaptureBoxController box = go.AddComponent<DemonCaptureBoxController>();
            SetAll(box, "grabbableItem", go.AddComponent<PickupableItem>(), "_rigidbody", body, "ghostPrefab", ghost, "cassettePrefab", cassette.gameObject);
            go.SetActive(true);
            // The box moves at 5 m/s from here on, fast enough to break on impact in the last
            // step.
            body.velocity = new Vector3(5f, 0f, 0f);

            // A kinematic body on layer 21 overlapping the moving box must leave it intact.
            Rigidbody shot = Crate(go.transform.position);
            shot.isKinematic = true;
            shot.gameObject.layer = 21;
            EngineLoop.RunFrames(3);
            Assert.True(box != null);

            // While the box is held in the hand, even a fast hit from an ordinary crate does not
            // break it.
            body.velocity = Vector3.zero;
            Hand(1, go.transform.position, true);
            body.velocity = new Vector3(5f, 0f, 0f);
            Crate(go.transform.position);
            EngineLoop.RunFrames(3);
            Assert.True(box != null);

            // Released and sent at 5 m/s toward a wall 0.2 m away, the box breaks. It is
            // destroyed, a ghost copy appears and the cassette copy is launched upward.
            Hand(1, go.transform.position, false);
            body.velocity = new Vector3(5f, 0f, 0f);
            new GameObject("Wall", typeof(BoxCollider)).transform.position = go.transform.position + new Vector3(0.2f, 0f, 0f);
            EngineLoop.RunFrames(5);
            Assert.True(box == null);
            Assert.NotNull(GameObject.Find("Ghost(Clone)"));
            Assert.True(GameObject.Find("Cassette(Clone)").GetComponent<Rigidbody>().velocity.y > 0f);
        }

        [Fact]
        public void OnlyTheHeadEnteringAKillZoneKillsThePlayer()
        {
            Start();
            GameObject go = Inactive("KillZone");
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            go.GetComponent<BoxCollider>().isTrigger = true;
            Set(go.AddComponent<KillPlayerOnZoneEnter>(), "bodyDetect", go.AddComponent<BodyPartDetectionZone>());
            // With the zone around a hand, the player stays alive. Only moving it onto the head
            // kills.
            go.transform.position = rig.Hands[0].transform.position;
            go.SetActive(true);
            EngineLoop.RunFrames(3);
            Assert.False(DeathController.Instance.PlayerIsDead);

            go.transform.position = rig.Head.transform.position;
            EngineLoop.RunFrames(3);
            Assert.True(DeathController.Instance.PlayerIsDead);
        }

        [Fact]
        public void TheHotPlanetSetsMeshesAlightWhileInsideAndLeavesFireFruitAlone()
        {
            Start();
            WorldItemData youseeksHead = Asset<WorldItemData>("YouseeksHead"), fireFruit = Asset<WorldItemData>("FireFruit");
            GameObject go = Inactive("HotPlanet");
            go.transform.position = new Vector3(0f, 0f, 20f);
            go.AddComponent<BoxCollider>().size = Vector3.one * 4f;
            go.GetComponent<BoxCollider>().isTrigger = true;
            HotPlanetFlameTriggerController planet = go.AddComponent<HotPlanetFlameTriggerController>();
            SetAll(planet, "highlightMaterial", Mat(), "youseeksHeadData", youseeksHead, "fireFruitData", fireFruit,
                "fireFxPrefab", new GameObject("Flames").AddComponent<ParticleSystem>());
            go.SetActive(true);
            List<string> warnings = Logs(LogType.Warning);

            // Creates the body at z 30, outside the 4 m trigger centred at z 20, adds a child mesh
            // and optional item data, and then moves it inside the trigger.
            Rigidbody Body(string name, WorldItemData data)
            {
                Rigidbody body = Crate(new Vector3(0f, 0f, 30f));
                body.name = name;
                GameObject part = new GameObject(name + "Mesh", typeof(MeshFilter), typeof(MeshRenderer));
                part.transform.SetParent(body.transform, false);
                part.GetComponent<MeshFilter>().sharedMesh = new Mesh();
                if (data != null)
                {
                    Item(body.gameObject, data);
                }
                body.transform.position = go.transform.position;
                return body;
            }

            // Three cases: a plain crate catches fire, the fire fruit is left alone, and a head
            // with no HeadController only logs a warning.
            Rigidbody crate = Body("Crate", null);
            Rigidbody fruit = Body("Fruit", fireFruit);
            Body("HeadWithoutController", youseeksHead);
            EngineLoop.RunFrames(3);

            ParticleSystem flames = crate.GetComponentInChildren<ParticleSystem>();
            Assert.True(flames.isPlaying);
            // The flames take their shape from the child's shared mesh.
            Assert.Same(crate.transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh, flames.shape.mesh);
            Assert.Null(fruit.GetComponentInChildren<ParticleSystem>());
            Assert.Contains("Found a YouseeksHead but was unable to find a HeadController??", warnings);

            // Moving the crate out to z 40 takes the flames off it. The same particle system is
            // parented back to the planet rather than destroyed.
            crate.transform.position = new Vector3(0f, 0f, 40f);
            EngineLoop.RunFrames(3);
            Assert.Null(crate.GetComponentInChildren<ParticleSystem>());
            Assert.Same(go.transform, flames.transform.parent);
        }

        [Fact]
        public void AHitOnTheHeadPlaysAMinorOrMajorHurtSoundBySpeed()
        {
            Start();
            GameObject head = Inactive("MortyHead");
            head.AddComponent<Rigidbody>().isKinematic = true;
            head.AddComponent<SphereCollider>();
            MouthController mouth = head.AddComponent<MouthController>();
            Set(mouth, "mouthAudioSource", head.AddComponent<AudioSourceHelper>());
            HurtSoundOnHit hurt = head.AddComponent<HurtSoundOnHit>();
            AudioClip ow = Clip("Ow", 1f), aargh = Clip("Aargh", 1f);
            SetAll(hurt, "mouthController", mouth, "minorHitClips", new[] { ow }, "majorHitClips", new[] { aargh });
            head.SetActive(true);

            // Launches a ball at 0.2 scale from 0.5 m along -x toward the head, gives it half a
            // second to hit, and then removes it so the next throw starts clear.
            void Throw(float speed)
            {
                Rigidbody ball = Crate(head.transform.position + new Vector3(-0.5f, 0f, 0f));
                ball.transform.localScale = Vector3.one * 0.2f;
                ball.velocity = new Vector3(speed, 0f, 0f);
                EngineLoop.RunSeconds(0.5f);
                Object.Destroy(ball.gameObject);
                EngineLoop.RunFrames(1);
            }

            // At 1 m/s no clip is set, at 2 m/s the minor clip plays and at 4 m/s the major one
            // does.
            Throw(1f);
            Assert.Null(head.GetComponent<AudioSourceHelper>().Clip);
            Throw(2f);
            Assert.Same(ow, head.GetComponent<AudioSourceHelper>().Clip);
            Throw(4f);
            Assert.Same(aargh, head.GetComponent<AudioSourceHelper>().Clip);
        }

        [Fact]
        public void ABeamHitEffectHidesAQuarterSecondAfterEachShow()
        {
            // The effect is still shown at 0.2 s and hidden by 0.3 s. Turning it back on restarts
            // the timer, so it hides again within 0.3 s.
            GameObject fx = new GameObject("BeamHit", typeof(BeamHitFXController));
            EngineLoop.RunSeconds(0.2f);
            Assert.True(fx.activeSelf);
            EngineLoop.RunSeconds(0.1f);
            Assert.False(fx.activeSelf);
            fx.SetActive(true);
            EngineLoop.RunSeconds(0.3f);
            Assert.False(fx.activeSelf);
        }
    }
}
