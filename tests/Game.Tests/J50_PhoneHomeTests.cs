/*
 * Assembles a phone-home machine with three attach points, a Speak-n-Spell toy, Combinator
 * antennas and light bulbs, and drives them with the right hand. Build wires
 * PhoneHomeMachineController, a LampController on the bulb point and a brain module, then
 * activates the root. Toy, MakeAntenna and Bulb each set their fields on an inactive object before
 * activating it. Carry moves an item onto a point and drops it there, and Pull swings the toy's
 * lever 60 degrees. The tests follow a call from full assembly to the brain's DestroyMachine
 * effect, reject the wrong bulb and antennas, and check the toy's spinner slots and clips.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;
using static Game.Tests.Parts;

namespace Game.Tests
{
    public class J50_PhoneHomeTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        readonly WorldItemData bulbData = JobScene.Asset<WorldItemData>("LightBulb"), dishData = JobScene.Asset<WorldItemData>("SatelliteDish");
        /// <summary>
        /// The antenna allows metal and disallows wood, so combining these in different orders
        /// decides whether it may attach.
        /// </summary>
        readonly CombinatorOutcomeData metal = JobScene.Asset<CombinatorOutcomeData>("Metal"), wood = JobScene.Asset<CombinatorOutcomeData>("Wood");
        /// <summary>
        /// The call clip lasts 3 s, and the first test expects the USED event only once that much
        /// time has passed.
        /// </summary>
        readonly AudioClip call = JobScene.Clip("PhoneHomeCall", 3f), empty = JobScene.Clip("EmptyRound", 1f), spark = JobScene.Clip("Spark", 0.5f);
        /// <summary>
        /// One clip per spinner slot: slot n of the three positions plays letters[n].
        /// </summary>
        readonly AudioClip[] letters = { JobScene.Clip("A", 1f), JobScene.Clip("B", 1f), JobScene.Clip("C", 1f) };
        AttachablePoint toyPoint, antennaPoint, bulbPoint;
        GameObject lamp, casing;
        ParticleSystem sparks, satellite;
        PhoneHomeMachineController machine;

        /// <summary>
        /// A fresh rig and events list for each test, since xUnit creates a new instance per test.
        /// </summary>
        public J50_PhoneHomeTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
        }

        static AttachablePoint Point(GameObject parent, string name, Vector3 at)
        {
            // A point is a 0.05 m trigger sphere with an AttachablePoint.
            GameObject go = Part(parent, name, at);
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.05f;
            return go.AddComponent<AttachablePoint>();
        }

        /// <summary>
        /// Returns the object still inactive so that callers can add and set more components before
        /// it starts.
        /// </summary>
        static GameObject Item(string name, Vector3 at, WorldItemData data = null)
        {
            GameObject go = JobScene.Inactive(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<AttachableItem>();
            if (data != null)
            {
                JobScene.Item(go, data);
            }
            return go;
        }

        void Build()
        {
            GameObject root = JobScene.Inactive("PhoneHomeMachine");
            root.transform.position = new Vector3(0.5f, 1.2f, 0.8f);
            // Toy point on the left, antenna point on top and bulb point on the right, each 0.3 m
            // from the root.
            toyPoint = Point(root, "ToyPoint", new Vector3(-0.3f, 0f, 0f));
            antennaPoint = Point(root, "AntennaPoint", new Vector3(0f, 0.3f, 0f));
            bulbPoint = Point(root, "BulbPoint", new Vector3(0.3f, 0f, 0f));
            lamp = Part(root, "Light", Vector3.up);
            // The lamp's LampController watches the same bulb point the machine uses, and its
            // light sits on the Light child.
            LampController lampController = root.AddComponent<LampController>();
            JobScene.Set(lampController, "attachPoint", bulbPoint);
            JobScene.Set(lampController, "lightSource", lamp.AddComponent<Light>());
            casing = Part(root, "Casing", Vector3.zero);
            sparks = Part(root, "Sparks", Vector3.zero).AddComponent<ParticleSystem>();
            satellite = Part(root, "Beam", Vector3.zero).AddComponent<ParticleSystem>();
            ParticleSystem boom = Part(root, "Boom", Vector3.zero).AddComponent<ParticleSystem>();
            // The destroy effect lasts 1 s. The first test expects the machine still active right
            // after DestroyMachine and gone 1.1 s later.
            JobScene.Set(boom, "durationValue", 1f);
            machine = root.AddComponent<PhoneHomeMachineController>();
            object[] fields = { "worldItem", JobScene.Item(root, JobScene.Asset<WorldItemData>("PhoneHomeMachine")), "attachPoint1", toyPoint, "attachPoint2", antennaPoint,
                "largeLightBulbAttachPoint", bulbPoint, "lightbulbData", bulbData, "lampController", lampController, "sparkPFX", sparks, "satellitePFX", satellite,
                "destroyPFX", boom, "objectsToDisableOnDestroy", new[] { casing }, "attachablePointsOnDestroy", new[] { toyPoint, antennaPoint, bulbPoint },
                "sparkSound", spark, "phoneHome_Call", call };
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(machine, (string)fields[i], fields[i + 1]);
            }
            // The brain module gets the machine controller, so the brain's DestroyMachine effect
            // can act on it.
            root.AddComponent<BrainControlledObjectInstance>();
            JobScene.Set(root.AddComponent<BrainControlledModule_PhoneHomeMachine>(), "phoneHomeMachineController", machine);
            root.SetActive(true);
            EngineLoop.RunFrames(2);
        }

        // The Speak-n-Spell: a lever by the right hand (turning about Y, grabbed 0.1 m out along X), a spinner and a voice.
        SpeakNSpellController Toy(out GrabbableHinge lever, out AudioSourceHelper voice)
        {
            // The toy sits 0.3 m below the right hand and the lever is offset so that its knob,
            // 0.1 m further along X, is at the hand.
            GameObject toy = Item("SpeakNSpell", rig.Hands[1].transform.position + new Vector3(0f, -0.3f, 0f));
            GameObject hinge = Part(toy, "Lever", rig.Hands[1].transform.position - toy.transform.position - new Vector3(0.1f, 0f, 0f));
            Part(hinge, "Knob", new Vector3(0.1f, 0f, 0f)).AddComponent<BoxCollider>().size = Vector3.one * 0.03f;
            hinge.AddComponent<Rigidbody>();
            hinge.AddComponent<GrabbableItem>();
            lever = hinge.AddComponent<GrabbableHinge>();
            JobScene.Set(lever, "axis", IndirectGrabbableController.AxisTypes.Y);
            voice = Part(toy, "Voice", Vector3.zero).AddComponent<AudioSourceHelper>();
            SpeakNSpellController speakNSpell = toy.AddComponent<SpeakNSpellController>();
            // One spin over three positions puts the slots 120 degrees apart, which is the spacing
            // the spinner test rounds to.
            object[] fields = { "lever", lever, "numberOfSpins", 1, "numberOfPositions", 3, "spinner", Part(toy, "Spinner", Vector3.zero).transform,
                "audioHelper", voice, "clips", letters, "emptyRoundClip", empty };
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(speakNSpell, (string)fields[i], fields[i + 1]);
            }
            toy.SetActive(true);
            EngineLoop.RunFrames(2);
            return speakNSpell;
        }

        // The right hand takes the lever's knob and pulls it round 60 degrees.
        void Pull(GrabbableHinge lever)
        {
            Transform hand = rig.Hands[1].transform;
            Vector3 pivot = lever.transform.position, arm = new Vector3(0.1f, 0f, 0f);
            hand.position = pivot + arm;
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            // Six steps of 10 degrees, one frame each, ending 60 degrees round from the start.
            for (int i = 1; i <= 6; i++)
            {
                hand.position = pivot + Quaternion.AngleAxis(10f * i, Vector3.up) * arm;
                EngineLoop.RunFrames(1);
            }
            // Letting go after the pull lets the lever spring back; the spinner test expects it at
            // 0 within 0.3 s.
            rig.Hands[1].GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(2);
        }

        // An antenna out of the Combinator: its combinations, newest last, as (outcome, secondary) pairs.
        static PhoneHomeAntennaController Antenna(Vector3 at, params object[] combos)
        {
            GameObject go = Item("Antenna", at);
            CombinatedItemController combined = go.AddComponent<CombinatedItemController>();
            for (int i = 0; i < combos.Length; i += 2)
            {
                // combos alternates outcome and secondary item data. A null secondary is allowed
                // and leaves that combination without a dish.
                combined.AddCombination((CombinatorOutcomeData)combos[i], null, (WorldItemData)combos[i + 1]);
            }
            // The object is still inactive here, so MakeAntenna can fill the controller's fields
            // before it starts.
            return go.AddComponent<PhoneHomeAntennaController>();
        }

        PhoneHomeAntennaController MakeAntenna(Vector3 at, params object[] combos)
        {
            PhoneHomeAntennaController antenna = Antenna(at, combos);
            // With no handled outcomes and only wood disallowed, whether it attaches turns on the
            // latest material and the dish data.
            JobScene.Set(antenna, "attachableItem", antenna.GetComponent<AttachableItem>());
            JobScene.Set(antenna, "satelliteDishDatas", new[] { dishData });
            JobScene.Set(antenna, "handledItemOutcomeDatas", new CombinatorOutcomeData[0]);
            JobScene.Set(antenna, "disallowedOutcomeMaterials", new[] { wood });
            JobScene.Set(antenna, "allowedOutcomeMaterials", new[] { metal });
            antenna.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            return antenna;
        }

        GameObject Bulb(float scale)
        {
            // The bulb appears at the right hand with the machine's bulb data. Scale 2 stands for
            // an enlarged bulb and scale 1 for an ordinary one.
            GameObject bulb = Item("LightBulb", rig.Hands[1].transform.position, bulbData);
            bulb.transform.localScale = Vector3.one * scale;
            LightBulbController controller = bulb.AddComponent<LightBulbController>();
            JobScene.Set(controller, "bulbRenderer", Part(bulb, "Glass", Vector3.zero).AddComponent<MeshRenderer>());
            JobScene.Set(controller, "baseRenderer", Part(bulb, "Base", Vector3.zero).AddComponent<MeshRenderer>());
            // ShatterOnCollision is expected to be removed once an enlarged bulb is seated, and
            // kept on an ordinary one.
            bulb.AddComponent<ShatterOnCollision>();
            bulb.SetActive(true);
            EngineLoop.RunFrames(2);
            return bulb;
        }

        // The right hand carries what lies at from onto the point and lets go there.
        void Carry(Vector3 from, AttachablePoint to)
        {
            Transform hand = rig.Hands[1].transform;
            hand.position = from;
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            // Five steps move the hand from the item's position to the point, one frame each, such
            // as 40 percent of the way at step 2.
            for (int i = 1; i <= 5; i++)
            {
                hand.position = Vector3.Lerp(from, to.transform.position, i / 5f);
                EngineLoop.RunFrames(1);
            }
            // The hand holds still over the point for two frames before letting go, so the point's
            // trigger registers the item first.
            EngineLoop.RunFrames(2);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(3);
            // The hand is parked away from the machine's points so that the next Carry starts from
            // its own item.
            hand.position = new Vector3(0.25f, 1.2f, 0.3f);
        }

        [Fact]
        public void ToyAntennaAndEnlargedBulbPlaceTheCallAndTheBrainThenDestroysTheMachine()
        {
            Build();
            GrabbableHinge lever;
            AudioSourceHelper voice;
            SpeakNSpellController toy = Toy(out lever, out voice);
            // Metal with a dish as its latest combination makes an antenna that may attach.
            PhoneHomeAntennaController antenna = MakeAntenna(new Vector3(0f, 1.5f, 0.5f), metal, dishData);
            Assert.True(antenna.GetComponent<AttachableItem>().enabled);

            // The toy, the antenna and the enlarged bulb are fitted in that order, and the bulb
            // completes the set.
            Carry(toy.transform.position, toyPoint);
            Carry(antenna.transform.position, antennaPoint);
            GameObject bulb = Bulb(2f);
            Carry(bulb.transform.position, bulbPoint);

            Assert.Same(bulbPoint, bulb.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.True(lamp.activeSelf);
            Assert.Null(bulb.GetComponent<ShatterOnCollision>());
            // The seated parts can no longer be picked up, the toy is disabled, and the satellite
            // effect and the call are playing.
            Assert.False(bulb.GetComponent<PickupableItem>().enabled || toy.GetComponent<PickupableItem>().enabled || antenna.GetComponent<PickupableItem>().enabled);
            Assert.True(toy.isDeviceDisabled);
            Assert.True(satellite.isPlaying);
            Assert.True(JobScene.IsPlaying(call));
            // The 3 s call has not finished at 2.8 s, so no event has fired yet. By 3.1 s it has,
            // and exactly one USED event is expected.
            EngineLoop.RunSeconds(2.8f);
            Assert.Empty(events);
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(new[] { "PhoneHomeMachine USED" }, events);

            // Runs the brain module's DestroyMachine effect, which should finish within two frames
            // and hide the casing, toy and bulb.
            JobScene.EffectRun destroy = JobScene.RunEffect(machine.GetComponent<BrainControlledModule_PhoneHomeMachine>(), "DestroyMachine");
            EngineLoop.RunFrames(2);
            Assert.True(destroy.Completed);
            Assert.False(casing.activeSelf || toy.gameObject.activeSelf || bulb.activeSelf);
            Assert.True(machine.gameObject.activeSelf);
            // The machine object is only deactivated after the 1 s destroy effect, which is
            // checked at 1.1 s.
            EngineLoop.RunSeconds(1.1f);
            Assert.False(machine.gameObject.activeSelf);
        }

        [Fact]
        public void AnUnenlargedBulbSparksAndStaysPickableAndOnlyAMetalDishAntennaAttaches()
        {
            Build();
            GameObject small = Bulb(1f);
            Carry(small.transform.position, bulbPoint);
            // An ordinary bulb still attaches, but it stays pickable, keeps ShatterOnCollision,
            // throws sparks with their sound and leaves the lamp off.
            Assert.Same(bulbPoint, small.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.True(small.GetComponent<PickupableItem>().enabled);
            Assert.NotNull(small.GetComponent<ShatterOnCollision>());
            Assert.True(sparks.isPlaying);
            Assert.True(JobScene.IsPlaying(spark));
            Assert.False(lamp.activeSelf);

            // Turned to wood after the metal, or with no dish in it, the antenna can't be fitted.
            Assert.False(MakeAntenna(Vector3.zero, metal, dishData, wood, null).GetComponent<AttachableItem>().enabled);
            // Metal with only a null secondary has no dish, so it is expected disabled.
            Assert.False(MakeAntenna(Vector3.zero, metal, null).GetComponent<AttachableItem>().enabled);
            // Wood then metal: the latest material is metal, and the dish came from the earlier
            // combination, so it attaches.
            Assert.True(MakeAntenna(Vector3.zero, wood, dishData, metal, null).GetComponent<AttachableItem>().enabled);
        }

        [Fact]
        public void TheToysLeverSpinsItToANewSlotWithAClipAndAPullMidSpinStartsNoSecondSpin()
        {
            // No Build here; the toy stands alone.
            GrabbableHinge lever;
            AudioSourceHelper voice;
            SpeakNSpellController toy = Toy(out lever, out voice);
            Transform spinner = toy.transform.Find("Spinner");

            Pull(lever);
            AudioClip said = voice.Clip;
            // The spinner starts at slot 0, so the first pull should land on another letter.
            Assert.NotSame(letters[0], said);
            Assert.True(voice.IsPlaying);
            // The pull releases the lever from the hand, and after 0.3 s it is expected back at 0
            // exactly.
            Assert.Null(rig.Hands[1].InteractionHandController.CurrGrabbedItem);
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(0f, lever.NormalizedAxisValue);

            // The voice is stopped, so the pull during the spin can be shown to start no second
            // clip.
            voice.Stop();
            Pull(lever);
            Assert.False(voice.IsPlaying);
            EngineLoop.RunSeconds(2f);
            // After 2 s the spin has settled. Its angle over 120 gives the slot, such as 240
            // degrees giving slot 2, which must be nonzero, match to one decimal place and match
            // the clip heard.
            int slot = Mathf.RoundToInt(spinner.localEulerAngles.z / 120f);
            Assert.NotEqual(0, slot);
            Assert.Equal(slot * 120f, spinner.localEulerAngles.z, 1);
            Assert.Same(letters[slot], said);

            // The machine has disabled the toy: it still spins, to the empty round.
            toy.isDeviceDisabled = true;
            // With the device disabled, the spin ends on the empty-round clip instead of a letter.
            Pull(lever);
            Assert.Same(empty, voice.Clip);
        }
    }
}
