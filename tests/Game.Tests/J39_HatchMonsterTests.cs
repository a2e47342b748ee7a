/*
 * Builds a hatch room, made of a hinged lid over a chute that takes items and fluid, two request
 * cards and two layouts of requested items. It then steps frames to check how the HatchController
 * answers whatever is fed to it. Items carry combination histories, so a request is met by what an
 * item was made from, not only by its own data. The tests read world events as "item verb other"
 * strings, the clips the voice starts, the cards' tick objects and the lid angle. The last test
 * drives the same hatch through BrainControlledModule_HatchMonster.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J39_HatchMonsterTests : GameTest
    {
        MasterHMDAndInputController rig;
        Transform prefabs;
        /// <summary>
        /// Each world event as "item verb other", for example "Cassette ADDED_TO Hatch" when a
        /// Cassette item is taken in, or "Hatch USED" with no other.
        /// </summary>
        List<string> events = new List<string>();
        List<AudioClip> played = new List<AudioClip>();
        /// <summary>
        /// Named data assets. Event strings and card text are compared through these names.
        /// </summary>
        WorldItemData hatchData = Data("Hatch"), plumbus = Data("Plumbus"), fleeb = Data("Fleeb"), juice = Data("Juice"),
            cassette = Data("Cassette"), rewardData = Data("MegaSeed");
        AudioClip receiveClip = Clip("Munch"), acceptClip = Clip("Yum"), rejectClip = Clip("Bleh"), successClip = Clip("Tada");

        HatchController hatch;
        GrabbableHinge lid;
        ItemCollectionZone chute;
        ParticleCollectionZone fluidZone;
        Transform throwEnd;
        HatchRequestPolaroid[] cards;
        HatchRequestedItemLayout cassetteLayout, jobbotLayout;
        GameObject tutorial;
        YouseeksSurfaceSpawner youseeksSpawner;

        static WorldItemData Data(string name)
        {
            WorldItemData data = ScriptableObject.CreateInstance<WorldItemData>();
            data.name = name;
            return data;
        }

        static AudioClip Clip(string name)
        {
            // 4410 samples at 44100 Hz make each clip a tenth of a second, short against the waits
            // the tests use.
            return AudioClip.Create(name, 4410, 1, 44100, false);
        }

        static HatchRequestedItem Request(string name, params WorldItemData[] needed)
        {
            // Names the data an item must be made from, with an empty substitute list that the
            // substitute test replaces.
            HatchRequestedItem request = new HatchRequestedItem(needed, null, name);
            request.substitutes = new HatchItemSubstitute[0];
            return request;
        }

        HatchRequestedItemLayout Layout(string name, GameObject reward, params HatchRequestedItem[] requests)
        {
            HatchRequestedItemLayout layout = ScriptableObject.CreateInstance<HatchRequestedItemLayout>();
            layout.name = name;
            layout.requestedItemList = requests;
            layout.rewardPrefab = reward;
            return layout;
        }

        // The hatch: a lid over a chute that takes items and fluid, two request cards, and the monster's voice.
        void BuildHatch()
        {
            rig = FirstScene.Create();
            WorldEventsManager.Instance.OnEventOccurred += (item, verb, other, amount) => events.Add(item.name + " " + verb + (other != null ? " " + other.name : ""));
            prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            // The first layout asks for a Plumbus with fleeb and a Juice and rewards the MegaSeed
            // template kept under the inactive Prefabs root. The Jobbot layout asks only for a
            // Cassette, has no reward and shows the tutorial image.
            cassetteLayout = Layout("CassetteLayout", Item("MegaSeed", prefabs, Vector3.zero, rewardData).gameObject,
                Request("Plumbus with fleeb", plumbus, fleeb), Request("Juice", juice));
            jobbotLayout = Layout("JobbotLayout", null, Request("Cassette", cassette));
            jobbotLayout.showTutorialImage = true;

            GameObject room = new GameObject("HatchRoom");
            room.SetActive(false);
            GameObject hatchObject = Child(room.transform, "Hatch");
            JobScene.Set(hatchObject.AddComponent<WorldItem>(), "data", hatchData);
            hatch = hatchObject.AddComponent<HatchController>();

            GameObject lidObject = Child(hatchObject.transform, "Lid");
            lidObject.transform.position = new Vector3(0.25f, 1.2f, 1f);
            lidObject.AddComponent<Rigidbody>().isKinematic = true;
            lidObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            lidObject.AddComponent<GrabbableItem>();
            lid = lidObject.AddComponent<GrabbableHinge>();
            JobScene.Set(lid, "axis", IndirectGrabbableController.AxisTypes.Z);

            GameObject chuteObject = Child(hatchObject.transform, "Chute");
            chuteObject.transform.position = new Vector3(0f, 0.5f, 2f);
            // A trigger box with enter and exit events lets the ItemCollectionZone notice items
            // that appear inside it, and the same object's ParticleCollectionZone collects poured
            // fluid.
            BoxCollider trigger = chuteObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = Vector3.one * 0.4f;
            chuteObject.AddComponent<RigidbodyEnterExitTriggerEvents>();
            chute = chuteObject.AddComponent<ItemCollectionZone>();
            fluidZone = chuteObject.AddComponent<ParticleCollectionZone>();
            Transform throwStart = Child(hatchObject.transform, "ThrowStart").transform;
            // Rejected items and rewards start at the chute and are thrown toward ThrowEnd, 0.7 m
            // higher. The tests check that they reach at least its y of 1.2.
            throwStart.position = new Vector3(0f, 0.5f, 2f);
            throwEnd = Child(hatchObject.transform, "ThrowEnd").transform;
            throwEnd.position = new Vector3(0f, 1.2f, 2f);

            Transform cardRack = Child(hatchObject.transform, "Cards").transform;
            // Two cards, one for each request in the first layout. A layout with fewer requests
            // leaves the second card hidden.
            cards = new[] { Card(cardRack), Card(cardRack) };
            tutorial = Child(hatchObject.transform, "Tutorial");
            AudioSourceHelper voice = Child(hatchObject.transform, "Voice").AddComponent<AudioSourceHelper>();
            // Logs each clip as the voice starts it, so the tests can count accept, reject,
            // receive and success clips.
            voice.OnPlayStarted += (source, clip) => played.Add(clip);

            JobScene.Set(hatch, "itemCollectionZone", chute);
            JobScene.Set(hatch, "fluidCollectionZone", fluidZone);
            JobScene.Set(hatch, "myWorldItem", hatchObject.GetComponent<WorldItem>());
            JobScene.Set(hatch, "hatchHinge", lid);
            JobScene.Set(hatch, "throwStartPoint", throwStart);
            JobScene.Set(hatch, "throwEndPoint", throwEnd);
            JobScene.Set(hatch, "rewardItemDatas", new List<WorldItemData> { rewardData });
            JobScene.Set(hatch, "shredLorvevelAudioSource", voice);
            JobScene.Set(hatch, "successClips", new[] { successClip });
            JobScene.Set(hatch, "receiveClips", new[] { receiveClip });
            JobScene.Set(hatch, "rejectClips", new[] { rejectClip });
            JobScene.Set(hatch, "acceptClips", new[] { acceptClip });
            // This is the starting layout. After the reward, the first test sees the hatch move on
            // to the Jobbot layout.
            JobScene.Set(hatch, "initialRequestedItemList", cassetteLayout);
            JobScene.Set(hatch, "requestPolaroidParent", cardRack);
            JobScene.Set(hatch, "tutorialImage", tutorial);
            JobScene.Set(hatch, "cassetteItemLayout", cassetteLayout);
            JobScene.Set(hatch, "jobbotItemLayout", jobbotLayout);

            HatchYouseeksSpawnerController spawnerController = hatchObject.AddComponent<HatchYouseeksSpawnerController>();
            youseeksSpawner = Child(room.transform, "Floor").AddComponent<YouseeksSurfaceSpawner>();
            // Starts disabled. The asserts show the spawner controller turning it on while the lid
            // is closed and off once the lid is opened.
            youseeksSpawner.enabled = false;
            JobScene.Set(spawnerController, "hatchHinge", lid);
            JobScene.Set(spawnerController, "spawner", youseeksSpawner);
            room.SetActive(true);
            // Half a second lets the hatch lay out its first cards before any test reads them.
            EngineLoop.RunSeconds(0.5f);
        }

        static HatchRequestPolaroid Card(Transform rack)
        {
            GameObject card = Child(rack, "Polaroid");
            HatchRequestPolaroid polaroid = card.AddComponent<HatchRequestPolaroid>();
            MeshRenderer image = card.AddComponent<MeshRenderer>();
            image.material = new Material((Shader)null);
            JobScene.Set(polaroid, "imageMesh", image);
            JobScene.Set(polaroid, "textMesh", Child(card.transform, "Text").AddComponent<TMPro.TextMeshPro>());
            // The tests find this child by the name Tick and read whether it is active to see that
            // a card's request is done.
            JobScene.Set(polaroid, "completedObject", Child(card.transform, "Tick"));
            return polaroid;
        }

        // A pickup, made from the given ingredients when any are given.
        static PickupableItem Item(string name, Transform parent, Vector3 position, WorldItemData data, params WorldItemData[] ingredients)
        {
            GameObject item = Child(parent, name);
            item.transform.position = position;
            item.AddComponent<Rigidbody>().isKinematic = true;
            item.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            JobScene.Set(item.AddComponent<WorldItem>(), "data", data);
            // The first two ingredients become one combination record. FeedWithLongHistory adds
            // further records afterward.
            if (ingredients.Length > 0)
            {
                item.AddComponent<CombinatedItemController>().AddCombination(null, ingredients[0], ingredients.Length > 1 ? ingredients[1] : null);
            }
            return item.AddComponent<PickupableItem>();
        }

        static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        // The right hand takes the lid and turns it from one angle to another about its hinge.
        void TurnLid(float from, float to)
        {
            Transform hand = rig.Hands[1].transform;
            Debug_TrackedInputController input = hand.GetComponent<Debug_TrackedInputController>();
            hand.position = lid.transform.position + Quaternion.Euler(0f, 0f, from) * new Vector3(0.08f, 0f, 0f);
            EngineLoop.RunFrames(3);
            input.isGrabbing = true;
            EngineLoop.RunFrames(2);
            for (int i = 1; i <= 10; i++)
            {
                hand.position = lid.transform.position + Quaternion.Euler(0f, 0f, Mathf.Lerp(from, to, i / 10f)) * new Vector3(0.08f, 0f, 0f);
                EngineLoop.RunFrames(1);
            }
            input.isGrabbing = false;
            EngineLoop.RunFrames(2);
            hand.position = Vector3.zero;
        }

        // Drops an item into the chute.
        PickupableItem Feed(WorldItemData data, params WorldItemData[] ingredients)
        {
            // Made inside the chute with no parent. Three frames let the trigger see it and the
            // hatch take it in.
            PickupableItem item = Item(data.name, null, chute.transform.position, data, ingredients);
            EngineLoop.RunFrames(3);
            return item;
        }

        // Its history holds juice, plumbus and fleeb, then the cassette, the reward, the hatch and Grumbo.
        PickupableItem FeedWithLongHistory(string name)
        {
            PickupableItem item = Item(name, null, chute.transform.position, juice, plumbus, fleeb);
            CombinatedItemController history = item.GetComponent<CombinatedItemController>();
            // After these two records the item has three combination records with six ingredients
            // in all, besides its own Juice data.
            history.AddCombination(null, cassette, rewardData);
            history.AddCombination(null, hatchData, Data("Grumbo"));
            EngineLoop.RunFrames(3);
            return item;
        }

        [Fact]
        public void FeedingEveryRequestedItemTicksTheCardsThrowsTheRewardAndLoadsTheNextLayout()
        {
            BuildHatch();
            Assert.Equal("Plumbus with fleeb", cards[0].CurrItemRequest.itemName);
            // The lid starts at 0 with the spawner on. Opening it to 90 degrees gives 1, stops the
            // spawner and raises "Hatch ACTIVATED".
            Assert.Equal(0f, lid.NormalizedAxisValue);
            Assert.True(youseeksSpawner.enabled);
            TurnLid(0f, 90f);
            Assert.Equal(1f, lid.NormalizedAxisValue);
            Assert.False(youseeksSpawner.enabled);
            Assert.Contains("Hatch ACTIVATED", events);

            // A Cassette made from plumbus and fleeb meets the first card. Once taken it is
            // destroyed, so it compares false through UnityEngine.Object's bool conversion.
            PickupableItem first = Feed(cassette, plumbus, fleeb);
            Assert.False(first);
            Assert.Contains("Cassette ADDED_TO Hatch", events);
            Assert.Contains("Hatch USED", events);
            // After 2.5 s only the first card is ticked, the lid is still open and the accept clip
            // has played.
            EngineLoop.RunSeconds(2.5f);
            Assert.True(cards[0].transform.Find("Tick").gameObject.activeSelf);
            Assert.False(cards[1].transform.Find("Tick").gameObject.activeSelf);
            Assert.Equal(1f, lid.NormalizedAxisValue);
            Assert.Contains(acceptClip, played);

            // A juice item made from juice meets the second card, and with both cards done the
            // reward is thrown out.
            Feed(juice, juice);
            EngineLoop.RunSeconds(3.5f);
            // FindObjectsOfType skips inactive objects, so the MegaSeed template under Prefabs is
            // not found; only a thrown copy is.
            WorldItem reward = System.Array.Find(Object.FindObjectsOfType<WorldItem>(), w => w.Data == rewardData);
            Assert.NotNull(reward);
            Assert.True(reward.transform.position.y >= throwEnd.position.y);
            Assert.Contains(successClip, played);

            // Two seconds later the lid has closed and the Jobbot layout is loaded: one Cassette
            // card, the second card hidden and the tutorial shown.
            EngineLoop.RunSeconds(2f);
            Assert.Equal(0f, lid.NormalizedAxisValue);
            Assert.Equal("Cassette", cards[0].CurrItemRequest.itemName);
            Assert.False(cards[1].gameObject.activeSelf);
            Assert.True(tutorial.activeSelf);
        }

        [Fact]
        public void FluidIsNeverAcceptedAndRejectedAtMostOnceInFourSeconds()
        {
            BuildHatch();
            // Fluid needs the impact manager and an impact zone on the chute so that poured
            // particles register where they land.
            new GameObject("FluidImpactParticleManager").AddComponent<FluidImpactParticleManager>();
            chute.gameObject.AddComponent<ParticleImpactZone>();
            TurnLid(0f, 90f);
            // Four seconds pass with the lid open before the juice tap is built and switched on.
            EngineLoop.RunSeconds(4f);
            GameObject spout = new GameObject("Tap");
            spout.SetActive(false);
            spout.transform.position = chute.transform.position + new Vector3(0f, 0.5f, 0f);
            GravityDispensingItem tap = spout.AddComponent<GravityDispensingItem>();
            ParticleSystem stream = Child(spout.transform, "Stream").AddComponent<ParticleSystem>();
            stream.gravityModifier = 1f;
            JobScene.Set(tap, "fluidToDispense", juice);
            JobScene.Set(tap, "pourAngle", 0f);
            JobScene.Set(tap, "particleEffect", stream);
            spout.SetActive(true);

            // Within 3 s of pouring, fluid has been collected and the reject clip has played once.
            // By 4.5 s it has played a second time, and no event ever adds the juice to the hatch.
            EngineLoop.RunSeconds(3f);
            Assert.True(fluidZone.GetTotalQuantity() > 0f);
            Assert.Single(played.FindAll(c => c == rejectClip));
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal(2, played.FindAll(c => c == rejectClip).Count);
            Assert.DoesNotContain("Juice ADDED_TO Hatch", events);
        }

        [Fact]
        public void AnItemNoCardAsksForIsThrownBackOutWithARejectClip()
        {
            BuildHatch();
            TurnLid(0f, 90f);
            // A Cassette made from plumbus alone lacks the fleeb, and a plain fleeb has no
            // history. The chute takes both in with the receive clip.
            PickupableItem wrong = Feed(cassette, plumbus);
            PickupableItem plain = Feed(fleeb);
            Assert.False(wrong.gameObject.activeSelf);
            Assert.False(plain.gameObject.activeSelf);
            Assert.Contains(receiveClip, played);

            // The rejects come back one after another. The first is thrown above ThrowEnd by 1.5 s
            // with the reject clip, the second by 2.5 s, and the hatch never reports USED.
            EngineLoop.RunSeconds(1.5f);
            Assert.True(wrong.gameObject.activeSelf);
            Assert.True(wrong.transform.position.y >= throwEnd.position.y);
            Assert.Contains(rejectClip, played);
            EngineLoop.RunSeconds(1f);
            Assert.True(plain.gameObject.activeSelf);
            Assert.DoesNotContain("Hatch USED", events);
        }

        [Fact]
        public void AcceptedSubstitutesCountButTooManyExtraIngredientsDoNot()
        {
            BuildHatch();
            // Lets juice stand in for fleeb, on the first request only.
            HatchItemSubstitute substitute = new HatchItemSubstitute();
            JobScene.Set(substitute, "expectedItem", fleeb);
            JobScene.Set(substitute, "acceptedSubstitutions", new[] { juice });
            cassetteLayout.requestedItemList[0].substitutes = new[] { substitute };
            TurnLid(0f, 90f);

            // The long-history item is taken in, but with six ingredients it meets neither card
            // and raises no USED.
            PickupableItem stuffed = FeedWithLongHistory("Smoothie");
            Assert.False(stuffed.gameObject.activeSelf);
            Assert.DoesNotContain("Hatch USED", events);

            // Plumbus with juice meets the first card through the substitute and is taken in.
            PickupableItem swapped = Feed(cassette, plumbus, juice);
            Assert.False(swapped);
            Assert.Contains("Cassette ADDED_TO Hatch", events);
        }

        [Fact]
        public void AnItemWithTooManyExtrasForOneCardStillFillsALaterCardSharingItsItems()
        {
            BuildHatch();
            // The second card now needs plumbus, fleeb and juice, all of which the long-history
            // item carries.
            cassetteLayout.requestedItemList[1].requiredItemDatas = new[] { plumbus, fleeb, juice };
            TurnLid(0f, 90f);

            // This item fills the second card, not the first, and its event names the item's own
            // Juice data.
            PickupableItem mixed = FeedWithLongHistory("Punch");
            Assert.False(mixed);
            Assert.Contains("Juice ADDED_TO Hatch", events);
            Assert.Contains("Hatch USED", events);
            EngineLoop.RunSeconds(2.5f);
            Assert.False(cards[0].transform.Find("Tick").gameObject.activeSelf);
            Assert.True(cards[1].transform.Find("Tick").gameObject.activeSelf);
        }

        [Fact]
        public void BrainEffectsSetOrClearTheLayoutThrowItemsAndUnlockTheHatch()
        {
            BuildHatch();
            GameObject brainObject = new GameObject("HatchBrain");
            brainObject.SetActive(false);
            BrainControlledModule_HatchMonster module = brainObject.AddComponent<BrainControlledModule_HatchMonster>();
            JobScene.Set(module, "hatch", hatch);
            JobScene.Set(module, "hatchGrabbable", lid.Grabbable);
            brainObject.SetActive(true);
            // Disabled so that the assertion after UnlockHatch shows the module enabling it again.
            lid.Grabbable.enabled = false;
            int completed = 0;
            // One effect instance is passed to all four module calls, and each completion adds
            // one, so the four calls must end at four.
            BrainEffectInstance effect = new BrainEffectInstance(new BrainEffect(), null);
            effect.OnEffectCompleted += e => completed++;

            // Setting the Jobbot layout shows one Cassette card, hides the second and shows the
            // tutorial. Clearing the layout then hides the cards and the tutorial.
            module.SetRequestedItemLayout(effect, jobbotLayout);
            EngineLoop.RunFrames(2);
            Assert.Equal("Cassette", cards[0].CurrItemRequest.itemName);
            Assert.False(cards[1].gameObject.activeSelf);
            Assert.True(tutorial.activeSelf);

            module.ClearRequestedItemLayout(effect);
            EngineLoop.RunFrames(2);
            Assert.False(cards[0].gameObject.activeSelf);
            Assert.False(tutorial.activeSelf);

            // A thrown item waits for the closed hatch to be opened.
            module.UnlockHatch(effect);
            Assert.True(lid.Grabbable.enabled);
            // Because FindObjectsOfType skips the inactive template, finding no MegaSeed after 2 s
            // means nothing has been spawned yet. Finding one 1.5 s after the lid opens means the
            // throw has happened.
            module.ThrowItemOut(effect, cassetteLayout.rewardPrefab);
            EngineLoop.RunSeconds(2f);
            Assert.Null(System.Array.Find(Object.FindObjectsOfType<WorldItem>(), w => w.Data == rewardData));
            TurnLid(0f, 90f);
            EngineLoop.RunSeconds(1.5f);
            Assert.NotNull(System.Array.Find(Object.FindObjectsOfType<WorldItem>(), w => w.Data == rewardData));
            Assert.Equal(4, completed);
        }
    }
}
