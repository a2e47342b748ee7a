/*
 * Tests Freb's menu controller on a rig whose first hand has a touch controller. Holding the left
 * Start button shows a preview in front of the hand, and releasing it either opens the demon-hand
 * window with a burrito or, if the spot is blocked, opens nothing. Build wires the controller to
 * its preview, window, attach point, portal, cast points and audio, activates it and lets 0.2 s
 * pass. The first test follows the burrito from being held out, to being taken by the other hand,
 * to the window retracting and then reopening.
 */
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J56_FrebsMenuTests : GameTest
    {
        /// <summary>
        /// Made in the constructor. Hands[0] gets the touch controller that the left Start button
        /// is read from, and Hands[1] does the grabbing.
        /// </summary>
        readonly MasterHMDAndInputController rig;
        readonly Material green = JobScene.Mat(), red = JobScene.Mat();
        readonly AudioClip openClip = JobScene.Clip("Open", 1f), stinger = JobScene.Clip("Stinger", 3f), fff = JobScene.Clip("FFF", 1f);
        MeshRenderer highlight;
        GameObject window;
        AttachablePoint burritoPoint;
        Animator windowAnimator;
        ParticleSystem portal;

        public J56_FrebsMenuTests()
        {
            rig = FirstScene.Create();
            JobScene.UseTouchController(rig.Hands[0]);
            EngineLoop.RunFrames(1);
        }

        // Freb's menu as the scene holds it: the preview mesh, a window with a demon hand holding out a burrito
        // (2 s extend, 1 s retract), the portal, and a capsule cast 1 m forward from the menu's spot.
        FrebsMenuController Build()
        {
            GameObject burrito = JobScene.Prefab("Burrito");
            // A small kinematic box lets the right hand find and grab the burrito without the
            // burrito falling from its point.
            burrito.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            burrito.AddComponent<Rigidbody>().isKinematic = true;
            burrito.AddComponent<AttachableItem>();

            GameObject go = JobScene.Inactive("FrebsMenu");
            highlight = JobScene.Child<MeshRenderer>(go, "Preview");
            window = new GameObject("Window");
            window.transform.SetParent(go.transform, false);
            windowAnimator = window.AddComponent<Animator>();
            burritoPoint = JobScene.Child<AttachablePoint>(window, "BurritoPoint");
            burritoPoint.prefabsToPopulateWith = new[] { burrito };
            portal = JobScene.Child<ParticleSystem>(go, "Portal");
            portal.playOnAwake = false;
            Transform cast1 = new GameObject("Cast1").transform, cast2 = new GameObject("Cast2").transform;
            cast1.SetParent(go.transform, false);
            cast2.SetParent(go.transform, false);
            cast2.localPosition = new Vector3(0f, 0f, 1f);
            FrebsMenuController frebs = go.AddComponent<FrebsMenuController>();
            JobScene.Set(frebs, "highlightMesh", highlight);
            JobScene.Set(frebs, "greenHighlight", green);
            JobScene.Set(frebs, "redHighlight", red);
            JobScene.Set(frebs, "windowObj", window);
            JobScene.Set(frebs, "burritoAttachPoint", burritoPoint);
            JobScene.Set(frebs, "frebsWindowAnimator", windowAnimator);
            JobScene.Set(frebs, "frebsWindowAnimationExtend", JobScene.Anim("DemonHand_Extend", 2f));
            JobScene.Set(frebs, "frebsWindowAnimationRetract", JobScene.Anim("DemonHand_Retract", 1f));
            JobScene.Set(frebs, "portalParticleSystems", new[] { portal });
            JobScene.Set(frebs, "castPoint1", cast1);
            JobScene.Set(frebs, "castPoint2", cast2);
            // A mask of -1 has every bit set, so the cast checks all layers, including the wall
            // that the second test adds.
            JobScene.Set(frebs, "castLayer", (LayerMask)(-1));
            JobScene.Set(frebs, "openClip", openClip);
            JobScene.Set(frebs, "stingerAudioSourceHelper", JobScene.Child<AudioSourceHelper>(go, "Stinger"));
            JobScene.Set(frebs, "musicStinger", stinger);
            JobScene.Set(frebs, "fFFAudioSourceHelper", JobScene.Child<AudioSourceHelper>(go, "FFF"));
            JobScene.Set(frebs, "fFFClips", new[] { fff });
            go.SetActive(true);
            // Gives the controller 0.2 s to settle before any test presses the button.
            EngineLoop.RunSeconds(0.2f);
            return frebs;
        }

        /// <summary>
        /// Holds Start for three frames, during which the preview must show, then releases for two
        /// frames, after which it must hide. The caller checks what the release did.
        /// </summary>
        void HoldAndRelease()
        {
            OVRInput.SetButton(OVRInput.Button.Start, OVRInput.Controller.LTouch, true);
            EngineLoop.RunFrames(3);
            Assert.True(highlight.enabled);
            OVRInput.SetButton(OVRInput.Button.Start, OVRInput.Controller.LTouch, false);
            EngineLoop.RunFrames(2);
            Assert.False(highlight.enabled);
        }

        [Fact]
        public void ReleasingTheMenuButtonAtAClearSpotOpensTheWindowAndTheHandRetractsOnceTheBurritoIsTaken()
        {
            FrebsMenuController frebs = Build();
            Assert.False(window.activeSelf);
            HoldAndRelease();
            Assert.Equal(green, highlight.sharedMaterial);
            // On release, the menu is placed 0.3 m ahead of the left hand along world z.
            Assert.Equal(rig.Hands[0].transform.position + new Vector3(0f, 0f, 0.3f), frebs.transform.position);
            Assert.True(window.activeSelf);
            Assert.True(JobScene.IsPlaying(openClip));
            Assert.True(JobScene.IsPlaying(stinger));
            AttachableItem burrito = burritoPoint.GetAttachedObject(0);
            Assert.NotNull(burrito);
            // The burrito cannot be picked up at first and becomes pickable within 0.6 s. By about
            // 2.1 s the FFF clip has started.
            Assert.False(burrito.PickupableItem.enabled);
            EngineLoop.RunSeconds(0.6f);
            Assert.True(burrito.PickupableItem.enabled);
            EngineLoop.RunSeconds(1.5f);
            Assert.True(JobScene.IsPlaying(fff));

            HandController right = rig.Hands[1];
            // The right hand is put on the burrito before it grabs, and the grab detaches the
            // burrito from the point.
            right.transform.position = burrito.transform.position;
            EngineLoop.RunFrames(2);
            right.GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.Equal(burrito.PickupableItem, right.InteractionHandController.CurrGrabbedItem);
            Assert.Equal(0, burritoPoint.NumAttachedItems);
            // Moving the hand away and waiting past the 1 s retract clip closes the window and
            // starts the portal particles.
            right.transform.position += new Vector3(1f, 0f, 0f);
            EngineLoop.RunSeconds(1.1f);
            Assert.False(window.activeSelf);
            Assert.True(portal.isPlaying);

            // A second hold and release opens the window again.
            HoldAndRelease();
            Assert.True(window.activeSelf);
        }

        [Fact]
        public void ASpotThatBecomesBlockedTurnsThePreviewRedAndOpensNothing()
        {
            Build();
            OVRInput.SetButton(OVRInput.Button.Start, OVRInput.Controller.LTouch, true);
            EngineLoop.RunFrames(3);
            Assert.Equal(green, highlight.sharedMaterial);
            // The wall goes up while the button is still held, and within two frames the preview
            // turns red, so the spot keeps being checked during the hold.
            GameObject wall = new GameObject("Wall");
            wall.transform.position = rig.Hands[0].transform.position + new Vector3(0f, 0f, 2.4f);
            wall.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.1f);
            EngineLoop.RunFrames(2);
            Assert.Equal(red, highlight.sharedMaterial);
            OVRInput.SetButton(OVRInput.Button.Start, OVRInput.Controller.LTouch, false);
            EngineLoop.RunFrames(2);
            // Releasing over a red spot leaves the window shut and plays no open sound.
            Assert.False(window.activeSelf);
            Assert.False(JobScene.IsPlaying(openClip));
        }
    }
}
