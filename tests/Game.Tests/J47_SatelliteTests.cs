/*
 * Tests for a satellite repair puzzle, each building a small scene in code and driving it frame by
 * frame with the right hand of a debug rig. Build wires a SatelliteController, with its bolts,
 * master panel, loose panels, battery point, button, fuse door and fuses, plus a battery status
 * bar, and stores each part in fields that the helpers and assertions read later. Build therefore
 * has to run before Press or any Carry that targets those parts. HandTo and Grabbing are the only
 * inputs: Carry chains them into grab, move and release, and Press drives the hand through the
 * button and back. The last test instead checks the satellite scene brain module that clears loose
 * pickups from a trigger zone.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;
using static Game.Tests.Parts;

namespace Game.Tests
{
    public class J47_SatelliteTests : GameTest
    {
        /// <summary>
        /// Hands[1] is the hand every helper moves and grabs with, and Hands[0] serves as a second
        /// hand in the handle test.
        /// </summary>
        readonly MasterHMDAndInputController rig;
        /// <summary>
        /// Recorded event names, which the tests compare against one "Satellite USED" entry per
        /// button push.
        /// </summary>
        readonly List<string> events;
        /// <summary>
        /// Each material is a separate instance, so Assert.Same shows exactly which one the
        /// controllers assigned to the button or wire.
        /// </summary>
        readonly Material red = JobScene.Mat(), green = JobScene.Mat(), redWire = JobScene.Mat(), greenWire = JobScene.Mat();
        /// <summary>
        /// failClick is the button's starting sound; the tests expect it to become click only while
        /// a full battery is attached.
        /// </summary>
        readonly AudioClip failClick = JobScene.Clip("FailClick", 1f), click = JobScene.Clip("Click", 1f);
        /// <summary>
        /// These are set by Build and stay null until it runs.
        /// </summary>
        AttachablePoint[] bolts;
        AttachablePoint panelPoint, batteryPoint, leftFuse, rightFuse;
        Rigidbody[] secondaryPanels;
        PushableButton button;
        MeshRenderer buttonRenderer, wire, bar;
        ParticleSystem failParticles;
        Animation fuseDoor;
        Transform barFull;

        public J47_SatelliteTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
        }

        /// <summary>
        /// The body is kinematic so the item does not fall under gravity before a hand or point
        /// takes it.
        /// </summary>
        static GameObject PickupPrefab(string name)
        {
            GameObject prefab = JobScene.Prefab(name);
            prefab.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            prefab.AddComponent<AttachableItem>();
            return prefab;
        }

        /// <summary>
        /// Each point is a trigger sphere of radius 0.05; a null content gives an empty populate
        /// list, which leaves the battery point free for a carried battery.
        /// </summary>
        static AttachablePoint Point(GameObject parent, string name, Vector3 at, GameObject content)
        {
            GameObject go = Part(parent, name, at);
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.05f;
            AttachablePoint point = go.AddComponent<AttachablePoint>();
            point.prefabsToPopulateWith = content != null ? new[] { content } : new GameObject[0];
            return point;
        }

        // The satellite in front of the right hand: two bolts pin the master panel (with its slider handle), which
        // covers two loose panels; a battery point, a button and a fuse door with two fuses.
        GameObject Build(bool panelHasSlider = true)
        {
            GameObject panel = PickupPrefab("MasterPanel");
            // Build(false) leaves out the grabbable slider handle, which is the case the handle
            // test expects a warning for.
            if (panelHasSlider)
            {
                GameObject handle = Part(panel, "Handle", new Vector3(0f, -0.1f, 0f));
                handle.AddComponent<BoxCollider>().size = Vector3.one * 0.03f;
                handle.AddComponent<Rigidbody>().isKinematic = true;
                handle.AddComponent<GrabbableItem>();
                handle.AddComponent<GrabbableSlider>();
            }
            // The root stays inactive while parts and fields are wired, so in Unity none of its
            // components start up until SetActive(true) further down.
            GameObject root = JobScene.Inactive("Satellite");
            root.transform.position = new Vector3(0.5f, 1.2f, 0.8f);
            bolts = new[] { Point(root, "Bolt0", new Vector3(-0.2f, 0.2f, 0f), PickupPrefab("Bolt")), Point(root, "Bolt1", new Vector3(0.2f, 0.2f, 0f), PickupPrefab("Bolt")) };
            panelPoint = Point(root, "PanelPoint", Vector3.zero, panel);
            batteryPoint = Point(root, "BatteryPoint", new Vector3(0f, -0.5f, 0f), null);
            leftFuse = Point(root, "LeftFuse", new Vector3(-0.6f, 0f, 0f), PickupPrefab("Fuse"));
            rightFuse = Point(root, "RightFuse", new Vector3(-0.9f, 0f, 0f), PickupPrefab("Fuse"));
            // Two loose panels sit behind the master panel at z offsets of 0.1 and 0.2.
            secondaryPanels = Enumerable.Range(0, 2).Select(i =>
            {
                GameObject p = Part(root, "Panel" + i, new Vector3(0f, 0f, 0.1f * (i + 1)));
                p.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
                p.AddComponent<PickupableItem>();
                // The panel's Rigidbody is returned, and one is added only if none is found.
                return p.GetComponent<Rigidbody>() ?? p.AddComponent<Rigidbody>();
            }).ToArray();
            GameObject cap = Part(root, "Button", new Vector3(0.5f, -0.5f, 0f));
            cap.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            button = cap.AddComponent<PushableButton>();
            // The button starts with the fail sound to match the locked state.
            button.soundWhenPushed = failClick;
            buttonRenderer = cap.AddComponent<MeshRenderer>();
            wire = Part(root, "Wire", Vector3.down).AddComponent<MeshRenderer>();
            wire.sharedMaterial = JobScene.Mat();
            failParticles = Part(root, "Sparks", Vector3.zero).AddComponent<ParticleSystem>();
            fuseDoor = root.AddComponent<Animation>();
            AnimationClip open = JobScene.Anim("FuseDoorOpen", 0.5f);
            fuseDoor.AddClip(open, open.name);
            SatelliteController satellite = root.AddComponent<SatelliteController>();
            // Field names alternate with their values, so an even index is a name and the
            // following index is that field's value.
            object[] fields = { "thisWorldItemData", JobScene.Asset<WorldItemData>("Satellite"), "boltAttachPoints", bolts, "panelAttachPoint", panelPoint,
                "secondaryPanels_rb", secondaryPanels, "batteryAttachPoint", batteryPoint, "pushButton", button, "buttonRenderer", buttonRenderer, "redButton", red,
                "buttonFailClip", failClick, "failParticles", failParticles, "greenButton", green, "regularClickClip", click, "buttonWire", wire,
                "uvScroll", wire.gameObject.AddComponent<UVScroll>(), "redWire", redWire, "greenWire", greenWire, "fuseDoorAnim", fuseDoor,
                "fuseDoorOpen", open, "leftFuseAttachPoint", leftFuse, "rightFuseAttachPoint", rightFuse };
            // The loop steps by two; an odd-length array would make fields[i + 1] run past the
            // end.
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(satellite, (string)fields[i], fields[i + 1]);
            }
            // The bar renderer's own transform serves as the status bar's empty end, and barFull,
            // 0.3 higher, serves as its full end.
            bar = Part(root, "Bar", new Vector3(0.3f, -0.7f, 0f)).AddComponent<MeshRenderer>();
            SatelliteBatteryStatusBar status = root.AddComponent<SatelliteBatteryStatusBar>();
            barFull = Part(root, "Full", new Vector3(0.3f, -0.4f, 0f)).transform;
            JobScene.Set(status, "progressMesh", bar);
            JobScene.Set(status, "attachablePoint", batteryPoint);
            JobScene.Set(status, "empty", bar.transform);
            JobScene.Set(status, "full", barFull);
            root.SetActive(true);
            // Three frames let the newly activated components finish starting up before a test
            // asserts anything.
            EngineLoop.RunFrames(3);
            return root;
        }

        /// <summary>
        /// The battery appears at the right hand, so a Carry that starts at its position grabs it
        /// at once; charge 1f counts as full, and the second test shows that 0.99f does not.
        /// </summary>
        MicroverseBatteryController Battery(float charge)
        {
            GameObject go = JobScene.Inactive("Battery");
            go.transform.position = rig.Hands[1].transform.position;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.06f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<AttachableItem>();
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { JobScene.Mat(), JobScene.Mat() };
            GameObject gauge = Part(go, "Gauge", Vector3.zero);
            MicroverseBatteryController battery = go.AddComponent<MicroverseBatteryController>();
            JobScene.Set(battery, "gaugeTransform", gauge.transform);
            JobScene.Set(battery, "gaugeMesh", gauge.AddComponent<MeshRenderer>());
            gauge.GetComponent<MeshRenderer>().sharedMaterial = JobScene.Mat();
            JobScene.Set(battery, "batteryMesh", go.GetComponent<MeshRenderer>());
            JobScene.Set(battery, "loopChargedAudioSourceHelper", Part(go, "Loop", Vector3.zero).AddComponent<LanlaLin.Audio.AudioSourceHelper>());
            JobScene.Set(battery, "initialCharge", charge);
            go.SetActive(true);
            EngineLoop.RunFrames(2);
            return battery;
        }

        /// <summary>
        /// The hand moves in six equal steps, one frame each, then settles for two frames; from x 0
        /// to 0.6 it passes 0.1, 0.2 and so on up to 0.6, so it never jumps straight to the target.
        /// </summary>
        void HandTo(Vector3 to)
        {
            Vector3 from = rig.Hands[1].transform.position;
            for (int i = 1; i <= 6; i++)
            {
                rig.Hands[1].transform.position = Vector3.Lerp(from, to, i / 6f);
                EngineLoop.RunFrames(1);
            }
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Toggles the debug controller's grab flag and gives the interaction code two frames to
        /// react.
        /// </summary>
        void Grabbing(bool grabbing)
        {
            rig.Hands[1].GetDebugTrackedController().isGrabbing = grabbing;
            EngineLoop.RunFrames(2);
        }

        // The right hand takes what is at from, carries it to to and lets go there.
        void Carry(Vector3 from, Vector3 to)
        {
            HandTo(from);
            Grabbing(true);
            HandTo(to);
            Grabbing(false);
        }

        /// <summary>
        /// The hand goes to the button's centre and then 0.5 back along -z, so each Press is one
        /// push followed by moving away.
        /// </summary>
        void Press()
        {
            HandTo(button.transform.position);
            HandTo(button.transform.position + Vector3.back * 0.5f);
        }

        [Fact]
        public void UnboltedPanelComesOffAndAFullBatteryLetsTheButtonOpenTheFuseDoor()
        {
            Build();
            // While the panel is bolted its pickup is disabled, while its slider handle is already
            // grabbable.
            PickupableItem panel = panelPoint.GetAttachedObject(0).PickupableItem;
            Assert.False(panel.enabled);
            Assert.False(leftFuse.GetAttachedObject(0).PickupableItem.enabled);
            Assert.True(panel.GetComponentInChildren<GrabbableSlider>().Grabbable.enabled);
            Assert.True(secondaryPanels.All(p => p.isKinematic && !p.GetComponent<GrabbableItem>().enabled));

            Vector3 away = new Vector3(0.5f, 1.2f, 0.2f);
            // Pulling one bolt out is not enough; the panel stays locked until both bolts are
            // gone.
            Carry(bolts[0].transform.position, away);
            Assert.False(panel.enabled);
            Carry(bolts[1].transform.position + Vector3.up * 0.03f, away + Vector3.right * 0.2f);
            Assert.True(panel.enabled);
            // Lifting the freed panel detaches it, which releases the loose panels, makes them
            // grabbable and disables the panel and bolt points.
            Carry(panelPoint.transform.position + Vector3.up * 0.02f, away + Vector3.left * 0.3f);
            Assert.Null(panel.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.True(secondaryPanels.All(p => !p.isKinematic && p.GetComponent<GrabbableItem>().enabled));
            Assert.False(panelPoint.enabled || bolts[0].enabled);
            // The loose panels are frozen again so that they do not fall while the rest of the
            // test runs.
            foreach (Rigidbody p in secondaryPanels)
            {
                p.isKinematic = true;
            }

            MicroverseBatteryController battery = Battery(1f);
            // Attaching a full battery switches the button and wire to green and starts the wire
            // scroll.
            Carry(battery.transform.position, batteryPoint.transform.position);
            Assert.Same(batteryPoint, battery.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.Same(green, buttonRenderer.sharedMaterial);
            Assert.Same(greenWire, wire.sharedMaterial);
            Assert.True(wire.GetComponent<UVScroll>().enabled);
            // After 1.8 seconds the bar is expected within 0.005 of its full position.
            EngineLoop.RunSeconds(1.8f);
            Assert.True((barFull.position - bar.transform.position).magnitude < 0.005f);

            // A push with a full battery sends the event, opens the fuse door, plays click, frees
            // both fuses and locks the battery in place.
            Press();
            Assert.Equal(new[] { "Satellite USED" }, events);
            Assert.True(fuseDoor.isPlaying && fuseDoor["FuseDoorOpen"].enabled);
            Assert.True(JobScene.IsPlaying(click));
            Assert.True(leftFuse.GetAttachedObject(0).PickupableItem.enabled && rightFuse.GetAttachedObject(0).PickupableItem.enabled);
            Assert.False(battery.GetComponent<PickupableItem>().enabled);

            // Every push is used; the door opens once.
            fuseDoor.Stop();
            // The door was stopped by hand, so if it is still not playing after this push, the
            // second push did not reopen it, although the event is still recorded.
            Press();
            Assert.Equal(new[] { "Satellite USED", "Satellite USED" }, events);
            Assert.False(fuseDoor.isPlaying);
        }

        [Fact]
        public void ALockedPushOnlySparksAndClicksAndTakingTheBatteryOffBeforeOpeningRelocks()
        {
            Build();
            MicroverseBatteryController weak = Battery(0.99f);
            // Attaching directly, without a carry, is enough to trigger the charge check.
            weak.GetComponent<AttachableItem>().AttachTo(batteryPoint);
            // With 0.99 charge the button renderer keeps its initial null material and is never
            // set to green.
            Assert.Null(buttonRenderer.sharedMaterial);
            Press();
            Assert.Equal(new[] { "Satellite USED" }, events);
            Assert.True(failParticles.isPlaying);
            Assert.True(JobScene.IsPlaying(failClick));
            Assert.False(fuseDoor.isPlaying);
            weak.GetComponent<AttachableItem>().Detach();

            MicroverseBatteryController full = Battery(1f);
            // A full battery swaps the push sound to click, and detaching before any push restores
            // red, redWire, failClick and a stopped wire scroll.
            full.GetComponent<AttachableItem>().AttachTo(batteryPoint);
            Assert.Same(click, button.soundWhenPushed);
            full.GetComponent<AttachableItem>().Detach();
            Assert.Same(red, buttonRenderer.sharedMaterial);
            Assert.Same(redWire, wire.sharedMaterial);
            Assert.Same(failClick, button.soundWhenPushed);
            Assert.False(wire.GetComponent<UVScroll>().enabled);
            EngineLoop.RunSeconds(1.8f);
            // After the battery is removed, a later push neither opens the door nor frees the
            // fuses.
            Press();
            Assert.False(fuseDoor.isPlaying);
            Assert.False(leftFuse.GetAttachedObject(0).PickupableItem.enabled);
        }

        [Fact]
        public void HoldingThePanelHandleWhileTheLastBoltComesOutHandsThePanelToThatHandAndAPanelWithoutHandleWarns()
        {
            Build();
            PickupableItem panel = panelPoint.GetAttachedObject(0).PickupableItem;
            // The first bolt is detached directly, so the right hand's carry removes the last one.
            bolts[0].GetAttachedObject(0).Detach();
            InteractionHandController left = rig.Hands[0].InteractionHandController;
            // The left hand holds the slider before the panel is freed, and on release the panel
            // ends up in that hand with its slider disabled.
            left.ReGrabGrabbable(panel.GetComponentInChildren<GrabbableSlider>().Grabbable);
            Carry(bolts[1].transform.position + Vector3.up * 0.03f, new Vector3(0.5f, 1.2f, 0.2f));
            Assert.Same(panel, left.CurrGrabbedItem);
            Assert.Null(panel.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.False(panel.GetComponentInChildren<GrabbableSlider>().Grabbable.enabled);

            // The list is taken before Build(false) and checked after it, so it must also pick up
            // warnings logged after this call.
            List<string> warnings = JobScene.Logs(LogType.Warning);
            Build(false);
            Assert.Contains("The Satellite Panel is missing a child that acts as a grabbable slider.", warnings);
        }

        [Fact]
        public void TheSceneBrainClearsLoosePickupsFromTheSatelliteTrigger()
        {
            // The zone sits between the rig and the satellite position used by Build, and its
            // trigger feeds the module.
            GameObject zone = JobScene.Inactive("SatelliteZone");
            zone.transform.position = new Vector3(0.5f, 1.2f, 0.3f);
            zone.AddComponent<BoxCollider>().isTrigger = true;
            RigidbodyEnterExitTriggerEvents trigger = zone.AddComponent<RigidbodyEnterExitTriggerEvents>();
            zone.AddComponent<BrainControlledObjectInstance>();
            BrainControlledModule_SatelliteScene module = zone.AddComponent<BrainControlledModule_SatelliteScene>();
            JobScene.Set(module, "rigidbodyEnterExitTrigger", trigger);
            zone.SetActive(true);
            // The wrench will be held, the screw sits loose in the zone, and the antenna has no
            // pickup component.
            GameObject held = PickupPrefab("Wrench"), loose = PickupPrefab("Screw"), prop = JobScene.Inactive("Antenna");
            // The prefabs are replaced by their instances, so the assertions check the spawned
            // objects.
            held = Object.Instantiate(held, rig.Hands[1].transform.position, Quaternion.identity);
            loose = Object.Instantiate(loose, zone.transform.position, Quaternion.identity);
            prop.transform.position = zone.transform.position;
            prop.AddComponent<BoxCollider>();
            prop.AddComponent<Rigidbody>().isKinematic = true;
            prop.SetActive(true);
            EngineLoop.RunFrames(2);
            Grabbing(true);
            Assert.True(held.GetComponent<PickupableItem>().IsCurrInHand);

            JobScene.EffectRun run = JobScene.RunEffect(module, "ClearLooseObjectsInScene");
            EngineLoop.RunFrames(2);

            Assert.True(run.Completed);
            // The held wrench is cleared as well as the loose screw even though it is outside the
            // zone, while the antenna without a pickup stays active and the hand ends up empty.
            Assert.False(held.activeSelf || loose.activeSelf);
            Assert.True(prop.activeSelf);
            Assert.Null(rig.Hands[1].InteractionHandController.CurrGrabbedItem);
        }
    }
}
