/*
 * Builds a final-boss arena out of bare GameObjects, sets each component's private fields by name
 * through SetAll and Set, and then drives the boss through its brain's effects while stepping the
 * engine loop by frames or seconds. Build has to run first in every test, because it fills the
 * rig, boss, brain and sac fields that the helpers read. Food creates pickups far below the arena,
 * so they touch no zone until Feed moves them to a point and runs half a second. Pull moves one
 * hand through a grab and a drag on the sac. The tests read outcomes from the event strings that
 * Events collects, from the error and exception log list, and from component state.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J34_FinalBossTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so these assets are loaded again
        /// for every test and no state carries over between tests.
        /// </summary>
        private WorldItemData bossData = Asset<WorldItemData>("Boss"), food = Asset<WorldItemData>("Burger"), laxative = Asset<WorldItemData>("Laxative");
        private CombinatorOutcomeData enlarged = Asset<CombinatorOutcomeData>("Enlarged");
        private MasterHMDAndInputController rig;
        private FinalBossController boss;
        private BrainControlledModule_FinalBoss brain;
        private Transform sac;
        /// <summary>
        /// mouthAt is where the vacuum's mouth zone sits and where Feed drops food. bombZoneAt is
        /// the position of the boss's bomb-hit zone, so a bomb placed there lands inside that zone.
        /// </summary>
        private Vector3 mouthAt = new Vector3(0f, 2f, 9f), bombZoneAt = new Vector3(3f, 0f, 9f);

        // A trigger zone that reports the pickups inside it, as ItemCollectionZone does.
        private static ItemCollectionZone Zone(GameObject parent, string name, Vector3 at)
        {
            // Returns a collection zone parented under the given object and moved to a world
            // position.
            ItemCollectionZone zone = Child<ItemCollectionZone>(parent, name);
            zone.transform.position = at;
            // The collider is a trigger, so bodies moved into the zone raise enter and exit
            // callbacks instead of being pushed out.
            zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            zone.gameObject.AddComponent<RigidbodyEnterExitTriggerEvents>();
            return zone;
        }

        /// <summary>
        /// Gives an object a kinematic, gravity-free body and a 0.2 m box, so it stays wherever a
        /// test puts it and still raises trigger events. Callers that need it to move, such as the
        /// spit prefab, set isKinematic back to false.
        /// </summary>
        private static Rigidbody Body(GameObject go)
        {
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            return body;
        }

        // The boss's arena: the boss with its eye, mouth, sac, bomb zone and attacks, and its brain.
        private void Build()
        {
            // The rig is created before anything else, because Pull and the player-death checks
            // rely on it.
            rig = FirstScene.Create();
            UniqueObjectData garage = Resources.Load<UniqueObjectData>("Start/StartZone");
            // The same garage data is passed to the boss below as its only garage zone.
            JobScene.Zone(garage, Vector3.zero);

            // Created inactive, so the boss's components wake only at SetActive(true) below, after
            // every reference has been set.
            GameObject go = Inactive("FinalBoss");
            go.transform.position = new Vector3(0f, 3f, 10f);
            boss = go.AddComponent<FinalBossController>();
            Animator animator = go.AddComponent<Animator>();
            GameObject spit = Prefab("Spit");
            // The spit is the only dynamic body here; the third test reads its velocity after the
            // boss has shot it.
            Body(spit).isKinematic = false;
            FinalBossAttackController attack = Child<FinalBossAttackController>(go, "Attack");
            SetAll(attack, "bossAnimator", animator, "projectilePrefab", spit.GetComponent<Rigidbody>(), "firePoint", attack.transform);
            VacuumZoneController vacuum = Child<VacuumZoneController>(go, "Vacuum");
            // The vacuum destroys whatever enters the Mouth zone at mouthAt, and this is the zone
            // that Feed targets.
            SetAll(vacuum, "destroyRegion", Zone(go, "Mouth", mouthAt), "destroyPoint", vacuum.transform);

            GameObject bomb = Prefab("Bomb");
            Body(bomb).gameObject.AddComponent<PickupableItem>();
            MeshRenderer inside = Child<MeshRenderer>(bomb, "Inside");
            inside.material = Mat();
            // explosionTimer is 3 s. In the last test the bomb has not killed the player at 2.5 s
            // but has done so by 3.5 s. The pulse curve falls linearly from 0.5 to 0.1 over the
            // normalized time.
            SetAll(bomb.AddComponent<BossBombController>(), "meshRenderer", bomb.AddComponent<MeshRenderer>(), "meshInside", inside,
                "audioSourceHelper", bomb.AddComponent<AudioSourceHelper>(), "explosionFX", Child<ParticleSystem>(bomb, "Boom"), "explosionTimer", 3f,
                "pulseRateCurve", AnimationCurve.Linear(0f, 0.5f, 1f, 0.1f));

            // The sac hangs in the player's reach; pulled 0.5 m off its rest point, a pull counts.
            FinalBossSacController sacController = Child<FinalBossSacController>(go, "SacRoot");
            // This rest position is where Pull resets the sac before each new grab.
            sacController.transform.position = new Vector3(0f, 1.2f, 1f);
            sac = Child<BoxCollider>(sacController.gameObject, "Sac").transform;
            sac.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
            // restPoint is the root itself, which is why Pull can reset the sac with
            // sac.parent.position.
            SetAll(sacController, "grabbable", sac.gameObject.AddComponent<GrabbableItem>(), "restPoint", sacController.transform);

            // The box and the voice are wired only so that the boss holds every reference it is
            // given. No test here touches them directly.
            YouseeksBoxController box = Child<YouseeksBoxController>(go, "YouseeksBox");
            Item(box.gameObject, Asset<WorldItemData>("YouseeksBox"));
            SetAll(box, "button", Child<PushableButton>(box.gameObject, "Button"), "youseeksPrefab", Prefab("Youseeks"),
                "closedArt", Child<Transform>(box.gameObject, "Closed").gameObject, "openArt", Child<Transform>(box.gameObject, "Open").gameObject,
                "animator", box.gameObject.AddComponent<Animator>(), "youseeksBallAttachPoint", Child<AttachablePoint>(box.gameObject, "BallPoint"));
            SpacePetVoiceController voice = Child<SpacePetVoiceController>(go, "Voice");
            SetAll(voice, "audioSourceHelper", voice.gameObject.AddComponent<AudioSourceHelper>(), "currentState", SpacePetVoiceState.None,
                "strainClips", new[] { Clip("Strain", 1f) });

            // Among these references, the Eye HurtTarget is what the tests shoot, the vacuum is
            // the food collection zone, the boss's own transform is the bomb spawn point, and the
            // BombZone at bombZoneAt is the bomb-hit zone.
            SetAll(boss, "animationPositions", Child<Animator>(go, "Positions"), "bossAnimator", animator, "gazeTransform", Child<Transform>(go, "Gaze"),
                "meshSubRoot", Child<Transform>(go, "Mesh").gameObject, "deathBeam", Asset<WorldItemData>("DeathBeam"), "sacReleased", Asset<WorldItemData>("SacReleased"),
                "bossItemData", bossData, "constipated", Asset<WorldItemData>("Constipated"), "eyeHitBox", Child<HurtTarget>(go, "Eye"),
                "eyeCollectionZone", Zone(go, "EyeZone", new Vector3(0f, 5f, 10f)), "deathBeamChargePFX", new[] { Child<ParticleSystem>(go, "Charge") },
                "deathBeamFirePFX", new[] { Child<ParticleSystem>(go, "Fire") }, "beamObject", Child<Transform>(go, "Beam").gameObject,
                "attackController", attack, "garageZoneDatas", new[] { garage }, "foodCollectionZone", vacuum, "laxativeItem", laxative,
                "genericFoodData", Asset<WorldItemData>("GenericFood"), "bigFood", Asset<WorldItemData>("BigFood"), "bigLaxative", Asset<WorldItemData>("BigLaxative"),
                "enlargedItem", enlarged, "bombPrefab", bomb, "bombSpawnLocation", go.transform, "bombHitCollectionZone", Zone(go, "BombZone", bombZoneAt),
                "sacController", sacController, "boxController", box, "bossDeathPFX", Child<ParticleSystem>(go, "DeathFx"),
                "beamAudioSource", Child<AudioSourceHelper>(go, "BeamAudio"), "voiceController", voice);
            go.SetActive(true);

            // The brain is created after the boss is active, and it is activated only once it
            // holds a reference to the boss.
            GameObject brainGo = Inactive("BossBrain");
            brain = brainGo.AddComponent<BrainControlledModule_FinalBoss>();
            Set(brain, "finalBossController", boss);
            brainGo.SetActive(true);
            // A few frames let every new component run its start-up before any test acts.
            EngineLoop.RunFrames(3);
        }

        // Enlarged food (or laxative) as the combinator makes it.
        private PickupableItem Food(WorldItemData data, bool isEnlarged)
        {
            // Placed 20 m down, so the item enters no zone before Feed moves it.
            GameObject go = Inactive(data.name);
            go.transform.position = new Vector3(0f, -20f, 0f);
            Body(go);
            PickupableItem pickup = go.AddComponent<PickupableItem>();
            Item(go, data);
            EdibleItem edible = go.AddComponent<EdibleItem>();
            // The edible item is told which pickup belongs to it.
            Set(edible, "pickupableItem", pickup);
            if (isEnlarged)
            {
                // Registering the enlarged outcome on the item changes how the boss handles it. In
                // the third test a plain burger yields "Burger FED_TO Boss" followed by
                // "GenericFood ADDED_TO Boss", while an enlarged laxative yields only "Laxative
                // FED_TO Boss".
                go.AddComponent<CombinatedItemController>().AddCombination(enlarged, data, null);
            }
            go.SetActive(true);
            return pickup;
        }

        /// <summary>
        /// Teleports the item to a point and waits half a second, which gives the vacuum time to
        /// take and destroy it.
        /// </summary>
        private static void Feed(PickupableItem item, Vector3 at)
        {
            item.transform.position = at;
            EngineLoop.RunSeconds(0.5f);
        }

        /// <summary>
        /// Creates a new instigator object on every call; only the type matters to the eye checks.
        /// </summary>
        private DamageInstigator Shooter(DamageInstigatorType type)
        {
            DamageInstigator instigator = new GameObject("Gun").AddComponent<DamageInstigator>();
            instigator.InstigatorType = type;
            return instigator;
        }

        /// <summary>
        /// One sac pull: put the sac back at rest, put the hand on it, release and then press grab
        /// so a fresh grab registers, and drag 0.6 m along -z. That drag is past the 0.5 m that
        /// counts as a pull.
        /// </summary>
        private void Pull()
        {
            HandController hand = rig.Hands[1];
            // After the previous pull the sac is still displaced, so it is moved back first.
            sac.position = sac.parent.position;
            hand.transform.position = sac.position;
            hand.GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(2);
            hand.GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            hand.transform.position += new Vector3(0f, 0f, -0.6f);
            // Three frames let the sac controller notice the distance before the next step.
            EngineLoop.RunFrames(3);
        }

        [Fact]
        public void TheBossIsShotKillsThePlayerIsFedBombedAndPulledToDeath()
        {
            Build();
            List<string> events = Events();
            List<string> errors = Logs(LogType.Error, LogType.Exception);
            bool defeated = false;
            // OnDefeated is tracked in a local flag, which is checked both before and after the
            // third pull.
            boss.OnDefeated += () => defeated = true;

            // RunEffectNow returns whether the brain accepted the effect; EnterScene puts the
            // boss's animator into its Arrival state.
            Assert.True(RunEffectNow(brain, "EnterScene"));
            Assert.True(boss.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Arrival"));
            EngineLoop.RunSeconds(1f);
            Assert.True(RunEffectNow(brain, "StartBattle"));
            // Once the battle has started, the boss's animator has the Dodge flag set.
            Assert.True(boss.GetComponent<Animator>().GetBool("Dodge"));

            // A single player hit on the eye starts the death beam. The beam has not fired 3.9 s
            // later, but it has fired and killed the player by 10.4 s.
            boss.transform.Find("Eye").GetComponent<HurtTarget>().Hit(1f, Vector3.zero, Shooter(DamageInstigatorType.Player));
            EngineLoop.RunSeconds(3.9f);
            Assert.DoesNotContain("DeathBeam ACTIVATED", events);
            EngineLoop.RunSeconds(6.5f);
            Assert.Contains("DeathBeam ACTIVATED", events);
            Assert.True(DeathController.Instance.PlayerIsDead);

            // After the player respawns, the test waits 1.5 s before feeding.
            DeathController.Instance.PlayerRespawn();
            EngineLoop.RunSeconds(1.5f);
            // Three enlarged burgers: the first is reported under its own name, a later one as
            // BigFood, and by the third the boss is constipated.
            for (int i = 0; i < 3; i++)
            {
                Feed(Food(food, true), mouthAt);
            }
            Assert.Contains("Burger FED_TO Boss", events);
            Assert.Contains("BigFood FED_TO Boss", events);
            Assert.Contains("FINAL_BOSS_CONSTIPATED", events);
            // The vacuum has destroyed every fed burger object.
            Assert.Null(GameObject.Find("Burger"));

            // An enlarged laxative makes the boss poop, a bomb appears within 2 s, and the sac is
            // released within 3 s more.
            Feed(Food(laxative, true), mouthAt);
            Assert.Contains("FINAL_BOSS_POOPED", events);
            EngineLoop.RunSeconds(2f);
            Assert.NotNull(GameObject.Find("Bomb(Clone)"));
            EngineLoop.RunSeconds(3f);
            Assert.Contains("SacReleased ACTIVATED", events);

            // Two pulls leave the boss alive, and the third defeats it within 3 s.
            Pull();
            Pull();
            Assert.False(defeated);
            Pull();
            EngineLoop.RunSeconds(3f);
            Assert.True(defeated);
            Assert.Contains("Boss DESTROYED", events);
            // Unity's overloaded equality makes a destroyed component compare equal to null.
            Assert.True(boss == null);
            Assert.False(DeathController.Instance.PlayerIsDead);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Two hits are ignored: a player hit before StartBattle and an enemy hit after it. Only a
        /// later player hit fires the beam, and it does so within 4.1 s.
        /// </summary>
        [Fact]
        public void EyeHitsBeforeTheBattleOrNotFromThePlayerAreIgnored()
        {
            Build();
            List<string> events = Events();
            HurtTarget eye = boss.transform.Find("Eye").GetComponent<HurtTarget>();
            eye.Hit(1f, Vector3.zero, Shooter(DamageInstigatorType.Player));
            RunEffectNow(brain, "StartBattle");
            eye.Hit(1f, Vector3.zero, Shooter(DamageInstigatorType.Enemy));
            EngineLoop.RunSeconds(5f);
            Assert.DoesNotContain("DeathBeam ACTIVATED", events);

            eye.Hit(1f, Vector3.zero, Shooter(DamageInstigatorType.Player));
            EngineLoop.RunSeconds(4.1f);
            Assert.Contains("DeathBeam ACTIVATED", events);
        }

        [Fact]
        public void PlainFoodIsOnlyAddedTheBossShootsAndABombInItsZoneStunsItUntilTheSacTimesOut()
        {
            Build();
            List<string> events = Events();
            // Going straight to WaitForFood skips the arrival and the battle start.
            Assert.True(RunEffectNow(brain, "WaitForFood"));
            Feed(Food(food, false), mouthAt);
            Feed(Food(laxative, false), mouthAt);
            Feed(Food(laxative, true), mouthAt);
            // The whole event list is compared in order, so any extra event from these three feeds
            // fails the test.
            Assert.Equal(new[] { "Burger FED_TO Boss", "GenericFood ADDED_TO Boss", "Laxative FED_TO Boss", "Laxative ADDED_TO Boss", "Laxative FED_TO Boss" }, events);

            EngineLoop.RunSeconds(5f);
            Rigidbody spit = GameObject.Find("Spit(Clone)").GetComponent<Rigidbody>();
            // Within 5 s the boss has shot spit that moves toward -z, away from the boss at z =
            // 10.
            Assert.True(spit.velocity.z < 0f);

            // Get reads the boss's private bombPrefab field, and the copy is placed directly into
            // the bomb-hit zone.
            GameObject bomb = Object.Instantiate((GameObject)Get(boss, "bombPrefab"));
            bomb.transform.position = bombZoneAt;
            EngineLoop.RunFrames(3);
            // The bomb's mesh is hidden, the sac is released and grabbable, and the vacuum is
            // switched off.
            Assert.False(bomb.GetComponent<MeshRenderer>().enabled);
            Assert.Contains("SacReleased ACTIVATED", events);
            Assert.True(sac.GetComponent<GrabbableItem>().enabled);
            Assert.False(boss.transform.Find("Vacuum").GetComponent<VacuumZoneController>().enabled);

            // After 20 s with no pull the sac times out: it stops being grabbable and the vacuum
            // is back on.
            EngineLoop.RunSeconds(20f);
            Assert.False(sac.GetComponent<GrabbableItem>().enabled);
            Assert.True(boss.transform.Find("Vacuum").GetComponent<VacuumZoneController>().enabled);
        }

        /// <summary>
        /// This test uses a separate vacuum with Fork on its ignore list, so none of the boss's
        /// state is involved.
        /// </summary>
        [Fact]
        public void TheVacuumSkipsItemsWithoutAWorldItemIgnoredOnesAndOnesAlreadyGoing()
        {
            Build();
            WorldItemData ignored = Asset<WorldItemData>("Fork");
            GameObject go = Inactive("Vacuum");
            VacuumZoneController vacuum = go.AddComponent<VacuumZoneController>();
            ItemCollectionZone zone = Zone(go, "Region", new Vector3(0f, 1.2f, 2f));
            Set(vacuum, "destroyRegion", zone);
            Set(vacuum, "destroyPoint", Child<Transform>(go, "Point"));
            Set(vacuum, "ignoreItems", new[] { ignored });
            go.SetActive(true);
            List<PickupableItem> vacuumed = new List<PickupableItem>();
            vacuum.OnItemVacuumed += (v, item) => vacuumed.Add(item);

            GameObject plain = Inactive("Plain");
            Body(plain);
            PickupableItem plainItem = plain.AddComponent<PickupableItem>();
            plain.SetActive(true);
            // The plain object has no WorldItem and the fork is ignored, so both stay in the zone
            // and remain enabled.
            PickupableItem fork = Food(ignored, false), burger = Food(food, false);
            Feed(plainItem, zone.transform.position);
            Feed(fork, zone.transform.position);
            Assert.True(plainItem.enabled && fork.enabled);

            HandController hand = rig.Hands[1];
            // The burger is placed in the hand, grabbed, and then carried into the region.
            hand.transform.position = burger.transform.position = new Vector3(0.25f, 1.2f, 1f);
            EngineLoop.RunFrames(2);
            hand.GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            hand.transform.position = zone.transform.position;
            EngineLoop.RunFrames(4);
            // The burger is no longer held after it reaches the region.
            Assert.False(burger.IsCurrInHand);
            // Reporting the burger a second time while it is already being vacuumed must not add a
            // second entry, so the list holds exactly one burger.
            vacuum.ItemsInCollectionAdded(zone, burger);
            EngineLoop.RunSeconds(0.5f);

            Assert.Equal(new[] { burger }, vacuumed);
            Assert.True(burger == null);
            Assert.True(plainItem != null && fork != null);
        }

        [Fact]
        public void TheBombPushesBodiesAndKillsAPlayerWithinItsRadiusWhateverTheHeight()
        {
            Build();
            // The bomb is placed 3 m below the floor, so the player dies because they are within
            // its radius, not because they are at the same height.
            GameObject bomb = Object.Instantiate((GameObject)Get(boss, "bombPrefab"), new Vector3(1f, -3f, 1f), Quaternion.identity);
            Rigidbody crate = new GameObject("Crate", typeof(BoxCollider)).AddComponent<Rigidbody>();
            crate.useGravity = false;
            // The crate sits 1 m along +x from the bomb, so the blast should push it toward +x.
            crate.transform.position = new Vector3(2f, -3f, 1f);

            // With the 3 s timer, the player is alive at 2.5 s and dead at 3.5 s. By 8.5 s the
            // bomb object is gone.
            EngineLoop.RunSeconds(2.5f);
            Assert.False(DeathController.Instance.PlayerIsDead);
            EngineLoop.RunSeconds(1f);
            Assert.True(DeathController.Instance.PlayerIsDead);
            Assert.True(crate.velocity.x > 0f);
            EngineLoop.RunSeconds(5f);
            Assert.True(bomb == null);
        }
    }
}
