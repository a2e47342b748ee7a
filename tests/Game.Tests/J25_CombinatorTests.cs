/*
 * Runs the two-pad combinator machine from end to end. The constructor loads the item and outcome
 * assets. Build assembles the machine's objects and wires them into a CombinatorController by
 * field name, and Put drops items onto the pads. Each scene test then presses the go button
 * through the rig and checks the delivered item, events, clips, status text and materials. Two
 * tests call the data matrix directly to check how pair rules, single-item rules and the
 * second-option flag pick an outcome. Handler tests pass one handled combination, which replaces
 * the recipe so that a CombinatorCombinationHandler builds the result.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.J25Scene;

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh rig and event log from the constructor; the mutable fields below are
    /// filled by Build so that tests can reach the parts they assert on.
    /// </summary>
    public class J25_CombinatorTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        /// <summary>
        /// Lamp and Sock make up the pair rule that Build installs, LampSock is what the recipe
        /// makes, and Crystal is the data given to the crystal and rock handlers and has no rule of
        /// its own.
        /// </summary>
        readonly WorldItemData lamp, sock, result, crystal;
        /// <summary>
        /// The Fused outcome keys the pair rule, the recipe, every handled combination and the
        /// unlock set, so all of them meet on this one asset.
        /// </summary>
        readonly CombinatorOutcomeData outcome;
        CombinatorController combinator;
        PushableButton button;
        TextMeshPro status;
        Renderer buttonRenderer, glowLeft, highlightLeft;
        Material ready, cooldown, emisBlue, emisOff;
        AudioClip success, fail;
        Transform delivery;
        /// <summary>
        /// Build hands this same list to the controller, so sets added before Build are the ones
        /// the controller receives.
        /// </summary>
        List<UnlockableCombinationSet> unlockSets = new List<UnlockableCombinationSet>();
        ParticleSystem lockedPfx;

        public J25_CombinatorTests()
        {
            rig = FirstScene.Create();
            // Collects event strings such as "Lamp COMBINATED_WITH Sock", which the tests look for
            // with Contains.
            events = JobScene.Events();
            lamp = JobScene.Asset<WorldItemData>("Lamp");
            sock = JobScene.Asset<WorldItemData>("Sock");
            result = JobScene.Asset<WorldItemData>("LampSock");
            crystal = JobScene.Asset<WorldItemData>("Crystal");
            outcome = JobScene.Asset<CombinatorOutcomeData>("Fused");
        }

        // A pad: a trigger that collects items and detects body parts.
        static GameObject Pad(GameObject root, string name, Vector3 at)
        {
            // The pad is created inactive and activated last, so all of its trigger components are
            // present when it wakes.
            GameObject pad = Child(root, name, at, false);
            BoxCollider box = pad.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // Makes a 0.3 cube around the pad centre. Put places items at exactly the pad's world
            // position, so they start inside this trigger.
            box.size = Vector3.one * 0.3f;
            pad.AddComponent<RigidbodyEnterExitTriggerEvents>();
            pad.AddComponent<ItemCollectionZone>();
            pad.AddComponent<BodyPartDetectionZone>();
            pad.SetActive(true);
            return pad;
        }

        /// <summary>
        /// Builds a two-item rule by setting its fields by name. The matrix test shows that a
        /// lookup of (sock, lamp) still hits this (lamp, sock) rule, and that a reversed duplicate
        /// pair is reported.
        /// </summary>
        static CombinatorMatchPairData Pair(WorldItemData a, WorldItemData b, CombinatorOutcomeData o)
        {
            CombinatorMatchPairData pair = new CombinatorMatchPairData();
            JobScene.Set(pair, "worldItemData1", a);
            JobScene.Set(pair, "worldItemData2", b);
            JobScene.Set(pair, "outcome", o);
            return pair;
        }

        /// <summary>
        /// A rule keyed on one item that matches whatever lies on the other pad.
        /// </summary>
        static CombinatorMatchData Single(WorldItemData a, CombinatorOutcomeData o)
        {
            CombinatorMatchData single = new CombinatorMatchData();
            JobScene.Set(single, "worldItemData1", a);
            JobScene.Set(single, "outcome", o);
            return single;
        }

        /// <summary>
        /// Loads the Matrix asset, replaces both rule lists and then calls Init, so Init sees the
        /// lists set just before it. The matrix test counts one "Duplicate key found" error per
        /// repeated key.
        /// </summary>
        static CombinatorDataMatrix Matrix(CombinatorMatchPairData[] pairs, params CombinatorMatchData[] singles)
        {
            CombinatorDataMatrix m = JobScene.Asset<CombinatorDataMatrix>("Matrix");
            JobScene.Set(m, "combinatorMatchPairCollection", pairs.ToList());
            JobScene.Set(m, "combinatorMatchAnythingCollection", singles.ToList());
            m.Init();
            return m;
        }

        // The machine as its scene holds it: two pads, the go button, glow planes, the status text and the
        // materializer, with a pair rule Lamp + Sock -> Fused whose recipe makes a LampSock.
        void Build(params HandledCombination[] handled)
        {
            // With the root at x 10, the pads land at world (9.5, 1, 0) and (10.5, 1, 0).
            GameObject root = Child(null, "Combinator", new Vector3(10f, 0f, 0f), false);
            root.AddComponent<Animator>();
            GameObject left = Pad(root, "LeftPad", new Vector3(-0.5f, 1f, 0f));
            GameObject right = Pad(root, "RightPad", new Vector3(0.5f, 1f, 0f));
            GameObject cap = Child(root, "GoButton", new Vector3(0f, 1f, 1f), false);
            cap.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            button = cap.AddComponent<PushableButton>();
            cap.SetActive(true);
            status = Child(root, "Status", Vector3.zero).AddComponent<TextMeshPro>();
            GameObject pad = Child(root, "Materializer", Vector3.zero, false);
            // The delivery spot is one metre in front of the root at height 1, and the success and
            // enlarge tests expect the result exactly here.
            delivery = Child(null, "DeliveryLocation", new Vector3(10f, 1f, -1f)).transform;
            PackageDeliveryTeleportSystem materializer = Add<PackageDeliveryTeleportSystem>(pad, "deliveryLocation", delivery, "wireframeMaterial", Mat("Wireframe"));
            pad.SetActive(true);

            ready = Mat("Ready");
            cooldown = Mat("Cooldown");
            emisBlue = Mat("Blue");
            emisOff = Mat("Off");
            success = JobScene.Clip("Success", 1f);
            fail = JobScene.Clip("Fail", 1f);
            // The button starts with the ready material. The success test expects cooldown right
            // after a push and ready again three seconds later.
            buttonRenderer = Lit(root, "ButtonLight", ready);
            glowLeft = Lit(root, "GlowLeft");
            // The highlight starts off, and the glow test expects it to turn blue while the left
            // pad holds an item.
            highlightLeft = Lit(root, "HighlightLeft", emisOff);
            lockedPfx = Child(root, "LockedPfx", Vector3.zero).AddComponent<ParticleSystem>();
            // The recipe ties Fused to a LampSock prefab. It goes into the recipe list only when
            // no handled combinations are passed, so handler tests get their result from the
            // handler alone.
            RecipeCombination recipe = new RecipeCombination();
            JobScene.Set(recipe, "outcomeData", outcome);
            JobScene.Set(recipe, "prefab", Prefab(Item(result.name, Vector3.zero, result)));

            // Alternating field names and values that Add applies to the controller. Each name has
            // to match a controller field as written, "errrorText" included.
            object[] fields =
            {
                "collectionZoneLeft", left.GetComponent<ItemCollectionZone>(), "collectionZoneRight", right.GetComponent<ItemCollectionZone>(),
                "bodyPartDetectionZoneLeft", left.GetComponent<BodyPartDetectionZone>(), "bodyPartDetectionZoneRight", right.GetComponent<BodyPartDetectionZone>(),
                "goButton", button, "buttonRenderer", buttonRenderer, "readyMaterial", ready, "cooldownMaterial", cooldown,
                "glowPlaneLeft", glowLeft, "glowPlaneRight", Lit(root, "GlowRight"),
                "tubeLeftRenderer", Lit(root, "TubeLeft"), "tubeRightRenderer", Lit(root, "TubeRight"),
                "resultPadLeftHighlight", highlightLeft, "resultPadRightHighlight", Lit(root, "HighlightRight", emisOff),
                "emisYellow", Mat("Yellow"), "emisBlue", emisBlue, "emisOff", emisOff,
                "successCombineClip", success, "failCombineClip", fail, "materializer", materializer,
                "combinatorDataMatrix", Matrix(new[] { Pair(lamp, sock, outcome) }), "recipes", handled.Length == 0 ? new List<RecipeCombination> { recipe } : new List<RecipeCombination>(),
                "handledCombinations", handled.ToList(), "removalOrder", JobScene.Asset<CombinatorTypeRemovalOrder>("RemovalOrder"),
                "unlockableCombinationSets", unlockSets, "lockedCombinationPFX", new[] { lockedPfx }, "statusText", status, "idleText", "READY", "comboText", "COMBINATED!", "errrorText", "ERROR",
            };
            // The controller is added while the root is still inactive, so every field is set
            // before it wakes.
            combinator = Add<CombinatorController>(root, fields);
            root.SetActive(true);
            EngineLoop.RunFrames(1);
        }

        // An item the player puts on a pad.
        GameObject Put(WorldItemData data, float x, System.Action<GameObject> parts = null)
        {
            // The item's x is the root's 10 plus the given offset at height 1, so -0.5 lands on
            // the left pad at 9.5 and 0.5 on the right pad at 10.5.
            GameObject item = Item(data.name, new Vector3(10f + x, 1f, 0f), data);
            // The optional callback adds extra components, such as a mesh, audio or a swap
            // controller, before the item activates.
            parts?.Invoke(item);
            item.SetActive(true);
            // Two frames pass so the pad trigger can register the new item before the caller
            // presses anything.
            EngineLoop.RunFrames(2);
            return item;
        }

        static WorldItem Made(WorldItemData data)
        {
            // Matches on data and also requires a CombinatedItemController, which tells the
            // machine's output apart from items placed by Put. It returns null when there is no
            // match.
            return Object.FindObjectsOfType<WorldItem>().FirstOrDefault(w => w.Data == data && w.GetComponent<CombinatedItemController>() != null);
        }

        [Fact]
        public void PushingGoWithAPairOnThePadsDeliversTheRecipeResultWithItsHistory()
        {
            Build();
            // Lamp is on the left and Sock on the right, so the history below lists the result
            // first, then the left input, then the right.
            Put(lamp, -0.5f);
            Put(sock, 0.5f);

            Press(rig, button);

            WorldItem made = Made(result);
            Assert.NotNull(made);
            Assert.Equal(delivery.position, made.transform.position);
            Assert.Equal(new[] { result, lamp, sock }, made.GetComponent<CombinatedItemController>().GetCombinationHistory());
            Assert.Contains("Lamp COMBINATED_WITH Sock", events);
            Assert.Contains("LampSock COMBINATED", events);
            Assert.True(JobScene.IsPlaying(success));
            Assert.Equal("COMBINATED!", status.text);
            Assert.Same(cooldown, buttonRenderer.sharedMaterial);

            // Three seconds is long enough for the cooldown to end; after it the text and button
            // material are back to idle.
            EngineLoop.RunSeconds(3f);

            Assert.Equal("READY", status.text);
            Assert.Same(ready, buttonRenderer.sharedMaterial);
        }
    
        [Fact]
        public void APushThatMakesNothingPlaysTheFailClipAndBlinksTheError()
        {
            Build();
            Put(lamp, -0.5f);
            // A single lamp matches no pair rule and has no single rule, so the push makes
            // nothing.
            Press(rig, button);
            Assert.Null(Made(result));
            Assert.True(JobScene.IsPlaying(fail));
            Assert.Equal("ERROR", status.text);
            // After 2.2 seconds the error has ended: the text is READY again and the status object
            // is active.
            EngineLoop.RunSeconds(2.2f);
            Assert.Equal("READY", status.text);
            Assert.True(status.gameObject.activeSelf);

            // Rock has no rule in this matrix, so a lamp with a rock also fails.
            GameObject rock = Put(JobScene.Asset<WorldItemData>("Rock"), 0.5f);
            Press(rig, button);
            Assert.Null(Made(result));
            Assert.Equal("ERROR", status.text);
            EngineLoop.RunSeconds(2.2f);

            // Destroying the rock frees the right pad for the sock.
            Object.Destroy(rock);
            Put(sock, 0.5f);
            Press(rig, button);
            Assert.NotNull(Made(result));
            // A second press straight after a success fails, and the Single assertion proves no
            // second item was made.
            Press(rig, button);
            Assert.True(JobScene.IsPlaying(fail));
            Assert.Equal("ERROR", status.text);
            Assert.Single(Object.FindObjectsOfType<CombinatedItemController>());
        }

        [Fact]
        public void ThePadGlowsWhileItHoldsAnItem()
        {
            Build();
            GameObject item = Put(lamp, -0.5f);
            // The left glow's tint alpha is 0.4 while the pad holds an item and drops to 0.1 once
            // the item is gone.
            Assert.Equal(0.4f, glowLeft.material.GetColor("_TintColor").a, 3);
            Assert.Same(emisBlue, highlightLeft.sharedMaterial);

            // Lifting the item one metre takes it well outside the 0.3 trigger.
            item.transform.position += Vector3.up;
            EngineLoop.RunFrames(2);
            Assert.Equal(0.1f, glowLeft.material.GetColor("_TintColor").a, 3);
            Assert.Same(emisOff, highlightLeft.sharedMaterial);
        }

        [Fact]
        public void ThePairRuleWinsThenTheBestRankedSingleRuleAndDuplicatesAreSkipped()
        {
            List<string> errors = JobScene.Logs(LogType.Error);
            WorldItemData rock = JobScene.Asset<WorldItemData>("Rock");
            CombinatorOutcomeData big = JobScene.Asset<CombinatorOutcomeData>("Big"), small = JobScene.Asset<CombinatorOutcomeData>("Small");
            // The rules include two duplicates: the reversed (sock, lamp) pair and a second rock
            // single rule. Besides those, lamp and rock each carry one single rule.
            CombinatorDataMatrix m = Matrix(new[] { Pair(lamp, sock, outcome), Pair(sock, lamp, big) }, Single(rock, big), Single(lamp, small), Single(rock, small));

            // Asking in reversed order still returns the first-declared pair's Fused, not Big.
            Assert.Same(outcome, m.GetCombinatorResult(sock, lamp).outcome);
            // Lamp and rock form no pair, so single rules decide. The first option is Big from
            // rock's rule, and rock becomes primary even though it was passed second.
            CombinatorResult first = m.GetCombinatorResult(lamp, rock);
            Assert.Same(big, first.outcome);
            Assert.Same(rock, first.worldItemPrimary);
            Assert.Same(lamp, first.worldItemSecondary);
            // With the second-option flag set, lamp's own rule is chosen and gives Small.
            Assert.Same(small, m.GetCombinatorResult(lamp, rock, true).outcome);
            // Neither sock nor crystal has a rule, so a result comes back with a null outcome.
            Assert.Null(m.GetCombinatorResult(sock, crystal).outcome);
            // A null second item returns no result object at all.
            Assert.Null(m.GetCombinatorResult(sock, null));
            Assert.Equal(2, errors.Count(e => e.StartsWith("Duplicate key found")));
        }

        [Fact]
        public void WithOneItemRuledTheSecondOptionIsThatItemsRule()
        {
            CombinatorOutcomeData small = JobScene.Asset<CombinatorOutcomeData>("Small");
            CombinatorDataMatrix m = Matrix(new CombinatorMatchPairData[0], Single(lamp, small));

            // Only lamp has a rule, yet the second option still returns it, with lamp as primary
            // on whichever side it was passed.
            CombinatorResult second = m.GetCombinatorResult(sock, lamp, true);
            Assert.Same(small, second.outcome);
            Assert.Same(lamp, second.worldItemPrimary);
            Assert.Same(sock, second.worldItemSecondary);
            Assert.Same(small, m.GetCombinatorResult(lamp, sock, true).outcome);
            Assert.Null(m.GetCombinatorResult(sock, crystal, true).outcome);
        }

        [Fact]
        public void WhenTheBestRuleBuildsNothingTheSecondOptionIsTried()
        {
            Build();
            // Replaced after Build. Lamp's rule leads to Unmade, which no recipe builds, and
            // sock's rule leads to Fused; the history shows sock first because it is primary in
            // the fallback.
            JobScene.Set(combinator, "combinatorDataMatrix", Matrix(new CombinatorMatchPairData[0], Single(lamp, JobScene.Asset<CombinatorOutcomeData>("Unmade")), Single(sock, outcome)));
            Put(lamp, -0.5f);
            Put(sock, 0.5f);

            Press(rig, button);

            Assert.Equal(new[] { result, sock, lamp }, Made(result).GetComponent<CombinatedItemController>().GetCombinationHistory());
        }

        [Fact]
        public void ALockedOutcomeNeedsAnItemOnItsUnlockPoint()
        {
            // The unlock point sits away from the machine; the locked effect is expected to move
            // onto it when Fused is refused.
            AttachablePoint point = Point(null, "UnlockPoint", new Vector3(11.5f, 1f, 2f));
            // Added before Build so that the controller receives this set.
            unlockSets.Add(new UnlockableCombinationSet { attachPoint = point, outcomeDatas = new[] { outcome } });
            Build();
            Put(lamp, -0.5f);
            Put(sock, 0.5f);

            Press(rig, button);
            Assert.Null(Made(result));
            // The combine event still fires even though the locked outcome produces nothing.
            Assert.Contains("Lamp COMBINATED_WITH Sock", events);
            Assert.True(lockedPfx.isPlaying);
            Assert.Equal(point.transform.position, lockedPfx.transform.position);
            Assert.Equal("ERROR", status.text);

            GameObject key = Item("Key", new Vector3(11.5f, 1f, 3f));
            AttachableItem attachable = key.AddComponent<AttachableItem>();
            key.SetActive(true);
            // Carrying the key to the point attaches it, and the next assertion shows that
            // attaching disables its pickup.
            Carry(rig, key, point.transform.position);
            Assert.Same(point, attachable.CurrentlyAttachedTo);
            Assert.False(attachable.PickupableItem.enabled);

            // The lamp and sock were not placed again, so this second press uses the same pair now
            // that the outcome is unlocked.
            Press(rig, button);
            Assert.NotNull(Made(result));
        }
    
        /// <summary>
        /// Creates the handler on its own inactive object, sets its fields and activates it. It
        /// then builds the machine with one handled combination for Fused, which leaves the recipe
        /// list empty.
        /// </summary>
        T Handler<T>(params object[] fields) where T : CombinatorCombinationHandler
        {
            T handler = Add<T>(Child(null, typeof(T).Name, Vector3.zero, false), fields);
            handler.gameObject.SetActive(true);
            Build(new HandledCombination { combinationHandler = handler, outcomeDatas = new[] { outcome } });
            return handler;
        }

        /// <summary>
        /// A four-vertex, two-triangle quad. The crystal and rock tests expect the source to keep 4
        /// vertices and the faceted copy to have 6, three per triangle.
        /// </summary>
        static void Mesh(GameObject item, Material material)
        {
            Mesh quad = new Mesh();
            quad.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one };
            quad.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            item.AddComponent<MeshFilter>().sharedMesh = quad;
            item.AddComponent<MeshRenderer>().sharedMaterial = material;
        }

        [Fact]
        public void TheEnlargeHandlerDeliversTheSecondItemAtTwiceItsSize()
        {
            Handler<CombinatorEnlargedItemHandler>();
            Put(lamp, -0.5f);
            GameObject source = Put(sock, 0.5f);

            Press(rig, button);

            // The result is a new sock, not the placed one, delivered at twice unit scale.
            WorldItem made = Made(sock);
            Assert.NotSame(source, made.gameObject);
            Assert.Equal(Vector3.one * 2f, made.transform.localScale);
            Assert.Equal(delivery.position, made.transform.position);
            Assert.Contains("Sock COMBINATED", events);
        }

        [Fact]
        public void TheCrystalHandlerFacetsACopyAndStripsWhatIsNotWhiteListed()
        {
            Material crystalMaterial = Mat("Crystal");
            CombinatorTypeWhiteList whiteList = JobScene.Asset<CombinatorTypeWhiteList>("WhiteList");
            // These are the component types a crystal copy may keep; the Light added below is not
            // on the list.
            JobScene.Set(whiteList, "typesWhiteListed", new[] { "Transform", "WorldItem", "PickupableItem", "InteractableItem", "Rigidbody", "BoxCollider", "MeshFilter", "MeshRenderer" });
            Handler<CombinatorCrystalHandler>("crystalMaterial", crystalMaterial, "whitelist", whiteList, "crystalObjectData", crystal);
            // The removal order now lists only AudioSource, so that component is taken off the
            // copy.
            JobScene.Set(JobScene.Get(combinator, "removalOrder"), "types", new List<string> { "AudioSource" });
            Put(lamp, -0.5f);
            GameObject source = Put(sock, 0.5f, item =>
            {
                Mesh(item, Mat("Cloth"));
                item.AddComponent<AudioSource>();
                item.AddComponent<Light>();
            });

            Press(rig, button);
            // 2.5 seconds gives the handler time to finish before the copy is inspected.
            EngineLoop.RunSeconds(2.5f);

            WorldItem made = Made(crystal);
            // The copy's mesh is faceted to 6 vertices while the source's quad keeps 4, so the
            // source mesh was left unchanged.
            Assert.Equal(6, made.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            Assert.Equal(4, source.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            Assert.Same(crystalMaterial, made.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Null(made.GetComponent<AudioSource>());
            Assert.Null(made.GetComponent<Light>());
            Assert.NotNull(made.GetComponent<PickupableItem>());
            Assert.Contains("Crystal COMBINATED", events);
        }

        [Fact]
        public void TheRockHandlerRelabelsTheRockNotTheItemItCopies()
        {
            GameObject rock = Item("Rock", Vector3.zero);
            rock.AddComponent<Replica>();
            // The rock prefab carries a Replica, and the assertions expect the new crystal to have
            // one along with a faceted mesh in a child.
            Handler<CombinatorRockHandler>("rockPrefab", Prefab(rock).GetComponent<Replica>(), "crystalObjectData", crystal);
            Put(lamp, -0.5f);
            GameObject source = Put(sock, 0.5f, item => Mesh(item, Mat("Cloth")));

            Press(rig, button);

            WorldItem made = Made(crystal);
            Assert.NotNull(made.GetComponent<Replica>());
            Assert.Equal(6, made.GetComponentInChildren<MeshFilter>().sharedMesh.vertices.Length);
            // The copied sock keeps its Sock data; only the new rock is labelled Crystal.
            Assert.Same(sock, source.GetComponent<WorldItem>().Data);
            Assert.Contains("Crystal COMBINATED", events);
        }

        [Fact]
        public void TheTextureSwapHandlerFallsBackToTheDefaultPicture()
        {
            Handler<CombinatorObjectTextureSwapHandler>();
            Material body = Mat("Picture");
            // The swap controller on the lamp names LampSock as its replacement data, which is why
            // the result is looked up by that data.
            Put(lamp, -0.5f, item =>
                Add<CombinatorObjectTextureSwapController>(item, "imageRenderer", Lit(item, "Image"), "objectMesh", Lit(item, "Body"), "newMaterial", body, "optionalReplacementData", result));
            Put(sock, 0.5f);

            Press(rig, button);
            EngineLoop.RunSeconds(2.5f);

            CombinatorObjectTextureSwapController made = Made(result).GetComponent<CombinatorObjectTextureSwapController>();
            Renderer image = (Renderer)JobScene.Get(made, "imageRenderer");
            // No picture was supplied, so the image is expected to show the default texture named
            // here and to be enabled.
            Assert.Equal("MortyN14", image.material.GetTexture("_MainTex").name);
            Assert.True(image.enabled);
            Assert.Same(body, ((Renderer)JobScene.Get(made, "objectMesh")).sharedMaterial);
        }
    }
}
