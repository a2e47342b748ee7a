/*
 * Tests outline highlighting, shaking, collision sparks and trigger audio. Highlightable builds an
 * item whose mesh sits on a child and gets one outline container, and OutlineShown reads that
 * container's renderer. Tests drive selection by moving a hand or calling SetSelected, or move
 * bodies and items into colliders, then check outline visibility, particle counts, audio and the
 * hand's haptics.
 */
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;
using static Game.Tests.J18SceneData;

namespace Game.Tests
{
    public class J20_HighlightTests : GameTest
    {
        // An item whose mesh, on a child, gets the outline.
        static HighlightableMeshController Highlightable(string name, Vector3 position)
        {
            // Only the child's MeshFilter is listed, so exactly one outline container is expected,
            // parented under that child.
            return Item(name, position, null, go =>
            {
                GameObject model = new GameObject(name + "Model");
                model.transform.SetParent(go.transform, false);
                MeshFilter filter = model.AddComponent<MeshFilter>();
                filter.sharedMesh = new Mesh();
                model.AddComponent<MeshRenderer>();
                JobScene.Set(go.AddComponent<HighlightableMeshController>(), "meshFilters", new[] { filter });
            }).GetComponent<HighlightableMeshController>();
        }

        static bool OutlineShown(HighlightableMeshController highlight)
        {
            // Visibility is taken from whether the first container's renderer is enabled.
            return highlight.ModelOutlineContainers[0].ModelRenderer.enabled;
        }

        /// <summary>
        /// Moving the hand onto the lamp should select it and show the outline; moving the hand
        /// away should hide it again.
        /// </summary>
        [Fact]
        public void TheOutlineShowsWhileAHandCanGrabTheItem()
        {
            HandController hand = FirstScene.Create().Hands[0];
            HighlightableMeshController lamp = Highlightable("Lamp", new Vector3(0f, 1f, 2f));
            ModelOutlineContainer outline = Assert.Single(lamp.ModelOutlineContainers);
            Assert.Equal(lamp.MeshFilters[0].transform, outline.transform.parent);
            EngineLoop.RunFrames(2);
            Assert.False(OutlineShown(lamp));

            hand.transform.position = lamp.transform.position;
            EngineLoop.RunFrames(2);
            Assert.True(lamp.GetComponent<InteractableItem>().IsSelected);
            Assert.True(OutlineShown(lamp));

            hand.transform.position = new Vector3(0f, 1f, 0f);
            EngineLoop.RunFrames(2);
            Assert.False(OutlineShown(lamp));
        }

        /// <summary>
        /// After the mesh is swapped and refreshed, the old container should be destroyed within a
        /// frame and a new one built. Its outline stays shown because the item is still selected,
        /// and it follows the selection afterwards.
        /// </summary>
        [Fact]
        public void ForceRefreshRebuildsTheOutlineOnTheNewMeshAndKeepsItsVisibility()
        {
            HighlightableMeshController lamp = Highlightable("Lamp", Vector3.zero);
            ModelOutlineContainer before = lamp.ModelOutlineContainers[0];
            lamp.GetComponent<InteractableItem>().SetSelected(true);
            Mesh bitten = new Mesh();
            lamp.MeshFilters[0].sharedMesh = bitten;

            lamp.ForceRefreshMeshes();
            EngineLoop.RunFrames(1);

            Assert.False(before);
            ModelOutlineContainer after = lamp.ModelOutlineContainers[0];
            Assert.Equal(lamp.MeshFilters[0].mesh, after.ModelRenderer.GetComponent<MeshFilter>().sharedMesh);
            Assert.True(OutlineShown(lamp));
            lamp.GetComponent<InteractableItem>().SetSelected(false);
            Assert.False(OutlineShown(lamp));
        }

        /// <summary>
        /// A null connection logs one error naming the item. Once connected to the shade, the
        /// outline follows the shade's selection and ignores the lamp's own.
        /// </summary>
        [Fact]
        public void ConnectingToAnotherItemMovesTheOutlineToItAndANullItemIsLogged()
        {
            HighlightableMeshController lamp = Highlightable("Lamp", Vector3.zero);
            InteractableItem shade = Item("Shade", Vector3.one).GetComponent<InteractableItem>();

            Assert.Equal(new[] { "Tried to force connection to a null interactable item: Lamp" }, Logged(LogType.Error, () => lamp.ForceConnectionToInteractableItem(null)));
            lamp.ForceConnectionToInteractableItem(shade);
            lamp.GetComponent<InteractableItem>().SetSelected(true);
            Assert.False(OutlineShown(lamp));
            shade.SetSelected(true);
            Assert.True(OutlineShown(lamp));
        }

        /// <summary>
        /// Four steps of 0.05 units, one per frame, should count as a shake: the second rattle clip
        /// plays, the dust gets 20 particles and the hand has active haptic patterns.
        /// </summary>
        [Fact]
        public void ShakingAHeldItemPlaysASoundPulsesTheHandAndEmitsParticles()
        {
            HandController hand = FirstScene.Create().Hands[1];
            AudioClip[] rattles = { Clip("Rattle0"), Clip("Rattle1") };
            ParticleSystem dust = new GameObject("Dust").AddComponent<ParticleSystem>();
            dust.Stop();
            Item("Maraca", hand.transform.position, null, go =>
            {
                ShakingController shaking = go.AddComponent<ShakingController>();
                JobScene.Set(shaking, "grabbableItem", go.GetComponent<PickupableItem>());
                JobScene.Set(shaking, "shakeClips", rattles);
                JobScene.Set(shaking, "particleSystem", dust);
                JobScene.Set(shaking, "enableHaptics", true);
            });
            EngineLoop.RunFrames(2);
            SetGrabbing(hand, true);
            EngineLoop.RunSeconds(0.2f);
            // The grab alone, with the hand still, gives no particles.
            Assert.Equal(0, dust.particleCount);

            for (int i = 0; i < 4; i++)
            {
                hand.transform.position += new Vector3(0.05f, 0f, 0f);
                EngineLoop.RunFrames(1);
            }

            Assert.True(IsPlaying(rattles[1]));
            Assert.Equal(20, dust.particleCount);
            // The hand's active haptic patterns.
            Assert.NotEmpty((IList)JobScene.Get(hand.GetComponent<HapticsController>(), "haptics"));
        }

        /// <summary>
        /// A block moving at 2 units/s onto the listed face gives no sparks within 0.2 s, while one
        /// at 5 units/s gives at least 27 within 0.12 s.
        /// </summary>
        [Fact]
        public void OnlyAHardEnoughHitOnAListedColliderMakesSparks()
        {
            ParticleSystem sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
            sparks.Stop();
            Build("Anvil", Vector3.zero, go =>
            {
                BoxCollider face = go.AddComponent<BoxCollider>();
                CollisionSparks collisionSparks = go.AddComponent<CollisionSparks>();
                JobScene.Set(collisionSparks, "particles", sparks);
                JobScene.Set(collisionSparks, "allowedColliders", new Collider[] { face });
            });
            Rigidbody slow = Build("Slow", new Vector3(0f, 0.7f, 0f), go => go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f).AddComponent<Rigidbody>();
            slow.useGravity = false;
            slow.velocity = new Vector3(0f, -2f, 0f);
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal(0, sparks.particleCount);
            // The slow block is deactivated so it cannot touch the anvil during the second part.
            slow.gameObject.SetActive(false);

            Rigidbody hammer = Build("Hammer", new Vector3(0f, 1f, 0f), go => go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f).AddComponent<Rigidbody>();
            hammer.useGravity = false;
            hammer.velocity = new Vector3(0f, -5f, 0f);
            EngineLoop.RunSeconds(0.12f);

            Assert.True(sparks.particleCount >= 27);
        }

        /// <summary>
        /// An item of another kind entering the trigger leaves the source silent; the coin, the
        /// listed kind, starts the ding.
        /// </summary>
        [Fact]
        public void TheClipPlaysWhenTheListedItemEntersTheTrigger()
        {
            WorldItemData coinData = Asset<WorldItemData>("Coin");
            AudioClip ding = Clip("Ding");
            AudioSourceHelper source = null;
            Build("Jar", Vector3.zero, go =>
            {
                go.AddComponent<BoxCollider>().isTrigger = true;
                source = go.AddComponent<AudioSourceHelper>();
                ItemCollectionTriggerAudio audio = go.AddComponent<ItemCollectionTriggerAudio>();
                JobScene.Set(audio, "rigidbodyEnterExitTrigger", go.AddComponent<RigidbodyEnterExitTriggerEvents>());
                JobScene.Set(audio, "itemDataToTrigger", coinData);
                JobScene.Set(audio, "audioSourceHelper", source);
                JobScene.Set(audio, "audioToPlay", ding);
            });
            // Built away from the jar and only then moved in, so the trigger sees the item enter
            // after it has woken.
            Item("Button", new Vector3(0f, 5f, 0f), Asset<WorldItemData>("Button")).transform.position = Vector3.zero;
            EngineLoop.RunFrames(3);
            Assert.False(source.IsPlaying);

            Item("Coin", new Vector3(0f, 5f, 0f), coinData).transform.position = Vector3.zero;
            EngineLoop.RunFrames(3);

            Assert.True(source.IsPlaying);
            Assert.Equal(ding, source.Clip);
        }
    }
}
