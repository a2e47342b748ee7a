/*
 * Builds the chemistry set and the Fleeb set as inactive objects, wires their private fields with
 * SetAll, then activates them and checks how they respond. Solids reach the chemistry set when the
 * hand carries pickups into its tray. Fluids arrive through direct ApplyParticleQuantity calls on
 * a ParticleCollectionZone. The hand drags the burner valve as a hinge and the Fleeb handle as a
 * slider. Assertions read the recorded event strings, Animator parameters, renderer colours,
 * volumes and the nozzle's fluid.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;
using static Game.Tests.Parts;

namespace Game.Tests
{
    // J43: the chemistry set (items, fluids, burner, nozzle, animations) and the Fleeb egg maker.
    public class J43_ChemistrySetTests : GameTest
    {
        readonly PlayerHand hand;
        readonly List<string> events;
        /// <summary>
        /// Potion is the set's only correct combination and water its default fluid; the tests
        /// watch the nozzle switch between the two.
        /// </summary>
        readonly WorldItemData potion = Asset<WorldItemData>("Potion"), water = Asset<WorldItemData>("Water");
        ChemistrySetController chemSet;
        GrabbableHinge burner;
        GravityDispensingItem nozzle;
        Animator solids, liquids, center;

        public J43_ChemistrySetTests()
        {
            hand = new PlayerHand(FirstScene.Create());
            events = Events();
        }

        /// <summary>
        /// Loads the item asset and sets its overall colour by reflection; the set's screens show
        /// that colour.
        /// </summary>
        static WorldItemData Colored(string name, Color color)
        {
            WorldItemData data = Asset<WorldItemData>(name);
            Set(data, "overallColor", color);
            return data;
        }

        void BuildChemSet()
        {
            GameObject go = Inactive("ChemSet");
            go.transform.position = new Vector3(0f, 1f, 1f);
            WorldItem item = go.AddComponent<WorldItem>();
            Set(item, "data", Asset<WorldItemData>("ChemSet"));
            GameObject tray = Part(go, "Tray", Vector3.zero);
            tray.AddComponent<BoxCollider>().isTrigger = true;
            // The tray's trigger events feed the ItemCollectionZone added to the same tray.
            tray.AddComponent<RigidbodyEnterExitTriggerEvents>();
            // The valve sits 2 m behind the set with a 0.8 m box the hand can take. Its hinge
            // starts locked at the lower position.
            GameObject valve = Part(go, "BurnerValve", new Vector3(0f, 0f, -2f));
            valve.AddComponent<Rigidbody>();
            valve.AddComponent<BoxCollider>().size = Vector3.one * 0.8f;
            valve.AddComponent<GrabbableItem>();
            burner = valve.AddComponent<GrabbableHinge>();
            Set(burner, "initialLock", LimitedIndirectGrabbableController.LockingPosition.Lower);
            GameObject tip = Part(go, "Nozzle", new Vector3(2f, 0f, 0f));
            nozzle = tip.AddComponent<GravityDispensingItem>();
            Set(nozzle, "particleEffect", tip.AddComponent<ParticleSystem>());
            Gradient heat = new Gradient();
            // Black at no heat and red at full, so turning the valve to the top leaves the heat
            // screen red.
            heat.SetKeys(new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.red, 1f) }, new[] { new GradientAlphaKey(1f, 0f) });

            chemSet = go.AddComponent<ChemistrySetController>();
            // With potion as the only correct combination, one blue crystal is enough for the
            // nozzle to hold potion in the first test.
            SetAll(chemSet, "itemCollectionZone", tray.AddComponent<ItemCollectionZone>(), "itemsRenderer", Screen(go, "Solids"),
                "fluidZone", Part(go, "Flask", Vector3.up).AddComponent<ParticleCollectionZone>(), "fluidRenderer", Screen(go, "Liquid"),
                "burnerValve", burner, "burnerFlameFX", Part(go, "Flame", Vector3.zero).AddComponent<ParticleSystem>(), "heatRenderer", Screen(go, "Heat"),
                "combinationRenderer", Screen(go, "Combination"), "heatGradient", heat, "nozzle", nozzle, "defaultFluid", water,
                "chemSetItem", item, "correctCombos", new List<WorldItemData> { potion });
            ChemistrySetAnimationController animation = go.AddComponent<ChemistrySetAnimationController>();
            solids = Part(go, "SolidsAnim", Vector3.zero).AddComponent<Animator>();
            liquids = Part(go, "LiquidsAnim", Vector3.zero).AddComponent<Animator>();
            center = Part(go, "CenterAnim", Vector3.zero).AddComponent<Animator>();
            // With a maximum volume of 300, a flask holding 150 gives a Blend of 0.5.
            SetAll(animation, "solidsAnimator", solids, "liquidsAnimator", liquids, "centerAnimator", center, "chemSet", chemSet, "maxVolume", 300f);
            go.SetActive(true);
        }

        /// <summary>
        /// Creates a pickup with the item's data, named after it, and activates it so the hand can
        /// grab it.
        /// </summary>
        static GameObject Crystal(WorldItemData data, Vector3 at)
        {
            GameObject go = Pickup(data.name, at, data);
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void ItemsFluidsAndTheBurnerColourTheSetWhichPoursItsPotion()
        {
            BuildChemSet();
            WorldItemData blue = Colored("BlueCrystal", Color.blue), goo = Colored("GreenGoo", Color.green);
            GameObject crystal = Crystal(blue, new Vector3(1f, 1f, 0f));
            hand.Carry(crystal.transform.position, chemSet.transform.position);
            // Laying the crystal in the tray raises exactly one event and sets Fill on the solids
            // and centre animators.
            Assert.Equal(new[] { "BlueCrystal ADDED_TO ChemSet" }, events);
            Assert.True(solids.GetBool("Fill"));
            Assert.True(center.GetBool("Fill"));
            // The solids screen sits halfway between white and blue, that is (0.5, 0.5, 1).
            Assert.Equal(Color.Lerp(Color.white, Color.blue, 0.5f), chemSet.transform.Find("Solids").GetComponent<Renderer>().material.color);
            Assert.Same(potion, nozzle.FluidToDispense);

            // Green goo keeps pouring in for over two seconds.
            ParticleCollectionZone flask = chemSet.transform.Find("Flask").GetComponent<ParticleCollectionZone>();
            // Thirty additions of 5, five frames apart, fill the flask to 30 × 5 = 150.
            for (int i = 0; i < 30; i++)
            {
                flask.ApplyParticleQuantity(goo, 5f, 20f);
                EngineLoop.RunFrames(5);
            }
            Assert.Contains("GreenGoo FLUID_ADDED_TO ChemSet", events);
            Assert.Equal(150f, chemSet.FluidVolume);
            Assert.Equal(0.5f, liquids.GetFloat("Blend"));
            // Green is the only fluid, so the liquid screen shows pure green.
            Assert.Equal(Color.green, chemSet.transform.Find("Liquid").GetComponent<Renderer>().material.color);

            // The player turns the burner valve up to the top.
            Vector3 pivot = burner.transform.position;
            // Dragging from 0.3 m behind the valve's pivot to 0.3 m above it swings the hinge to
            // the top, after which the flame allows 100 particles.
            hand.Carry(pivot + Vector3.back * 0.3f, pivot + Vector3.up * 0.3f);
            Assert.Equal(100, chemSet.transform.Find("Flame").GetComponent<ParticleSystem>().maxParticles);
            Assert.Equal(Color.red, chemSet.transform.Find("Heat").GetComponent<Renderer>().material.color);

            // Tipping the nozzle pours the potion out of the set.
            nozzle.transform.rotation = Quaternion.Euler(180f, 0f, 0f);
            EngineLoop.RunSeconds(1f);
            Assert.True(nozzle.IsDispensing);
            Assert.InRange(chemSet.FluidVolume, 99f, 101f);
        }

        [Fact]
        public void TheSetDrainsBackToWaterAndItsAnimationsDrain()
        {
            BuildChemSet();
            GameObject crystal = Crystal(Colored("BlueCrystal", Color.blue), new Vector3(1f, 1f, 0f));
            hand.Carry(crystal.transform.position, chemSet.transform.position);
            // Clearing the Fill trigger first means the later Fill check shows a fresh fill, not
            // the first one.
            solids.ResetTrigger("Fill");
            // Clear empties the set: the nozzle returns to water, both animators get Drain, the
            // volume drops to 0 and the solids screen turns white.
            chemSet.Clear();
            Assert.Same(water, nozzle.FluidToDispense);
            Assert.True(solids.GetBool("Drain"));
            Assert.True(center.GetBool("Drain"));
            Assert.Equal(0f, chemSet.FluidVolume);
            Assert.Equal(Color.white, chemSet.transform.Find("Solids").GetComponent<Renderer>().material.color);

            // After the clear, lifting the crystal out already sets potion again, and laying it
            // back fills the solids animator.
            hand.Carry(crystal.transform.position, new Vector3(1f, 1f, 0f));
            Assert.Same(potion, nozzle.FluidToDispense);
            hand.Carry(crystal.transform.position, chemSet.transform.position);
            Assert.True(solids.GetBool("Fill"));
            Assert.Same(potion, nozzle.FluidToDispense);
        }

        GrabbableSlider handle;
        ParticleCollectionZone fleebFunnel;
        /// <summary>
        /// BuildFleebSet fills this with three lights, in order.
        /// </summary>
        List<ChemSetLightController> lights = new List<ChemSetLightController>();

        // The Fleeb set: a funnel for up to three fluids with a light each, and a handle pulled down to make the egg.
        void BuildFleebSet()
        {
            GameObject go = Inactive("FleebSet");
            go.transform.position = new Vector3(-2f, 1f, 1f);
            // The egg template lives under an inactive container, so it stays dormant and the set
            // spawns a copy of it.
            Transform prefabs = Inactive("Prefabs").transform;
            GameObject egg = Part(prefabs.gameObject, "FleebEgg", Vector3.zero);
            GameObject[] stages = { Part(egg, "Small", Vector3.zero), Part(egg, "Medium", Vector3.zero), Part(egg, "Large", Vector3.zero) };
            SetAll(egg.AddComponent<FleebEggController>(), "stageModels", stages, "renderers", new[] { Screen(egg, "Shell") });
            // Three lights, each with an Off and an On child for the set to switch.
            for (int i = 0; i < 3; i++)
            {
                ChemSetLightController light = Part(go, "Light" + i, Vector3.zero).AddComponent<ChemSetLightController>();
                SetAll(light, "off", Part(light.gameObject, "Off", Vector3.zero), "on", Part(light.gameObject, "On", Vector3.zero));
                lights.Add(light);
            }
            GameObject handleObject = Part(go, "Handle", new Vector3(0f, 0f, -1f));
            handleObject.AddComponent<Rigidbody>();
            handleObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            handleObject.AddComponent<GrabbableItem>();
            handle = handleObject.AddComponent<GrabbableSlider>();
            // The handle starts locked at the upper end of its slot.
            Set(handle, "initialLock", LimitedIndirectGrabbableController.LockingPosition.Upper);
            WorldItem item = go.AddComponent<WorldItem>();
            Set(item, "data", Asset<WorldItemData>("FleebSet"));
            fleebFunnel = Part(go, "Funnel", Vector3.up).AddComponent<ParticleCollectionZone>();
            ChemFleebSetController fleeb = go.AddComponent<ChemFleebSetController>();
            // Gray is the base colour that the fluids blend into, and after the egg is made the
            // indicator returns to gray.
            SetAll(fleeb, "fluidZone", fleebFunnel, "handle", handle, "lights", lights, "fleebColor", Color.gray, "fleebEgg", egg,
                "fleebEggSpawn", Part(go, "EggSpawn", new Vector3(0f, -0.5f, 0f)).transform, "indicator", Screen(go, "Indicator"), "worldItem", item,
                "birthingFluids", go.AddComponent<ParticleSystem>());
            go.SetActive(true);
            // One frame lets the set start before any fluid is applied.
            EngineLoop.RunFrames(1);
        }

        // The player pulls the handle down its 0.2 m slot.
        void PullHandle()
        {
            // Moving 0.25 m left overshoots the 0.2 m slot, so the handle reaches the bottom.
            hand.Carry(handle.transform.position, handle.transform.position + Vector3.left * 0.25f);
        }

        [Fact]
        public void TheFleebSetMakesAnEggSizedAndColouredByItsFluids()
        {
            BuildFleebSet();
            WorldItemData red = Colored("Red", Color.red), blue = Colored("Blue", Color.blue);
            // Two reds and a blue give two USED events and two lights on, matching the two
            // different fluids rather than the three additions.
            fleebFunnel.ApplyParticleQuantity(red, 5f, 20f);
            fleebFunnel.ApplyParticleQuantity(red, 5f, 20f);
            fleebFunnel.ApplyParticleQuantity(blue, 5f, 20f);
            Assert.Equal(new[] { "FleebSet USED", "FleebSet USED" }, events);
            Assert.True(lights[1].transform.Find("On").gameObject.activeSelf);
            Assert.False(lights[2].transform.Find("On").gameObject.activeSelf);
            // Each different fluid is blended in once: gray (0.5, 0.5, 0.5) with red gives (0.75,
            // 0.25, 0.25), and that with blue gives (0.375, 0.125, 0.625).
            Color blend = Color.Lerp(Color.Lerp(Color.gray, Color.red, 0.5f), Color.blue, 0.5f);
            Assert.Equal(blend, handle.transform.parent.Find("Indicator").GetComponent<Renderer>().material.color);

            PullHandle();
            // The egg appears at EggSpawn showing the Medium model, with the blend on its shell
            // and an ACTIVATED event; the lights go off and the indicator returns to gray.
            FleebEggController egg = Object.FindObjectOfType<FleebEggController>();
            Assert.Equal(handle.transform.parent.Find("EggSpawn").position, egg.transform.position);
            Assert.True(egg.transform.Find("Medium").gameObject.activeSelf);
            Assert.False(egg.transform.Find("Small").gameObject.activeSelf);
            Assert.Equal(blend, egg.transform.Find("Shell").GetComponent<Renderer>().material.color);
            Assert.Equal("FleebSet ACTIVATED", events[2]);
            Assert.False(lights[0].transform.Find("On").gameObject.activeSelf);
            Assert.Equal(Color.gray, handle.transform.parent.Find("Indicator").GetComponent<Renderer>().material.color);
        }

        [Fact]
        public void PullingTheHandleWithNoFluidMakesNoEgg()
        {
            // An empty pull is expected to log a plain message while raising no event and making
            // no egg.
            List<string> logged = Logs(LogType.Log);
            BuildFleebSet();
            PullHandle();
            Assert.Contains("NO FLUID ADDED!", logged);
            Assert.Null(Object.FindObjectOfType<FleebEggController>());
            Assert.Empty(events);
        }
    }
}
