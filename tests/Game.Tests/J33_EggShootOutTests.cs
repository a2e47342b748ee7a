/*
 * Builds the egg shoot-out scene and drives its brain module's effects. The tests cover spawning,
 * kills and scoring, player death, phase 2, node choice, the car shield and its repair board, the
 * phase-extend trigger, the egg holder and the alien spawner. Build wires the car, its shield, six
 * node groups around the car, the pooled egg prefab and its enemy bullet, the manager and the
 * brain, and keeps the parts the tests inspect. Eggs and the brain reach the manager only through
 * managerData. Effects start with RunEffect and are polled through EffectRun.Completed while the
 * engine loop advances.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J33_EggShootOutTests : GameTest
    {
        /// <summary>
        /// The enemy bullet's layerMask is built from this layer: 1 &lt;&lt; 9 is 512. The hit-scan
        /// shots can therefore strike only the shield.
        /// </summary>
        private const int ShieldLayer = 9;
        /// <summary>
        /// These go to the shield, and its events read "Car SHOT_BY Enemy" or "Car SHOT_BY Player".
        /// </summary>
        private WorldItemData playerData = Asset<WorldItemData>("Player"), enemyData = Asset<WorldItemData>("Enemy"), carData = Asset<WorldItemData>("Car");
        /// <summary>
        /// Shared identities. The eggs, the brain and the manager object all use managerData, and
        /// the car and spawn point are registered under carUnique and spawnData.
        /// </summary>
        private UniqueObjectData managerData = Asset<UniqueObjectData>("EnemyManager"), spawnData = Asset<UniqueObjectData>("EnemySpawn"), carUnique = Asset<UniqueObjectData>("RicksCar");
        private EnemyManager manager;
        private SimplePool pool;
        private BrainControlledModule_EggShootOut brain;
        private HurtTarget shield;
        private TextMeshPro score;

        // The shoot-out scene: the car with its shield, the enemy nodes around it, the pooled eggs and their manager.
        private void Build()
        {
            FirstScene.Create();
            GameObject car = new GameObject("RicksCar");
            car.transform.position = new Vector3(0f, 0f, 3f);
            Unique(car, carUnique);
            Unique(new GameObject("EnemySpawn"), spawnData).transform.position = new Vector3(0f, 0f, 20f);
            GameObject nodes = Inactive("Nodes");
            // Group i gets radius 6 + i, which gives 6 to 11 around the car, each raised by 1.
            SetAll(nodes.AddComponent<NodeManager>(), "startPosition", car.transform, "RicksCarData", carUnique,
                "_nodeGroups", Enumerable.Range(0, 6).Select(i => new NodeManager.NodeGroup { radius = 6f + i, heightOffset = 1f }).ToList());
            nodes.SetActive(true);

            GameObject shieldGo = Inactive("Shield");
            shieldGo.transform.position = car.transform.position;
            // Set before the bullet's mask is built from the same constant.
            shieldGo.layer = ShieldLayer;
            shield = shieldGo.AddComponent<HurtTarget>();
            MeshRenderer bubble = shieldGo.AddComponent<MeshRenderer>();
            bubble.material = Mat();
            SphereCollider bubbleCollider = shieldGo.AddComponent<SphereCollider>();
            bubbleCollider.radius = 1.5f;
            SetAll(shieldGo.AddComponent<RicksCarShieldController>(), "hurtTarget", shield, "bubbleRenderer", bubble, "bubbleCollider", bubbleCollider,
                "shieldBurstPFX", Child<ParticleSystem>(shieldGo, "Burst"), "playerData", playerData, "enemyData", enemyData, "carData", carData,
                "hitClips", new[] { Clip("ShieldHit", 0.3f) });
            shieldGo.SetActive(true);

            // An egg: its body, a ragdoll part, a head that blasts off, its gun and voice.
            GameObject egg = Prefab("Egg");
            Rigidbody ragdoll = Child<Rigidbody>(egg, "Ragdoll");
            DestructableLimbController head = Child<DestructableLimbController>(egg, "HeadLimb");
            SetAll(head, "jointRenderer", head.gameObject.AddComponent<SkinnedMeshRenderer>(), "removedJointFX", Child<ParticleSystem>(head.gameObject, "Gore"));
            // The egg finds its spawn point and manager only through their UniqueObjectData, not
            // through direct references.
            SetAll(egg.AddComponent<EnemyController>(), "m_rigidbody", egg.AddComponent<Rigidbody>(), "enemySafeSpawnLocation", spawnData, "enemyManagerData", managerData,
                "renderers", new Renderer[] { egg.AddComponent<MeshRenderer>() }, "destructableLimbs", new[] { head }, "ragdollRoot", ragdoll.transform,
                "ragdollColliders", new Collider[] { ragdoll.gameObject.AddComponent<BoxCollider>() }, "ragdollRigidbodies", new[] { ragdoll },
                "gunRigidbody", Child<Rigidbody>(egg, "Gun"), "unragdolledColliders", new Collider[] { egg.AddComponent<BoxCollider>() },
                "gunAudioSource", Child<AudioSourceHelper>(egg, "GunAudio"), "voAudioSource", Child<AudioSourceHelper>(egg, "Voice"),
                "animator", egg.AddComponent<Animator>(), "shootAnimationClip", Anim("Shoot", 0.5f), "hit", Anim("Hit", 0.3f),
                "deathFx", Child<ParticleSystem>(egg, "DeathFx"), "muzzleFlash", Child<ParticleSystem>(egg, "Muzzle"), "chargeShotPFX", Child<ParticleSystem>(egg, "Charge"),
                "fireClips", new[] { Clip("Pew", 0.2f) }, "bulletOrigin", Child<Transform>(egg, "BulletOrigin"));

            GameObject bullet = Prefab("Bullet");
            HitScanBullet shot = bullet.AddComponent<HitScanBullet>();
            shot.InstigatorType = DamageInstigatorType.Enemy;
            SetAll(shot, "bulletRenderer", bullet.AddComponent<LineRenderer>(), "impactFx", Child<ParticleSystem>(bullet, "Impact"),
                "layerMask", (LayerMask)(1 << ShieldLayer), "range", 40f, "speed", 2f);

            GameObject poolGo = Inactive("EnemyPool");
            pool = poolGo.AddComponent<SimplePool>();
            SetAll(pool, "prefab", egg, "poolContainer", poolGo.transform, "capacity", 4);
            poolGo.SetActive(true);
            GameObject managerGo = Inactive("EnemyManager");
            Unique(managerGo, managerData);
            manager = managerGo.AddComponent<EnemyManager>();
            SetAll(manager, "enemyPool", pool, "enemyBulletPrefab", shot, "enemySimpleDeathEffect", Prefab("Splat").AddComponent<RepeatableExplosionEffect>(),
                "enemyVOArray", new[] { Asset<EnemyVO>("EggVoice") }, "limbBlastClips", new[] { Clip("Blast", 0.3f) }, "scoreTextMesh", score = Child<TextMeshPro>(managerGo, "Score"));
            managerGo.SetActive(true);

            GameObject brainGo = Inactive("ShootoutBrain");
            brain = brainGo.AddComponent<BrainControlledModule_EggShootOut>();
            // The kill count is 2. That is why two player kills end phase 1 in these tests.
            SetAll(brain, "enemyManagerData", managerData, "killsRequiredForPhase1", 2);
            brainGo.SetActive(true);
            // Two frames let the pool, manager and brain start before a test runs an effect.
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so eggs that have been
        /// deactivated drop out of this count.
        /// </summary>
        private List<EnemyController> Active()
        {
            return pool.GetComponentsInChildren<EnemyController>().ToList();
        }

        /// <summary>
        /// Each call makes a new instigator tagged as Player. Hits carrying it are the ones that
        /// advance the kill count and score here.
        /// </summary>
        private static DamageInstigator Player()
        {
            DamageInstigator instigator = new GameObject("PlayerGun").AddComponent<DamageInstigator>();
            instigator.InstigatorType = DamageInstigatorType.Player;
            return instigator;
        }

        [Fact]
        public void Phase1EggsShootAtTheCarAndEndOnceThePlayerKillsEnough()
        {
            Build();
            List<string> events = Events();
            List<string> errors = Logs(LogType.Error, LogType.Exception);

            EffectRun run = RunEffect(brain, "RunPhase1");
            EngineLoop.RunSeconds(12f);

            // After 12 s, 5 to 8 eggs are active and at least one has shot the car, but phase 1 is
            // not over.
            Assert.InRange(Active().Count, 5, 8);
            Assert.Contains("Car SHOT_BY Enemy", events);
            Assert.False(run.Completed);

            EnemyController first = Active()[0], second = Active()[1];
            // 5 damage kills each egg, and the second kill reaches the required 2.
            first.Hit(5f, first.transform.position, Player());
            second.Hit(5f, second.transform.position, Player());
            EngineLoop.RunFrames(2);

            Assert.True(run.Completed);
            Assert.False(first.IsAlive);
            // The high score is 2 and the board shows it padded to four digits, "0002".
            Assert.Equal(2, GlobalStorage.Instance.GameStateData.ShootoutHighScore);
            Assert.Equal("0002", score.text);
            // The dead egg is deactivated within 4.5 s.
            EngineLoop.RunSeconds(4.5f);
            Assert.False(first.gameObject.activeSelf);
            Assert.Empty(errors);
        }

        [Fact]
        public void AZeroDamageHitIsIgnoredAndKillAllBlowsEveryEggUpAndStopsSpawning()
        {
            Build();
            RunEffect(brain, "RunPhase1");
            EngineLoop.RunSeconds(5f);
            List<string> logs = Logs(LogType.Log);
            EnemyController egg = Active()[0];
            // The shell passes its hits on to the egg. Neither the rerouted 0 hit nor a direct
            // 2-damage hit with no instigator kills the egg. The log line shows the 0 reaching it.
            RerouteDamage shell = new GameObject("Shell").AddComponent<RerouteDamage>();
            shell.rerouteTarget = egg;

            shell.Hit(0f, Vector3.zero);
            egg.Hit(2f, Vector3.zero);
            Assert.Contains("Egg(Clone) Was Hit For 0. Alive:True", logs);
            Assert.True(egg.IsAlive);

            // KillAllEnemies gives each egg active beforehand one death effect under the manager
            // and leaves none active. Three seconds later there are still none, so spawning has
            // stopped.
            int eggs = Active().Count;
            EffectRun run = RunEffect(brain, "KillAllEnemies");
            EngineLoop.RunFrames(5);
            Assert.True(run.Completed);
            Assert.Empty(Active());
            Assert.Equal(eggs, manager.GetComponentsInChildren<RepeatableExplosionEffect>().Length);
            EngineLoop.RunSeconds(3f);
            Assert.Empty(Active());
        }

        [Fact]
        public void ThePlayerDyingReleasesEveryEggAndRestartsTheKillCount()
        {
            Build();
            EffectRun run = RunEffect(brain, "RunPhase1");
            EngineLoop.RunSeconds(3f);
            // One kill before the death must not carry over.
            Active()[0].Hit(5f, Vector3.zero, Player());

            // The death leaves no egg alive in the next frame.
            DeathController.Instance.PlayerDeath();
            EngineLoop.RunFrames(1);
            Assert.Empty(Active().Where(e => e.IsAlive));
            EngineLoop.RunSeconds(3f);
            // After the respawn, one kill leaves phase 1 running and a second kill ends it, so the
            // count started again from zero.
            Active()[0].Hit(5f, Vector3.zero, Player());
            EngineLoop.RunFrames(2);
            Assert.False(run.Completed);
            Active().First(e => e.IsAlive).Hit(5f, Vector3.zero, Player());
            EngineLoop.RunFrames(2);
            Assert.True(run.Completed);

            // This also stops spawning: the pool is still empty 3 s later.
            EffectRun stop = RunEffect(brain, "DisableEnemiesAndStopSpawning");
            EngineLoop.RunFrames(2);
            Assert.True(stop.Completed);
            Assert.Empty(Active());
            EngineLoop.RunSeconds(3f);
            Assert.Empty(Active());
        }

        [Fact]
        public void Phase2EndsAtOnceAimsAtTheHeadAndLetsThePlayerShootThemselvesTenSecondsLater()
        {
            Build();
            // The player is made invincible so the test can check that phase 2 clears it.
            DeathController.Instance.PlayerInvincible = true;
            // RunPhase2 completes within two frames and turns phase 1 off.
            EffectRun run = RunEffect(brain, "RunPhase2");
            EngineLoop.RunFrames(2);
            Assert.True(run.Completed);
            Assert.False(manager.IsPhase1Active);

            // At 9.5 s the player cannot yet shoot themselves. The first egg faces the camera, and
            // a dot product above 0.8 means within about 37° of it.
            EngineLoop.RunSeconds(9.5f);
            Assert.False(DeathController.Instance.PlayerCanShootSelf);
            EnemyController egg = Active()[0];
            Vector3 toHead = (GameObject.FindWithTag("MainCamera").transform.position - egg.transform.position).normalized;
            Assert.True(Vector3.Dot(egg.transform.forward, toHead) > 0.8f);
            // At 10.5 s self-shooting is allowed and invincibility is off.
            EngineLoop.RunSeconds(1f);
            Assert.True(DeathController.Instance.PlayerCanShootSelf);
            Assert.False(DeathController.Instance.PlayerInvincible);
        }

        [Fact]
        public void TakenNodesArePassedOverAndWithAllTakenAWarningIsLogged()
        {
            Build();
            NodeManager nodes = NodeManager.Instance;
            // In MidRangeLow, indices 0 to 14 are occupied except 4 and 8. Asking from 6 finds
            // both free nodes 2 away, and the test expects 4.
            for (int i = 0; i < 15; i++)
            {
                nodes.GetNodeByIndex(NodeManager.e_NodeGroups.MidRangeLow, i).isOccupied = i != 4 && i != 8;
            }
            Assert.Equal(4, nodes.GetUnoccupiedNodeByIndexOrNeighborNodes(NodeManager.e_NodeGroups.MidRangeLow, 6).index);

            // With all 15 spawn nodes taken, a node is still returned, and the warning is logged.
            for (int i = 0; i < 15; i++)
            {
                nodes.GetNodeByIndex(NodeManager.e_NodeGroups.Spawn, i).isOccupied = true;
            }
            List<string> warnings = Logs(LogType.Warning);
            Assert.NotNull(nodes.GetRandomUnoccupiedNode(NodeManager.e_NodeGroups.Spawn));
            Assert.Contains("All Nodes Are Filled! Too many enemies or something is broken", warnings);
        }

        [Fact]
        public void TheShieldReportsWhoShotItIgnoresHitsWithoutAShooterAndTheBoardRepairsWhileUnhit()
        {
            Build();
            GameObject boardGo = Inactive("RepairBoard");
            ShootoutProgressionBoardController board = boardGo.AddComponent<ShootoutProgressionBoardController>();
            var checkPoints = new ShootoutProgressionBoardController.CheckPoint[2];
            MeshRenderer[] bulbs = new MeshRenderer[2];
            for (int i = 0; i < 2; i++)
            {
                checkPoints[i] = new ShootoutProgressionBoardController.CheckPoint();
                MeshRenderer bar = Child<MeshRenderer>(boardGo, "Bar" + i);
                bar.material = Mat();
                SetAll(checkPoints[i], "renderer", bar, "lightBulb", bulbs[i] = Child<MeshRenderer>(boardGo, "Bulb" + i));
            }
            Material done = Mat();
            // Nothing in the game starts the repair but the board's own forceStart, which the scene sets.
            SetAll(board, "checkPoints", checkPoints, "forceStart", true, "carShield", shield, "statusText", Child<TextMeshPro>(boardGo, "Status"),
                "bulb_Complete", done, "checkPointDuration", 1f);
            boardGo.SetActive(true);
            List<string> events = Events();
            // Two checkpoints of 1 s each run while the shield is unhit.
            EngineLoop.RunSeconds(2f);

            // A hit with no shooter raises no event. At this point one checkpoint is done and its
            // bulb shows the complete material.
            shield.Hit(1f, shield.transform.position, null);
            Assert.Empty(events);
            Assert.Equal("1 of 2 REPAIRED", boardGo.GetComponentsInChildren<TextMeshPro>().Last().text);
            Assert.Same(done, bulbs[0].sharedMaterial);

            EngineLoop.RunSeconds(0.5f);
            // A player hit raises the event. 0.8 s later the board still reads 1 of 2, and it
            // reaches 2 of 2 only after a further 1.5 s.
            shield.Hit(1f, shield.transform.position, Player());
            Assert.Equal(new[] { "Car SHOT_BY Player" }, events);
            EngineLoop.RunSeconds(0.8f);
            Assert.Equal("1 of 2 REPAIRED", boardGo.GetComponentsInChildren<TextMeshPro>().Last().text);
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal("2 of 2 REPAIRED", boardGo.GetComponentsInChildren<TextMeshPro>().Last().text);
            // Once repair finishes, the shield is turned off, has no parent and its burst is
            // playing.
            Assert.False(shield.gameObject.activeSelf);
            Assert.True(shield.transform.parent == null && GameObject.Find("Burst").GetComponent<ParticleSystem>().isPlaying);
        }

        [Fact]
        public void AnEggReachingTheExtendTriggerExtendsPhase1AndDropsOut()
        {
            Build();
            WorldItemData extend = Asset<WorldItemData>("ExtendPhase1");
            GameObject go = Inactive("ExtendTrigger");
            go.AddComponent<BoxCollider>().isTrigger = true;
            ExtendShootOutCombatPhase phase = go.AddComponent<ExtendShootOutCombatPhase>();
            SetAll(phase, "extendPhase1Data", extend, "rigidbodyEnterExitTriggerEvents", go.AddComponent<RigidbodyEnterExitTriggerEvents>());
            // Kept far below until an egg has spawned, then moved onto that egg.
            go.transform.position = new Vector3(0f, -30f, 0f);
            go.SetActive(true);
            RunEffect(brain, "RunPhase1");
            EngineLoop.RunSeconds(1f);
            List<string> events = Events();
            EnemyController egg = Active()[0];

            go.transform.position = egg.transform.position;
            EngineLoop.RunFrames(3);
            // The egg entering raises the ExtendPhase1 event and is deactivated within 2 s.
            Assert.Contains("ExtendPhase1 ACTIVATED", events);
            EngineLoop.RunSeconds(2f);
            Assert.False(egg.gameObject.activeSelf);
        }

        [Fact]
        public void DestroyAllUnusedEggsRemovesTheEggsLeftInTheHolder()
        {
            Build();
            GameObject eggPrefab = Prefab("SpaceEgg");
            eggPrefab.AddComponent<Rigidbody>().isKinematic = true;
            SpacePetEggController eggController = eggPrefab.AddComponent<SpacePetEggController>();
            SetAll(eggController, "pickupable", eggPrefab.AddComponent<PickupableItem>(), "attachable", eggPrefab.AddComponent<AttachableItem>(),
                "hurtTarget", eggPrefab.AddComponent<HurtTarget>());
            GameObject holderGo = Inactive("EggHolder");
            AttachablePoint point = Child<AttachablePoint>(holderGo, "EggPoint");
            point.prefabsToPopulateWith = new[] { eggPrefab };
            EggHolderController holder = holderGo.AddComponent<EggHolderController>();
            Animation globe = holderGo.AddComponent<Animation>(), release = Child<Animation>(holderGo, "Holder");
            AnimationClip scrub = Anim("Scrub", 1f), drop = Anim("Drop", 1f);
            globe.AddClip(scrub, scrub.name);
            release.AddClip(drop, drop.name);
            GrabbableItem pull = Child<GrabbableItem>(holderGo, "Globe");
            SetAll(holder, "globeGrabbable", pull, "globeGrabbableRigidbody", pull.gameObject.AddComponent<Rigidbody>(), "globeRoot", holderGo.transform,
                "globeEndPosition", Child<Transform>(holderGo, "GlobeEnd"), "globeAnimation", globe, "globeScrubClip", scrub, "eggHolderAnimation", release,
                "eggReleaseClip", drop, "eggAttachablePoint", point, "audioSourceHelper", holderGo.AddComponent<AudioSourceHelper>());
            // The brain reaches the holder through this field when it runs DestroyAllUnusedEggs.
            Set(brain, "eggHolder", holder);
            holderGo.SetActive(true);
            // Activation fills the point with the egg prefab. The attached copy is the egg that
            // the effect must destroy.
            EngineLoop.RunFrames(2);
            GameObject egg = point.GetAttachedObject(0).gameObject;

            EffectRun run = RunEffect(brain, "DestroyAllUnusedEggs");
            EngineLoop.RunFrames(3);
            Assert.True(run.Completed);
            Assert.True(egg == null);
        }

        [Fact]
        public void TheAlienSpawnerSendsOneAlienEvery30To40SecondsAndAHitOneVanishes()
        {
            GameObject alien = Prefab("Alien");
            ShootoutAlien controller = alien.AddComponent<ShootoutAlien>();
            SetAll(controller, "meshAndColliderContainer", Child<Transform>(alien, "Mesh").gameObject, "animator", alien.AddComponent<Animator>(),
                "animationClips", new[] { Anim("Fly", 60f) }, "deathSFX", Clip("Splat", 1f));
            GameObject go = Inactive("AlienSpawner");
            Set(go.AddComponent<ShootoutAlienSpawner>(), "alienPrefab", alien);
            go.SetActive(true);

            // No alien at 29.5 s and exactly one by 40.5 s, which fits one every 30 to 40 s.
            EngineLoop.RunSeconds(29.5f);
            Assert.Empty(go.GetComponentsInChildren<ShootoutAlien>());
            EngineLoop.RunSeconds(11f);
            ShootoutAlien flying = Assert.Single(go.GetComponentsInChildren<ShootoutAlien>());
            // A hit hides the mesh container at once, and the alien itself is deactivated within
            // 1.1 s.
            flying.Hit(1f, Vector3.zero);
            Assert.False(flying.transform.Find("Mesh").gameObject.activeSelf);
            EngineLoop.RunSeconds(1.1f);
            Assert.False(flying.gameObject.activeSelf);
        }
    }
}
