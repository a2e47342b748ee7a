/*
 * Tests eating: bites taken by holding food to the player's mouth, nested edible items, an NPC
 * head's eat, drink and puke animations, a menu that loads a scene only for a listed mouth, and
 * food that makes the player's hands grow. Food builds an edible item with one child per bite
 * stage. HoldAndBite moves a hand between its resting spot and the rig's head. Results are read
 * from stage visibility, world events, consumption callbacks, animator states and the active
 * scene.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.J18SceneData;

namespace Game.Tests
{
    public class J19_EatingTests : GameTest
    {
        // Food with one bite-stage mesh per bite.
        static EdibleItem Food(string name, Vector3 position, WorldItemData data, int bites, System.Action<GameObject> fill = null)
        {
            // Stage children are made in order, as the first children of the item; the burger test
            // expects only the first to be active at the start and only the last after two of
            // three bites.
            return Item(name, position, data, go =>
            {
                GameObject[] stages = new GameObject[bites];
                for (int i = 0; i < bites; i++)
                {
                    stages[i] = new GameObject(name + "Stage" + i);
                    stages[i].transform.SetParent(go.transform, false);
                }
                EdibleItem edible = go.AddComponent<EdibleItem>();
                JobScene.Set(edible, "pickupableItem", go.GetComponent<PickupableItem>());
                JobScene.Set(edible, "totalNumOfBites", bites);
                JobScene.Set(edible, "biteProgression", stages);
                if (fill != null)
                {
                    fill(go);
                }
            }).GetComponent<EdibleItem>();
        }

        // The hand takes what is at its position, then holds it up to the player's mouth and back for each bite.
        static void HoldAndBite(MasterHMDAndInputController rig, HandController hand, int bites)
        {
            // The hand alternates between the head and this resting spot, two frames at each, once
            // per bite; the tests expect one bite for each round trip.
            Vector3 rest = hand.transform.position;
            EngineLoop.RunFrames(2);
            SetGrabbing(hand, true);
            EngineLoop.RunFrames(2);
            for (int i = 0; i < bites; i++)
            {
                hand.transform.position = rig.Head.transform.position;
                EngineLoop.RunFrames(2);
                hand.transform.position = rest;
                EngineLoop.RunFrames(2);
            }
        }

        /// <summary>
        /// Two bites on a three-stage burger should raise two BITE_TAKEN events and show the last
        /// stage, with the burger still in hand and nothing consumed. The third bite destroys it,
        /// empties the hand, reports its data consumed once and leaves a wrapper copy.
        /// </summary>
        [Fact]
        public void BitesHeldToTheMouthShowEachStageAndTheLastOneLeavesTheWrapper()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            HandController hand = rig.Hands[1];
            WorldItemData burgerData = Asset<WorldItemData>("Burger");
            GameObject wrapper = Item("Wrapper", new Vector3(0f, -50f, 0f));
            EdibleItem burger = Food("Burger", hand.transform.position, burgerData, 3, go =>
            {
                CreateObjectWhenEaten create = go.AddComponent<CreateObjectWhenEaten>();
                JobScene.Set(create, "spawnedObjectPrefab", wrapper);
                JobScene.Set(create, "offset", new Vector3(0f, 0.1f, 0f));
            });
            // Stages are read by child index, which matches the order Food created them in.
            GameObject[] stages = { burger.transform.GetChild(0).gameObject, burger.transform.GetChild(1).gameObject, burger.transform.GetChild(2).gameObject };
            List<WorldItemData> consumed = new List<WorldItemData>();
            rig.Head.GetComponent<MouthController>().OnWorldItemDataConsumed += (data, fluid) => consumed.Add(data);
            Assert.Equal(new[] { true, false, false }, System.Array.ConvertAll(stages, s => s.activeSelf));

            List<string> events = Events(burgerData, () => HoldAndBite(rig, hand, 2));

            Assert.Equal(new[] { "BITE_TAKEN", "BITE_TAKEN" }, events);
            Assert.Equal(new[] { false, false, true }, System.Array.ConvertAll(stages, s => s.activeSelf));
            Assert.Equal(burger.PickupableItem, hand.InteractionHandController.CurrGrabbedItem);
            Assert.Empty(consumed);

            HoldAndBite(rig, hand, 1);

            Assert.False(burger);
            Assert.Null(hand.InteractionHandController.CurrGrabbedItem);
            Assert.Equal(new[] { burgerData }, consumed);
            GameObject left = GameObject.Find("Wrapper(Clone)");
            // The wrapper copy is expected at the head's position minus the 0.1 y offset set on
            // CreateObjectWhenEaten.
            Assert.Equal(rig.Head.transform.position - new Vector3(0f, 0.1f, 0f), left.transform.position);
        }

        /// <summary>
        /// Bites on the plate go to the cake inside it, so the plate's count stays 0 while the
        /// cake's reaches 2; the third returns ItemConsumed with both fully consumed. Another bite
        /// on the eaten cake gives NoBite, and both are destroyed after a frame.
        /// </summary>
        [Fact]
        public void AConsumedItemGivesNoBiteAndOnlyTheFullestPieceIsBitten()
        {
            // A bare MouthController is enough here because TakeBite is called directly, without a
            // hand or a head.
            MouthController mouth = new GameObject("Mouth").AddComponent<MouthController>();
            EdibleItem plate = Food("Plate", Vector3.zero, null, 1);
            EdibleItem cake = Food("Cake", Vector3.zero, null, 3);
            plate.AddChildEdibleItem(cake);

            Assert.Equal(EdibleItem.BiteResultType.BiteTaken, plate.TakeBite(mouth));
            Assert.Equal(new[] { 0, 1 }, new[] { plate.NumBitesTaken, cake.NumBitesTaken });
            Assert.Equal(EdibleItem.BiteResultType.BiteTaken, plate.TakeBite(mouth));
            Assert.Equal(new[] { 0, 2 }, new[] { plate.NumBitesTaken, cake.NumBitesTaken });
            Assert.Equal(EdibleItem.BiteResultType.ItemConsumed, plate.TakeBite(mouth));
            Assert.True(plate.IsFullyConsumed && cake.IsFullyConsumed);
            Assert.Equal(EdibleItem.BiteResultType.NoBite, cake.TakeBite(mouth));
            EngineLoop.RunFrames(1);

            Assert.False(plate);
            Assert.False(cake);
        }

        /// <summary>
        /// The static head shows while at rest. A cookie brought to the head swaps in the animated
        /// head playing Eat, and the static head is back within 1.8 s. Two pours of the listed
        /// fluid play Drink and then Puke with particles; Idle follows 0.3 s later, and the static
        /// head returns 1.8 s after that.
        /// </summary>
        [Fact]
        public void TheHeadPlaysEatDrinkAndPukeThenTurnsStaticAgain()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            WorldItemData slime = Asset<WorldItemData>("Slime");
            WorldItemDataCollection sickening = Asset<WorldItemDataCollection>("Sickening");
            sickening.Collection.Add(slime);
            GameObject head = null, animated = null, still = null;
            ParticleSystem pukeParticles = null;
            ParticleCollectionZone drinking = null;
            Build("NpcHead", new Vector3(0f, 1.2f, 1f), go =>
            {
                head = go;
                go.AddComponent<Rigidbody>().isKinematic = true;
                go.AddComponent<SphereCollider>().isTrigger = true;
                go.AddComponent<HeadController>();
                drinking = go.AddComponent<ParticleCollectionZone>();
                MouthController mouth = go.AddComponent<MouthController>();
                JobScene.Set(mouth, "drinkingCollectionZone", drinking);
                ItemConsumptionEffect barf = go.AddComponent<ItemConsumptionEffect>();
                pukeParticles = new GameObject("Puke").AddComponent<ParticleSystem>();
                // The particles are stopped at once so the test can tell that the puke effect is
                // what started them.
                pukeParticles.Stop();
                JobScene.Set(barf, "mouthController", mouth);
                JobScene.Set(barf, "worldItemDataCollection", sickening);
                JobScene.Set(barf, "numFluidUnitsToActivate", 2);
                JobScene.Set(barf, "particleEffect1", pukeParticles);
                // An empty array, so the effect has no custom consumption clips to play.
                JobScene.Set(barf, "customConsumptionAudioClip", new AudioClip[0]);
                animated = new GameObject("AnimatedHead");
                animated.AddComponent<Animator>();
                still = new GameObject("StaticHead");
                SkinnedMeshRenderer face = new GameObject("Face").AddComponent<SkinnedMeshRenderer>();
                face.sharedMesh = new Mesh();
                HeadAnimationController animation = go.AddComponent<HeadAnimationController>();
                JobScene.Set(animation, "headAnimator", animated.GetComponent<Animator>());
                JobScene.Set(animation, "staticHead", still);
                JobScene.Set(animation, "dynamicFace", face);
                JobScene.Set(animation, "mouthController", mouth);
                JobScene.Set(animation, "drinkingCollectionZone", drinking);
                JobScene.Set(animation, "barfEffect", barf);
            });
            Animator animator = animated.GetComponent<Animator>();
            Assert.True(still.activeSelf);
            Assert.False(animated.activeSelf);
            HandController hand = rig.Hands[0];
            Food("Cookie", hand.transform.position, null, 2);
            EngineLoop.RunFrames(2);
            SetGrabbing(hand, true);
            EngineLoop.RunFrames(2);

            // The hand carrying the cookie is moved onto the head's trigger collider.
            hand.transform.position = head.transform.position;
            EngineLoop.RunFrames(2);

            Assert.True(animated.activeSelf);
            Assert.False(still.activeSelf);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Eat"));
            EngineLoop.RunSeconds(1.8f);
            Assert.True(still.activeSelf);

            // The first pour is expected to play Drink only; the second identical pour is the one
            // that starts the puke.
            drinking.ApplyParticleQuantity(slime, 10f, 20f);
            EngineLoop.RunFrames(1);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Drink"));
            Assert.False(pukeParticles.isPlaying);
            drinking.ApplyParticleQuantity(slime, 10f, 20f);
            EngineLoop.RunFrames(1);

            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Puke"));
            Assert.True(pukeParticles.isPlaying);
            EngineLoop.RunSeconds(0.3f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            EngineLoop.RunSeconds(1.8f);
            Assert.True(still.activeSelf);
            Assert.False(animated.activeSelf);
        }

        /// <summary>
        /// Both one-bite menus list only the player's head data as a valid mouth. Eaten by the NPC
        /// head, the scene stays; eaten by the player's head, LivingRoom becomes the active scene
        /// within 1.5 s.
        /// </summary>
        [Fact]
        public void OnlyAListedMouthEatingTheMenuLoadsTheLivingRoom()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            WorldItemData headData = rig.Head.WorldItem.Data;
            GameObject npcHead = Build("NpcHead", Vector3.zero, go =>
            {
                JobScene.Set(go.AddComponent<WorldItem>(), "data", Asset<WorldItemData>("NpcHead"));
                go.AddComponent<HeadController>();
                go.AddComponent<MouthController>();
            });
            // Two separate menus are used because each one is used up by its single bite.
            EdibleItem menuFor = Food("Menu", Vector3.zero, null, 1, go => JobScene.Set(go.AddComponent<MenuWhenEaten>(), "validMouthWorldItems", new List<WorldItemData> { headData }));
            EdibleItem menuAgain = Food("Menu2", Vector3.zero, null, 1, go => JobScene.Set(go.AddComponent<MenuWhenEaten>(), "validMouthWorldItems", new List<WorldItemData> { headData }));
            EngineLoop.RunFrames(2);

            menuFor.TakeBite(npcHead.GetComponent<MouthController>());
            EngineLoop.RunSeconds(1.5f);
            Assert.NotEqual("LivingRoom", SceneManager.GetActiveScene().name);

            menuAgain.TakeBite(rig.Head.GetComponent<MouthController>());
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal("LivingRoom", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Hand 0 holds a cup while hand 1 feeds the glob. After the bite, the glob is gone, hand 0
        /// holds nothing, the cup is out of hand, both hand models play the grow state on animator
        /// layer 1, and the grow clip plays.
        /// </summary>
        [Fact]
        public void ThePlayerEatingTheGlobDropsWhatTheHandsHoldAndGrowsThem()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            AudioClip grow = Clip("Grow");
            Animator[] models = { rig.Hands[0].transform.Find("HandModel").GetComponent<Animator>(), rig.Hands[1].transform.Find("HandModel").GetComponent<Animator>() };
            GameObject held = Item("Cup", rig.Hands[0].transform.position);
            EdibleItem glob = Food("Glob", rig.Hands[1].transform.position, null, 1, go =>
            {
                GrowHandsWhenEaten growHands = go.AddComponent<GrowHandsWhenEaten>();
                JobScene.Set(growHands, "edible", go.GetComponent<EdibleItem>());
                JobScene.Set(growHands, "playerData", rig.Head.WorldItem.Data);
                JobScene.Set(growHands, "handGrowClip", grow);
            });
            // Hand 0's grab is processed during the frames that HoldAndBite runs.
            SetGrabbing(rig.Hands[0], true);
            HoldAndBite(rig, rig.Hands[1], 1);

            Assert.False(glob);
            Assert.Null(rig.Hands[0].InteractionHandController.CurrGrabbedItem);
            Assert.False(held.GetComponent<PickupableItem>().IsCurrInHand);
            Assert.All(models, m => Assert.True(m.GetCurrentAnimatorStateInfo(1).IsName("MortyHand_Grow")));
            Assert.True(IsPlaying(grow));
        }
    }
}
