/*
 * Tests the space pet by building it in a live scene, then stepping the engine while a simulated
 * right hand, named module effects and direct calls act on it. The constructor seeds the random
 * generator and creates the rig, the hand, a start zone, lists for events and exceptions, and a
 * garage environment. BuildPet wires every component into the pet. It stores the pet, its
 * intelligence (brain) and its Brain module in fields that the tests read, so each test must build
 * the pet first, usually through Adopt. Helpers such as Offer, ShakeForThePetThenThrow, Throw and
 * CarryPetTo string hand moves and frame runs together. Assertions check the brain's state, the
 * pet's flags, event strings and that no exception was logged.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using LanlaLin.Portals;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;
using static Game.Tests.Parts;

namespace Game.Tests
{
    // J41: the space pet (Lil' Buttmouth): its controller, AI state machine, voice, tongue, environments and Brain module.
    public class J41_SpacePetTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly PlayerHand hand;
        /// <summary>
        /// The assertions match strings such as "Cheese FED_TO SpacePet" and "SpacePet ACTIVATED"
        /// in this list.
        /// </summary>
        readonly List<string> events;
        /// <summary>
        /// Logged exceptions; several tests end by asserting it is still empty, so an exception
        /// from pet code fails them even when every other check passes.
        /// </summary>
        readonly List<string> errors;
        readonly WorldItemData petData = Asset<WorldItemData>("SpacePet"), beer = Asset<WorldItemData>("Beer");
        /// <summary>
        /// The environment the player starts in; tests compare pet.Environment with it to see
        /// whether the pet has come back.
        /// </summary>
        SpacePetEnvironment garage;
        /// <summary>
        /// These three are assigned only in BuildPet, directly or through Adopt, so a test reading
        /// them must build the pet first. The brain field holds the same component as the pet's
        /// intelligence.
        /// </summary>
        SpacePetController pet;
        SpacePetIntelligence brain;
        BrainControlledModule_SpacePet module;

        public J41_SpacePetTests()
        {
            // The pet's drift and choices are random; a fixed seed makes each run the same.
            Random.InitState(41);
            // The rig must exist before PlayerHand, whose constructor reads its hand at index 1.
            rig = FirstScene.Create();
            hand = new PlayerHand(rig);
            // The garage built below lists this same zone data as its player zone.
            Zone(Resources.Load<UniqueObjectData>("Start/StartZone"), Vector3.zero);
            // Taken before any pet is built, so the "SpacePet ACTIVATED" event from BuildPet's
            // activation is recorded.
            events = Events();
            // (The start zone of JobScene has no art to recolour; its OnEnable logs that.)
            errors = Logs(LogType.Exception);
            garage = Environment("Garage", Vector3.zero, null, Resources.Load<UniqueObjectData>("Start/StartZone"));
        }

        /// <summary>
        /// Used for the garage, which has no scene parent, and for the rooftop, which sits under
        /// its scene root; the rooftop passes no zones and so gets an empty array. The object is
        /// activated only after its zones are set.
        /// </summary>
        static SpacePetEnvironment Environment(string name, Vector3 at, Transform scene, params UniqueObjectData[] playerZones)
        {
            GameObject go = Inactive(name, scene);
            go.transform.position = at;
            SpacePetEnvironment environment = go.AddComponent<SpacePetEnvironment>();
            Set(environment, "playerZoneDatas", playerZones);
            go.SetActive(true);
            return environment;
        }

        static AudioClip[] Clips(string name)
        {
            // Each slot gets one half-second clip named after its sound, so a test can tell what
            // played by clip name, as the cheer test does with "Yay".
            return new[] { Clip(name, 0.5f) };
        }

        /// <summary>
        /// The trigger sphere and component T share one child at the pet's centre, so the radius
        /// sets the zone's reach: 1 for attention, 0.2 for hand touch, 0.15 for eating and
        /// drinking.
        /// </summary>
        static T Trigger<T>(GameObject pet, string name, float radius) where T : Component
        {
            GameObject go = Part(pet, name, Vector3.zero);
            SphereCollider sphere = go.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = radius;
            return go.AddComponent<T>();
        }

        // The pet prefab, as its scene holds it.
        SpacePetController BuildPet(Vector3 at)
        {
            // The pet is activated only at the end, after every reference is in place. Besides
            // returning the pet, this also fills the pet, brain and module fields; callers ignore
            // the return value.
            GameObject go = Inactive("SpacePet");
            go.transform.position = at;
            Rigidbody body = go.AddComponent<Rigidbody>();
            SphereCollider shell = go.AddComponent<SphereCollider>();
            shell.radius = 0.1f;
            PickupableItem grabbable = go.AddComponent<PickupableItem>();
            Set(go.AddComponent<WorldItem>(), "data", petData);
            AttachableItem sucker = go.AddComponent<AttachableItem>();
            Animator animator = go.AddComponent<Animator>();

            // Every voice slot gets a distinct named clip, so the one playing can be identified,
            // as the cheer test does.
            SpacePetVoiceController voice = go.AddComponent<SpacePetVoiceController>();
            DrunkAudioSequence drunk = new DrunkAudioSequence
            {
                BurpingClips = Clips("Burp"), LaughingClips = Clips("Laugh"), AngryClips = Clips("Angry"), HiccupClips = Clips("Hiccup"), DrunkenClips = Clips("Drunken")
            };
            SetAll(voice, "audioSourceHelper", go.AddComponent<AudioSourceHelper>(), "normalClips", Clips("Coo"), "drunkClips", drunk, "sleepingClip", Clip("Snore", 1f),
                "suckerEngagedClip", Clip("Schlup", 0.5f), "suckerDisengagedClip", Clip("Plop", 0.5f), "hitClips", Clips("Ow"), "eatClips", Clips("Nom"),
                "drinkClips", Clips("Glug"), "poopClips", Clips("Splat"), "cheerClip", Clip("Yay", 0.5f), "strainClips", Clips("Hnng"));

            // The shell's radius is 0.1, so a mouth 0.1 forward sits on its surface.
            GameObject mouth = Part(go, "Mouth", Vector3.forward * 0.1f);
            SpacePetGrabberController grabber = go.AddComponent<SpacePetGrabberController>();
            // The two uvula curves mirror each other: grabbing scales from 0.5 up to 1, and
            // releasing scales from 1 back down to 0.5.
            SetAll(grabber, "rootRigidbody", body, "uvulaLocalPoint", mouth.transform, "uvulaTip", Part(mouth, "UvulaTip", Vector3.zero).transform,
                "uvulaBaseAudio", mouth.AddComponent<AudioSourceHelper>(), "uvulaTipAudio", mouth.AddComponent<AudioSourceHelper>(),
                "salivaParticles", mouth.AddComponent<ParticleSystem>(), "mouthAnimator", mouth.AddComponent<Animator>(),
                "uvulaGrabbingScaleCurve", AnimationCurve.Linear(0f, 0.5f, 1f, 1f), "uvulaReleasingScaleCurve", AnimationCurve.Linear(0f, 1f, 1f, 0.5f));

            SpacePetIntelligence intelligence = go.AddComponent<SpacePetIntelligence>();
            SetAll(intelligence, "worldItem", go.GetComponent<WorldItem>(), "animator", animator);

            // Prefabs: not in the scene until spawned.
            Transform prefabs = Inactive("Prefabs").transform;
            // The poop and dying templates are children of the Prefabs holder. Their spawned
            // copies are later found by Unity's clone names "Poop(Clone)" and
            // "DyingSpacePet(Clone)".
            GameObject poop = Part(prefabs.gameObject, "Poop", Vector3.zero);
            // Without gravity, a spawned poop stays in the air where the pet left it.
            poop.AddComponent<Rigidbody>().useGravity = false;
            poop.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            // The poop's controller is internal to the game.
            Component poopController = poop.AddComponent(typeof(SpacePetController).Assembly.GetType("SpacePetPoopController"));
            // The blast starts as a disabled 4-unit trigger box wired in as the explosion trigger;
            // the poop test sees its effect when the pet ends up Thrown.
            BoxCollider blast = Part(poop, "Blast", Vector3.zero).AddComponent<BoxCollider>();
            blast.isTrigger = true;
            blast.enabled = false;
            blast.size = Vector3.one * 4f;
            SetAll(poopController, "duration", 3f, "explosionPfx", Part(poop, "Pfx", Vector3.zero).AddComponent<ParticleSystem>(),
                "pickupable", poop.AddComponent<PickupableItem>(), "explosionTrigger", blast, "rb", poop.GetComponent<Rigidbody>());
            GameObject dying = Part(prefabs.gameObject, "DyingSpacePet", Vector3.zero);
            // The particle system on the template's root becomes deathPFX, the one the death test
            // expects to be playing after Die().
            Set(dying.AddComponent<DyingButtmouthAnimationEventController>(), "deathPFX", dying.AddComponent<ParticleSystem>());

            pet = go.AddComponent<SpacePetController>();
            // alcoholicDatas holds only beer, which is why the water doses in the drinking test
            // leave the pet sober.
            SetAll(pet, "physicalColliders", new Collider[] { shell }, "eatingZone", Trigger<ItemCollectionZone>(go, "EatingZone", 0.15f),
                "drinkingZone", Trigger<ParticleCollectionZone>(go, "DrinkingZone", 0.15f), "hurtTarget", go.AddComponent<HurtTarget>(),
                "attentionZone", Trigger<TriggerEvents>(go, "AttentionZone", 1f), "handTouchZone", Trigger<BodyPartDetectionZone>(go, "HandTouchZone", 0.2f),
                "hoverPfx", go.AddComponent<ParticleSystem>(), "foodChunksPfx", mouth.AddComponent<ParticleSystem>(),
                "drunkPfx", Part(go, "Drunk", Vector3.zero).AddComponent<ParticleSystem>(),
                "snotBubblePivot", Part(go, "SnotBubble", Vector3.zero).transform, "poopPrefab", poop, "rootRigidbody", body, "rootGrabbable", grabbable,
                "rootAttachable", sucker, "animator", animator, "voice", voice, "intelligence", intelligence, "grabber", grabber,
                "portalCrosser", go.AddComponent<PortalCrosser>(), "dyingPrefab", dying, "alcoholicDatas", new List<WorldItemData> { beer });
            // The eating zone child gets an extra enter/exit component beside its
            // ItemCollectionZone; Offer uses this child's position as the place to hold food.
            go.transform.Find("EatingZone").gameObject.AddComponent<RigidbodyEnterExitTriggerEvents>();
            // The intelligence and the controller refer to each other, so this back reference can
            // only be set once the controller exists.
            Set(intelligence, "pet", pet);
            object playerHover = Get(intelligence, "playerHoverParams");
            // Hover range around the player: 0.5 to 1 unit, at the player's height.
            SetAll(playerHover, "MinDistance", 0.5f, "MaxDistance", 1f, "MatchHeight", true);

            module = go.AddComponent<BrainControlledModule_SpacePet>();
            SetAll(module, "pet", pet, "petIntelligence", intelligence, "petVoiceController", voice);
            brain = intelligence;
            go.SetActive(true);
            return pet;
        }

        /// <summary>
        /// Food and pickups have no gravity, so they float where they are let go.
        /// </summary>
        static GameObject Food(string name, SpacePetAttitude attitude, Vector3 at)
        {
            // Item data is looked up by the item's own name, so Food("Cheese", ...) carries the
            // data that the "Cheese FED_TO SpacePet" event names. Pickup leaves the object
            // inactive until the stimulus has been added.
            GameObject go = Pickup(name, at, Asset<WorldItemData>(name));
            // Cheese, ball, stick and toy get Eat, and the pill gets Medicate; the fetch test
            // removes this component so the toy is not treated as food.
            go.AddComponent<SpacePetStimulus>().PetAttitude = attitude;
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void ThePetPouncesOntoThePlayersHeadAndEatsFoodHeldOutToIt()
        {
            // The pet starts 1.5 units in front of the player at head height; within 5 seconds it
            // must activate, imprint and attach its sucker to the head's attach point.
            BuildPet(new Vector3(0f, 1.5f, 1.5f));
            EngineLoop.RunSeconds(5f);
            Assert.Contains("SpacePet ACTIVATED", events);
            Assert.Equal(SpacePetState.Imprinting, brain.CurrentStateID);
            Assert.Same(rig.Head.GetComponent<AttachPointAccessor>().Point, pet.CurrentSuckerTarget);

            // The player pulls the pet off the head and lets it go gently.
            hand.Grab(pet.transform.position);
            // Grabbed takes effect within the two frames Grab runs after closing the hand.
            Assert.Equal(SpacePetState.Grabbed, brain.CurrentStateID);
            hand.MoveTo(new Vector3(0.3f, 1.5f, 0.8f), 30);
            hand.Release();
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);

            // Then holds out some cheese to it.
            GameObject cheese = Food("Cheese", SpacePetAttitude.Eat, new Vector3(2f, 1.2f, 2f));
            // The cheese starts at (2, 1.2, 2), away from the pet, so the hand fetches it first.
            hand.Grab(cheese.transform.position);
            // The hand stops 0.6 units from the pet along the pet-to-hand line. That is inside the
            // 1-unit attention zone but outside the 0.15 eating zone, so during these 180 frames
            // the pet itself must close the gap.
            hand.MoveTo(pet.transform.position + (hand.Transform.position - pet.transform.position).normalized * 0.6f, 180);
            Assert.Contains("Cheese FED_TO SpacePet", events);
            // A destroyed Unity object converts to false, so this asserts the cheese was eaten.
            Assert.False(cheese);
            Assert.Equal(new string[0], errors);
        }

        // A pet that has pounced on the player and been pulled off the head again, idling beside the player.
        void Adopt()
        {
            // Same start as the first test but only 4 seconds before the grab.
            BuildPet(new Vector3(0f, 1.5f, 1.5f));
            EngineLoop.RunSeconds(4f);
            hand.Grab(pet.transform.position);
            hand.MoveTo(new Vector3(0.3f, 1.5f, 0.8f), 12);
            hand.Release();
            // The hand ends at (3, 1, 0), well away from the pet, before Idling is checked.
            hand.MoveTo(new Vector3(3f, 1f, 0f), 60);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);
        }

        // The player holds the item to the pet's mouth for a while, then puts it back down.
        void Offer(GameObject item)
        {
            // The item's starting point, so it can be put back if it is refused.
            Vector3 back = item.transform.position;
            hand.Grab(back);
            // Runs for at most 90 frames and stops early once the item is destroyed. The hand is
            // reset to the eating zone each frame because the pet keeps moving.
            for (int i = 0; i < 90 && item; i++)
            {
                hand.Transform.position = pet.transform.Find("EatingZone").position;
                EngineLoop.RunFrames(1);
            }
            // If the item was eaten, the hand simply returns empty.
            hand.MoveTo(back, 12);
            hand.Release();
        }

        [Fact]
        public void FoodIsRefusedWhenFullOrConstipatedAndMedicineIsEatenOnlyWhenConstipated()
        {
            Adopt();
            GameObject cheese = Food("Cheese", SpacePetAttitude.Eat, new Vector3(1f, 1f, 1f));
            GameObject pill = Food("Pill", SpacePetAttitude.Medicate, new Vector3(1.2f, 1f, 1f));
            // A pet that is not constipated refuses the pill, so the pill still exists.
            Offer(pill);
            Assert.True(pill);
            Assert.True(RunEffectNow(module, "BecomeFull"));
            // A full pet refuses cheese; neither refusal may raise a FED_TO event.
            Offer(cheese);
            Assert.True(cheese);
            Assert.DoesNotContain(events, e => e.Contains("FED_TO"));

            // Constipated, it strains but nothing comes out until the medicine works.
            Assert.True(RunEffectNow(module, "BecomeConstipated"));
            // While constipated, Poop leaves the pet full a second later.
            Assert.True(RunEffectNow(module, "Poop"));
            EngineLoop.RunSeconds(1f);
            Assert.True(pet.IsFull);
            // Now the pill is eaten and clears constipation, and the next Poop empties the pet so
            // the cheese is accepted.
            Offer(pill);
            Assert.Contains("Pill FED_TO SpacePet", events);
            Assert.False(pet.IsConstipated);
            Assert.True(RunEffectNow(module, "Poop"));
            EngineLoop.RunSeconds(1f);
            Assert.False(pet.IsFull);
            Offer(cheese);
            Assert.Contains("Cheese FED_TO SpacePet", events);
            Assert.Equal(new string[0], errors);
        }

        [Fact]
        public void FollowingAnEmptyPathIsAnErrorAndFixatingFollowsAPathUntilTheBrainStopsIt()
        {
            // Captured before Adopt, so the two expected errors land at indices 0 and 1; any other
            // error would shift the index checked at the end.
            List<string> logged = Logs(LogType.Error);
            Adopt();
            // An empty path only logs the error; the state stays Idling.
            brain.FollowPath(new List<SpacePetHoverNode>(), true);
            Assert.Equal(new[] { "SpacePet cannot follow a path with no nodes!" }, logged);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);

            UniqueObjectData lampData = Asset<UniqueObjectData>("Lamp"), spotData = Asset<UniqueObjectData>("LampSpot");
            GameObject lamp = new GameObject("Lamp");
            lamp.transform.position = new Vector3(-2f, 1f, 0f);
            lamp.AddComponent<UniqueObject>().ManualChangeUniqueObjectData(lampData);
            GameObject spot = new GameObject("LampSpot");
            spot.transform.position = new Vector3(-1.5f, 1.5f, 0f);
            spot.AddComponent<UniqueObject>().ManualChangeUniqueObjectData(spotData);
            // Given the lamp and the spot, the pet ends within 0.3 units of the spot, not of the
            // lamp. The returned run is kept to check completion.
            EffectRun fixate = RunEffect(module, "FixateOnObject", lampData, spotData);
            EngineLoop.RunSeconds(6f);
            Assert.InRange(Vector3.Distance(pet.transform.position, spot.transform.position), 0f, 0.3f);
            Assert.True(fixate.Completed);
            // A second after the effect completes, the pet is still following its path; only
            // StopFixating returns it to Idling.
            EngineLoop.RunSeconds(1f);
            Assert.Equal(SpacePetState.FollowingPath, brain.CurrentStateID);
            Assert.True(RunEffectNow(module, "StopFixating"));
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);

            // Data with no placed object still lets the effect run, but it logs the second error.
            Assert.True(RunEffectNow(module, "FixateOnObject", Asset<UniqueObjectData>("Nothing"), spotData));
            Assert.Equal("Could not find object to fixate on.", logged[1]);
        }

        [Fact]
        public void ThePetSleepsAsLongAsTheBrainSaysUnlessBumped()
        {
            Adopt();
            // A 2-second sleep; checking 2.5 seconds later leaves half a second of margin.
            Assert.True(RunEffectNow(module, "Sleep", 2f));
            Assert.True(pet.IsSleeping);
            Assert.Equal(SpacePetVoiceState.Sleeping, pet.Voice.VoiceState);
            EngineLoop.RunSeconds(2.5f);
            Assert.False(pet.IsSleeping);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);

            Assert.True(RunEffectNow(module, "Sleep", 20f));
            // The ball starts at the pet's centre and is made dynamic with 0.5 units/s upward
            // velocity. That bump ends the 20-second sleep within two frames.
            GameObject ball = Food("Ball", SpacePetAttitude.Eat, pet.transform.position);
            ball.GetComponent<Rigidbody>().isKinematic = false;
            ball.GetComponent<Rigidbody>().velocity = Vector3.up * 0.5f;
            EngineLoop.RunFrames(2);
            Assert.False(pet.IsSleeping);
        }

        [Fact]
        public void TwoHundredUnitsOfAlcoholMakeThePetDrunkUntilItSobersUp()
        {
            Adopt();
            ParticleCollectionZone mouth = pet.transform.Find("DrinkingZone").GetComponent<ParticleCollectionZone>();
            // 199 beer doses, each followed by water, leave the pet sober, and the 200th beer dose
            // makes it drunk, so the water doses never count.
            for (int i = 0; i < 199; i++)
            {
                mouth.ApplyParticleQuantity(beer, 10f, 5f);
                mouth.ApplyParticleQuantity(Asset<WorldItemData>("Water"), 10f, 5f);
            }
            Assert.False(pet.IsDrunk);
            mouth.ApplyParticleQuantity(beer, 10f, 5f);
            Assert.True(pet.IsDrunk);
            Assert.Equal(SpacePetVoiceState.Drunk, pet.Voice.VoiceState);
            // Drunkenness lasts more than 14 and at most 15.5 seconds after the last dose.
            EngineLoop.RunSeconds(14f);
            Assert.True(pet.IsDrunk);
            EngineLoop.RunSeconds(1.5f);
            Assert.False(pet.IsDrunk);
            Assert.Equal(SpacePetVoiceState.Normal, pet.Voice.VoiceState);
        }

        [Fact]
        public void AThrownOrShotPetCurlsUpThenIdlesAgain()
        {
            Adopt();
            hand.Grab(pet.transform.position);
            // The thrown pet stops hovering until it recovers, which happens within 6.5 seconds.
            Throw();
            Assert.Equal(SpacePetState.Thrown, brain.CurrentStateID);
            Assert.False(pet.IsHovering);
            EngineLoop.RunSeconds(6.5f);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);
            Assert.True(pet.IsHovering);

            // A hit of 0.5 does not knock the pet, but a hit of 1 does, so the threshold lies
            // above 0.5 and no higher than 1.
            pet.GetComponent<HurtTarget>().Hit(0.5f, pet.transform.position);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);
            pet.GetComponent<HurtTarget>().Hit(1f, pet.transform.position);
            Assert.Equal(SpacePetState.Thrown, brain.CurrentStateID);
        }

        [Fact]
        public void AShakenToyThrownForThePetIsFetchedBack()
        {
            Adopt();
            GameObject toy = Food("Toy", SpacePetAttitude.Eat, new Vector3(2.5f, 1.2f, 2.5f));
            // Without its stimulus the toy is fetched rather than eaten.
            Object.Destroy(toy.GetComponent<SpacePetStimulus>());
            // With no gravity, drag alone slows the thrown item so it stops within the pet's
            // reach.
            toy.GetComponent<Rigidbody>().drag = 3f;
            ShakeForThePetThenThrow(toy);
            // It may drop the toy on the way and pick it up again.
            for (int i = 0; i < 900 && (brain.CurrentStateID != SpacePetState.ReturningItem || Vector3.Distance(pet.transform.position, rig.Head.transform.position) > 1.2f); i++)
            {
                // At most 900 frames; the loop stops once the pet is returning the item within 1.2
                // units of the head.
                EngineLoop.RunFrames(1);
            }
            Assert.Contains("Toy FETCHED_BY SpacePet", events);
            Assert.Equal(SpacePetState.ReturningItem, brain.CurrentStateID);
            // The player takes the toy back (the hand reaching in also touches the pet's own zones, so the toy is named).
            hand.Transform.position = toy.transform.position;
            // Calls the hand controller's regrab directly, with the hand placed on the toy.
            hand.Transform.GetComponent<InteractionHandController>().ReGrabGrabbable(toy.GetComponent<PickupableItem>());
            EngineLoop.RunFrames(2);
            Assert.Contains("SpacePet FETCHED_ANY_ITEM", events);
            Assert.Equal(new string[0], errors);
        }

        [Fact]
        public void FoodShakenAndThrownForThePetIsChasedAndEaten()
        {
            Adopt();
            GameObject cheese = Food("Cheese", SpacePetAttitude.Eat, new Vector3(2.5f, 1.2f, 2.5f));
            cheese.GetComponent<Rigidbody>().drag = 3f;
            ShakeForThePetThenThrow(cheese);
            // At most 900 frames; the loop stops as soon as the cheese is destroyed.
            for (int i = 0; i < 900 && cheese; i++)
            {
                EngineLoop.RunFrames(1);
            }
            Assert.Contains("Cheese FED_TO SpacePet", events);
            Assert.False(cheese);
        }

        // Shaking an item by the pet makes it wait for the throw.
        void ShakeForThePetThenThrow(GameObject item)
        {
            hand.Grab(item.transform.position);
            // At most 60 steps of 4 frames (240 frames). Each step moves the hand 0.1 units above
            // or below a point 0.35 units to the pet's right, and the loop ends once the pet is
            // WaitingForItem.
            for (int i = 0; i < 60 && brain.CurrentStateID != SpacePetState.WaitingForItem; i++)
            {
                hand.Transform.position = pet.transform.position + Vector3.right * 0.35f + (i % 2 == 0 ? Vector3.up : Vector3.down) * 0.1f;
                EngineLoop.RunFrames(4);
            }
            Assert.Equal(SpacePetState.WaitingForItem, brain.CurrentStateID);
            Throw();
        }

        void Throw()
        {
            // Six one-frame steps of 0.1 units give the hand, and what it holds, 0.6 units of
            // movement in six frames before release.
            for (int i = 0; i < 6; i++)
            {
                hand.Transform.position += Vector3.right * 0.1f;
                EngineLoop.RunFrames(1);
            }
            hand.Release();
        }

        Transform Place(string name, Vector3 at, UniqueObjectData data)
        {
            // A bare object carrying only its data, so lookups by that data can find it; it has no
            // collider or body.
            GameObject go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<UniqueObject>().ManualChangeUniqueObjectData(data);
            return go.transform;
        }

        void CarryPetTo(Vector3 to)
        {
            hand.Grab(pet.transform.position);
            hand.MoveTo(to, 12);
            hand.Release();
            // The hand is moved away afterwards so that it does not stay beside the pet.
            hand.MoveTo(new Vector3(3f, 1f, 0f), 12);
        }

        [Fact]
        public void ThePetGoesHomeWhenItsSceneClosesWhenItMissesThePlayerWhenToldAndWhenThePlayerDies()
        {
            Adopt();
            UniqueObjectData homeData = Asset<UniqueObjectData>("PetHome");
            Transform home = Place("PetHome", new Vector3(0f, 1.5f, -1f), homeData);
            // The home point data and the garage's home flag are both needed for the pet to be
            // sent to PetHome.
            Set(pet, "homeTeleportPointData", homeData);
            Set(garage, "isHome", true);
            // The rooftop scene root sits 20 units from the player and holds its own environment
            // with no player zones.
            GameObject roof = Inactive("Rooftop");
            roof.transform.position = new Vector3(20f, 0f, 0f);
            LanlaLin.SceneManagement.SceneController roofScene = roof.AddComponent<LanlaLin.SceneManagement.SceneController>();
            Environment("RooftopEnvironment", new Vector3(20f, 0f, 0f), roof.transform);
            roof.SetActive(true);

            // Carried into the rooftop's area, the pet takes the rooftop environment.
            CarryPetTo(new Vector3(20f, 1.5f, 0f));
            Assert.Equal("RooftopEnvironment", pet.Environment.name);
            // Deactivating the scene at once returns the pet to the garage and puts it within 0.1
            // units of home.
            roofScene.BeginDelayedDeactivation();
            Assert.Same(garage, pet.Environment);
            Assert.InRange(Vector3.Distance(home.position, pet.transform.position), 0f, 0.1f);
            // The scene is reactivated so that the next cases can carry the pet there again.
            roofScene.BeginDelayedActivation();

            CarryPetTo(new Vector3(20f, 1.5f, 0f));
            // Left on the rooftop away from the player, the pet is back in the garage within 6
            // seconds.
            EngineLoop.RunSeconds(6f);
            Assert.Same(garage, pet.Environment);

            CarryPetTo(new Vector3(20f, 1.5f, 0f));
            Assert.True(RunEffectNow(module, "GoHome"));
            Assert.InRange(Vector3.Distance(home.position, pet.transform.position), 0f, 0.1f);

            // This time the pet is in the garage near the player, so only the player's death sends
            // it home, and it is left Idling.
            CarryPetTo(new Vector3(0f, 1.5f, 2f));
            DeathController.Instance.PlayerDeath();
            Assert.InRange(Vector3.Distance(home.position, pet.transform.position), 0f, 0.1f);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);
        }

        [Fact]
        public void ATeleportPullsThePetsSuckerOffTheHead()
        {
            BuildPet(new Vector3(0f, 1.5f, 1.5f));
            EngineLoop.RunSeconds(4f);
            Assert.True(pet.IsSuckerEngaged);
            // Teleports the player to a Porch zone 5 units ahead; within a second the sucker lets
            // go of the head.
            GlobalStorage.Instance.TeleportationController.Teleport(Zone(Asset<UniqueObjectData>("Porch"), new Vector3(0f, 0f, 5f)));
            EngineLoop.RunSeconds(1f);
            Assert.False(pet.IsSuckerEngaged);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);
        }

        [Fact]
        public void TheBoredPetRoamsBetweenPointsOfInterestThatStillExist()
        {
            Adopt();
            // A new GameObject is active at once, so the lamp registers without SetActive.
            SpacePetPointOfInterest lamp = new GameObject("Lamp").AddComponent<SpacePetPointOfInterest>();
            lamp.transform.position = new Vector3(-1.5f, 1.5f, 1f);
            // The shelf's point of interest is on a toy that the player holds when it is destroyed. It comes before
            // the pickup (unlike Pickup's), so its OnDestroy runs before the pickup's lets go of the hand.
            GameObject toy = Inactive("Shelf");
            toy.transform.position = new Vector3(3f, 1f, 0f);
            SpacePetPointOfInterest shelf = toy.AddComponent<SpacePetPointOfInterest>();
            toy.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            toy.AddComponent<Rigidbody>().useGravity = false;
            toy.AddComponent<PickupableItem>();
            toy.SetActive(true);
            EngineLoop.RunFrames(1);
            // After one frame, both points of interest are registered with the garage.
            Assert.Equal(2, garage.PointsOfInterest.Count);
            hand.Grab(toy.transform.position);
            Assert.True(toy.GetComponent<PickupableItem>().IsCurrInHand);
            // The shelf is destroyed while in the hand; a frame later only the lamp is left.
            Object.Destroy(shelf.gameObject);
            EngineLoop.RunFrames(1);
            Assert.Equal(new[] { lamp }, garage.PointsOfInterest);

            brain.ChangeState(SpacePetState.Roaming);
            float nearest = float.MaxValue;
            // At most 400 steps of 2 frames while the pet is Roaming, tracking its closest
            // approach to the lamp.
            for (int i = 0; i < 400 && brain.CurrentStateID == SpacePetState.Roaming; i++)
            {
                EngineLoop.RunFrames(2);
                nearest = Mathf.Min(nearest, Vector3.Distance(pet.transform.position, lamp.transform.position));
            }
            Assert.InRange(nearest, 0f, 0.2f);
            Assert.Equal(new string[0], errors);
        }

        [Fact]
        public void BrainCheersPoopsPreparesToDieAndDies()
        {
            Adopt();
            EffectRun cheer = RunEffect(module, "Cheer");
            // Two frames are enough to enter Cheering; the root's AudioSourceHelper is the one
            // given to the voice.
            EngineLoop.RunFrames(2);
            Assert.Equal(SpacePetState.Cheering, brain.CurrentStateID);
            Assert.Equal("Yay", pet.GetComponent<AudioSourceHelper>().Clip.name);
            EngineLoop.RunSeconds(1.6f);
            Assert.True(cheer.Completed);
            Assert.Equal(SpacePetState.Idling, brain.CurrentStateID);

            // The poop explodes after its 3 s and knocks the pet about.
            Assert.True(RunEffectNow(module, "Poop"));
            EngineLoop.RunSeconds(1f);
            // Found by its clone name a second after Poop, before it explodes.
            GameObject poop = GameObject.Find("Poop(Clone)");
            EngineLoop.RunSeconds(2.9f);
            Assert.Equal(new string[0], errors);
            // By now the explosion has knocked the pet into Thrown without logging an exception;
            // 0.3 seconds later the poop is gone.
            Assert.Equal(SpacePetState.Thrown, brain.CurrentStateID);
            EngineLoop.RunSeconds(0.3f);
            Assert.False(poop);

            UniqueObjectData hoverData = Asset<UniqueObjectData>("LastBreath"), lookData = Asset<UniqueObjectData>("Rick"), deathData = Asset<UniqueObjectData>("Grave");
            Transform hover = Place("LastBreath", new Vector3(1f, 1.4f, 1f), hoverData);
            Place("Rick", new Vector3(2f, 1.4f, 1f), lookData);
            Transform grave = Place("Grave", new Vector3(1f, 1f, 1f), deathData);
            // After 6 seconds the effect has completed, the brain is disabled and the pet is
            // within 0.2 units of the LastBreath point.
            EffectRun prepare = RunEffect(module, "PrepareToDie", hoverData, lookData);
            EngineLoop.RunSeconds(6f);
            Assert.True(prepare.Completed);
            Assert.False(brain.enabled);
            Assert.InRange(Vector3.Distance(pet.transform.position, hover.position), 0f, 0.2f);

            // Die deactivates the pet and spawns the dying copy exactly at the grave; its Die()
            // plays the particles, and 15 frames later the pet is destroyed.
            Assert.True(RunEffectNow(module, "Die", deathData));
            Assert.Contains("SpacePet DEACTIVATED", events);
            GameObject dying = GameObject.Find("DyingSpacePet(Clone)");
            Assert.Equal(grave.position, dying.transform.position);
            dying.GetComponent<DyingButtmouthAnimationEventController>().Die();
            Assert.True(dying.GetComponent<ParticleSystem>().isPlaying);
            EngineLoop.RunFrames(15);
            Assert.False(pet);
        }

        [Fact]
        public void APetStuckInARedirectorsBoxTakesItsDetour()
        {
            Adopt();
            GameObject box = Inactive("Redirector");
            box.transform.position = pet.transform.position;
            // A 20-unit box centred on the pet reaches 10 units each way, so it holds both the pet
            // and the shelf placed 6 units off.
            box.AddComponent<BoxCollider>().size = Vector3.one * 20f;
            Set(box.AddComponent<SpacePetRedirector>(), "redirectionOffset", new Vector3(0f, 1f, 0f));
            box.SetActive(true);
            UniqueObjectData farData = Asset<UniqueObjectData>("FarShelf");
            Place("FarShelf", pet.transform.position + new Vector3(0f, 0f, 6f), farData);
            // The result is ignored; only the path the pet takes is checked.
            RunEffectNow(module, "FixateOnObject", farData, farData);

            float nearest = float.MaxValue;
            // 120 steps of 2 frames, tracking the pet's closest approach to the box centre plus
            // the 1-unit offset; getting within 0.35 units shows the detour was taken.
            for (int i = 0; i < 120; i++)
            {
                EngineLoop.RunFrames(2);
                nearest = Mathf.Min(nearest, Vector3.Distance(pet.transform.position, box.transform.position + Vector3.up));
            }
            Assert.InRange(nearest, 0f, 0.35f);
        }

        [Fact]
        public void TheFetchObjectReportsItsItemWhileItIsAway()
        {
            // No pet is built here; only the fetch-return module is tested.
            UniqueObjectData blueprintData = Asset<UniqueObjectData>("Blueprint");
            Place("Blueprint", Vector3.zero, blueprintData);
            // The stick starts 0.5 units from the blueprint at the origin, within the distance of
            // 1, so no event is expected.
            GameObject stick = Food("Stick", SpacePetAttitude.Eat, new Vector3(0.5f, 0f, 0f));
            GameObject go = Inactive("FetchReturn");
            // The distance counts from the blueprint, not from where the fetch object stands.
            go.transform.position = new Vector3(-5f, 0f, 0f);
            BrainControlledModule_FetchReturnObject fetch = go.AddComponent<BrainControlledModule_FetchReturnObject>();
            SetAll(fetch, "trackedItem", stick.GetComponent<PickupableItem>(), "trackedItemData", stick.GetComponent<WorldItem>().Data,
                "blueprintFetchEvent", Asset<WorldEventData>("STICK_FETCHED"), "distancetToFetch", 1f, "itemToCheckDistanceAgainst", blueprintData);
            go.SetActive(true);
            EngineLoop.RunFrames(3);
            Assert.DoesNotContain("Stick STICK_FETCHED", events);
            // Now 3 units from the blueprint, and each of the next three frames adds one event,
            // giving 3.
            stick.transform.position = new Vector3(3f, 0f, 0f);
            EngineLoop.RunFrames(3);
            Assert.Equal(3, events.FindAll(e => e == "Stick STICK_FETCHED").Count);
        }
    }
}
