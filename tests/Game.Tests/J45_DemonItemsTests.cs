/*
 * Drives the demon helmet, the possessed item, the helmet wrangler with its switcher, and the
 * Cronenberg scream controller through the debug rig, then checks attachment, audio clips and
 * sound positions. Each test builds its objects inactive, sets their serialized fields by name
 * through JobScene.Set, and only then activates them, so start-up code sees the full wiring. Hands
 * act by flipping the isGrabbing flag on their debug controller. EngineLoop advances frames or
 * seconds between steps so triggers, grabs and timers can run. xUnit builds a new instance for
 * every test, so the rig from the constructor is shared only by the helpers of one test.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J45_DemonItemsTests : GameTest
    {
        /// <summary>
        /// Built fresh for each test in the constructor. Hands[0] and Hands[1] are the hands the
        /// helpers move and grab with, and Head is the reference point for every sound-position
        /// assert.
        /// </summary>
        readonly MasterHMDAndInputController rig;
        readonly AttachablePointData headData = JobScene.Asset<AttachablePointData>("HeadPoint");
        /// <summary>
        /// Two voice clips of different lengths, 1 s and 1.5 s. The end-game loop waits each clip
        /// out by its own length and must hear both.
        /// </summary>
        readonly AudioClip[] voices = { JobScene.Clip("Voice1", 1f), JobScene.Clip("Voice2", 1.5f) };
        readonly AudioClip bee = JobScene.Clip("Bee", 5f), ending = JobScene.Clip("Ending", 1f);
        /// <summary>
        /// One clip per music speaker, in the same order as M1 and M2 in Helmet.
        /// </summary>
        readonly AudioClip[] band = { JobScene.Clip("Drums", 5f), JobScene.Clip("Bass", 5f) };

        public J45_DemonItemsTests()
        {
            rig = FirstScene.Create();
        }

        Vector3 HeadPosition
        {
            get { return rig.Head.transform.position; }
        }

        /// <summary>
        /// Returns the debug controller on the given hand. Setting its isGrabbing flag is how these
        /// tests press and release the grip.
        /// </summary>
        Debug_TrackedInputController Input(int hand)
        {
            return rig.Hands[hand].GetComponent<Debug_TrackedInputController>();
        }

        // An item in reach of the given hand: collider, kinematic body and an attachable pickup.
        GameObject Item(string name, int hand)
        {
            // Created inactive so the collider, body and attachable are all present before the
            // item's components wake.
            GameObject item = JobScene.Inactive(name);
            // Placed exactly at the hand so the hand overlaps it and a grab picks it up.
            item.transform.position = rig.Hands[hand].transform.position;
            item.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            // Kinematic, so gravity cannot carry it out of the hand's reach while frames run.
            item.AddComponent<Rigidbody>().isKinematic = true;
            item.AddComponent<AttachableItem>();
            return item;
        }

        static AudioSourceHelper Speaker(GameObject parent, string name)
        {
            return JobScene.Child<AudioSourceHelper>(parent, name);
        }

        /// <summary>
        /// Builds an attach point whose data decides how an attached helmet reacts. Its trigger
        /// sphere has a 0.15 m radius, so the item only has to be brought near it.
        /// </summary>
        static AttachablePoint Point(string name, Vector3 at, AttachablePointData data)
        {
            GameObject point = JobScene.Inactive(name);
            point.transform.position = at;
            SphereCollider trigger = point.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.15f;
            AttachablePoint attachable = point.AddComponent<AttachablePoint>();
            // The data is set before SetActive so the point's start-up already sees it.
            JobScene.Set(attachable, "data", data);
            point.SetActive(true);
            return attachable;
        }

        /// <summary>
        /// Assembles a wearable helmet on hand 0. Its SoundLocation speaker serves as both
        /// movingHelper and soundLocation, and the Music child holds speakers M1 and M2. It reacts
        /// only on points carrying headData, and it switches from the band to the voices when the
        /// progression stage equals the Stage3 asset.
        /// </summary>
        DemonHelmetController Helmet(out AudioSourceHelper moving, out AudioSourceHelper[] music)
        {
            GameObject helmet = Item("DemonHelmet", 0);
            moving = Speaker(helmet, "SoundLocation");
            GameObject musicParent = JobScene.Child<Transform>(helmet, "Music").gameObject;
            music = new[] { Speaker(musicParent, "M1"), Speaker(musicParent, "M2") };
            DemonHelmetController controller = helmet.AddComponent<DemonHelmetController>();
            JobScene.Set(controller, "ReactOnThisAttachpointData", headData);
            JobScene.Set(controller, "movingHelper", moving);
            JobScene.Set(controller, "soundLocation", moving.transform);
            JobScene.Set(controller, "demonClips", voices);
            JobScene.Set(controller, "EndGameProgressionData", Resources.Load<ProgressionStageData>("Progression/Stages/Stage3"));
            JobScene.Set(controller, "musicParent", musicParent.transform);
            JobScene.Set(controller, "musicHelpers", music);
            JobScene.Set(controller, "musicClips", band);
            JobScene.Set(controller, "beeClip", bee);
            helmet.SetActive(true);
            return controller;
        }

        void Grab(int hand, bool grabbing)
        {
            // The two frames before the flag change let physics see any position set just before.
            // The two after let the grab or release be processed.
            EngineLoop.RunFrames(2);
            Input(hand).isGrabbing = grabbing;
            EngineLoop.RunFrames(2);
        }

        // Brings the held item to the point and lets go there.
        void PutOn(int hand, AttachablePoint point)
        {
            rig.Hands[hand].transform.position = point.transform.position;
            // Three frames let the point's trigger register the held item before the hand lets go.
            EngineLoop.RunFrames(3);
            Grab(hand, false);
        }

        [Fact]
        public void HelmetPutOnTheHeadPointPlaysTheBandThenAtTheEndGameTheGirlVoiceAroundTheHead()
        {
            AudioSourceHelper moving;
            AudioSourceHelper[] music;
            DemonHelmetController helmet = Helmet(out moving, out music);
            // Uses headData, the same data the helmet reacts to, so attaching here starts its
            // sound.
            AttachablePoint head = Point("HeadPoint", HeadPosition + Vector3.forward * 0.3f, headData);

            Grab(0, true);
            PutOn(0, head);
            Assert.Same(head, helmet.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            // Both music speakers carry their band clip; only the first is checked for playing.
            Assert.True(music[0].IsPlaying && music[0].Clip == band[0] && music[1].Clip == band[1]);
            Assert.True(moving.IsPlaying && moving.Clip == bee);
            // While worn outside the end game, the bee speaker sits exactly at the head.
            Assert.Equal(HeadPosition, moving.transform.position);
            // The music parent is turned by 90 degrees; two frames later it is expected back at
            // identity, so its rotation is reset while the helmet is worn.
            music[0].transform.parent.rotation = Quaternion.Euler(0f, 90f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(Quaternion.identity, music[0].transform.parent.rotation);

            // Taken off by the hand, it falls silent and the sound spot goes back into the helmet.
            rig.Hands[0].transform.position = helmet.transform.position;
            // The hand was moved onto the helmet, so this grab lifts it off the point.
            Grab(0, true);
            Assert.Null(helmet.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.False(music[0].IsPlaying || music[1].IsPlaying || moving.IsPlaying);
            Assert.Same(helmet.transform, moving.transform.parent);

            // Setting the stage to the same Stage3 asset as EndGameProgressionData makes the next
            // wearing play the voices instead of the band.
            ProgressionManager.Instance.SetStage(Resources.Load<ProgressionStageData>("Progression/Stages/Stage3"));
            PutOn(0, head);
            Assert.True(moving.IsPlaying && System.Array.IndexOf(voices, moving.Clip) >= 0);
            Assert.False(music[0].IsPlaying);
            // In the end game the voice speaker is moved out from under the helmet so it can
            // wander around the head.
            Assert.NotSame(helmet.transform, moving.transform.parent);
            HashSet<AudioClip> heard = new HashSet<AudioClip>();
            // Four clip rounds. Each waits the current clip's length plus 0.05 s so the next clip
            // has started, and each checks the speaker stays inside a box reaching 2 m, plus 0.01
            // m slack, from the head on every axis.
            for (int i = 0; i < 4; i++)
            {
                heard.Add(moving.Clip);
                Vector3 offset = moving.transform.position - HeadPosition;
                Assert.True(Mathf.Abs(offset.x) <= 2.01f && Mathf.Abs(offset.y) <= 2.01f && Mathf.Abs(offset.z) <= 2.01f);
                EngineLoop.RunSeconds(moving.Clip.length + 0.05f);
            }
            // Across four clips both voices must have been heard at least once.
            Assert.Equal(2, heard.Count);
        }

        [Fact]
        public void TheHelmetOnAnyOtherPointPlaysNothing()
        {
            AudioSourceHelper moving;
            AudioSourceHelper[] music;
            DemonHelmetController helmet = Helmet(out moving, out music);
            AttachablePoint shelf = Point("Shelf", new Vector3(1f, 1f, 1f), JobScene.Asset<AttachablePointData>("Shelf"));

            // Lets the helmet's start-up run before it is attached directly, without a hand.
            EngineLoop.RunFrames(2);
            helmet.GetComponent<AttachableItem>().AttachTo(shelf);
            EngineLoop.RunSeconds(1f);

            Assert.Same(shelf, helmet.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            // The shelf's data is not headData, so even a second later nothing plays.
            Assert.False(moving.IsPlaying || music[0].IsPlaying || music[1].IsPlaying);
        }

        /// <summary>
        /// Same wiring as Helmet, but DemonPossessedObject exposes its fields publicly, so they are
        /// assigned directly.
        /// </summary>
        DemonPossessedObject Possessed(out AudioSourceHelper voice)
        {
            GameObject item = Item("PossessedToy", 0);
            voice = Speaker(item, "SoundLocation");
            DemonPossessedObject possessed = item.AddComponent<DemonPossessedObject>();
            possessed.AudioSourceHelper = voice;
            possessed.SoundLocation = voice.transform;
            possessed.DemonClips = voices;
            possessed.EndingClip = ending;
            possessed.Pickupable = item.GetComponent<PickupableItem>();
            item.SetActive(true);
            return possessed;
        }

        [Fact]
        public void APossessedItemSpeaksAroundTheHeadWhileHeldAndEndsWithItsClip0_2sAfterRelease()
        {
            AudioSourceHelper voice;
            DemonPossessedObject possessed = Possessed(out voice);

            Grab(0, true);
            // Picking the item up starts one of the voices at once.
            Assert.True(voice.IsPlaying && System.Array.IndexOf(voices, voice.Clip) >= 0);
            // 2.01 × √3 ≈ 3.48 m is the corner distance of the per-axis box used in the helmet
            // test.
            Assert.True((voice.transform.position - HeadPosition).magnitude <= 2.01f * Mathf.Sqrt(3f));

            // Let go and taken by the other hand within 0.2 s: the voices go on.
            Grab(0, false);
            rig.Hands[1].transform.position = possessed.transform.position;
            Grab(1, true);
            // 0.3 s is past the 0.2 s delay, so the ending would already be playing if the
            // handover had counted as a release.
            EngineLoop.RunSeconds(0.3f);
            Assert.NotSame(ending, voice.Clip);

            Grab(1, false);
            // 0.1 s after release the ending has not started yet.
            EngineLoop.RunSeconds(0.1f);
            Assert.NotSame(ending, voice.Clip);
            // After a further 0.15 s, 0.25 s in all, the 0.2 s delay has passed: the ending plays
            // and the speaker is back under the item.
            EngineLoop.RunSeconds(0.15f);
            Assert.True(voice.IsPlaying && voice.Clip == ending);
            Assert.Same(possessed.transform, voice.transform.parent);
            // The ending clip is 1 s long, so after 2 s it has finished.
            EngineLoop.RunSeconds(2f);
            Assert.False(voice.IsPlaying);
        }

        [Fact]
        public void AGrabByAYouseeksHandEndsThePossession()
        {
            AudioSourceHelper voice;
            DemonPossessedObject possessed = Possessed(out voice);
            // A double's hand: the Youseeks hand on the grabbing hand (asleep; only its presence counts here).
            GameObject handObject = JobScene.Inactive("YouseeksHand");
            handObject.transform.position = possessed.transform.position;
            handObject.AddComponent<Rigidbody>().isKinematic = true;
            handObject.AddComponent<HandController>();
            InteractionHandController youseeksHand = handObject.AddComponent<InteractionHandController>();
            handObject.AddComponent<YouseeksHandController>().enabled = false;
            handObject.SetActive(true);

            // Grabs straight through the Youseeks hand, bypassing the rig hands.
            youseeksHand.ReGrabGrabbable(possessed.Pickupable);
            EngineLoop.RunFrames(2);
            Assert.True(possessed.Pickupable.IsCurrInHand);
            // The grab silences the voice at once, and the ending follows after the same 0.2 s
            // delay seen on release.
            Assert.False(voice.IsPlaying);
            EngineLoop.RunSeconds(0.25f);
            Assert.True(voice.IsPlaying && voice.Clip == ending);
        }

        // A helmet copy as a spawner makes it: a world item of the given kind, with the wrangler and a switcher.
        GameObject Copy(WorldItemData kind, WorldItemData mask, Transform parent)
        {
            AudioSourceHelper moving;
            AudioSourceHelper[] music;
            // The copy is built active by Helmet, then switched off so the wrangler and switcher
            // can be added before anything wakes again.
            GameObject copy = Helmet(out moving, out music).gameObject;
            copy.SetActive(false);
            // worldPositionStays is false, so the copy keeps its local scale of one and its world
            // scale comes from the parent, which is doubled for the scaled copy.
            copy.transform.SetParent(parent, false);
            JobScene.Item(copy, kind);
            copy.AddComponent<AttachGameObjectSwitcher>();
            // The wrangler compares the copy's world item kind against this mask data.
            JobScene.Set(copy.AddComponent<DemonHelmetAbsurdityWrangler>(), "demonMaskData", mask);
            return copy;
        }

        [Fact]
        public void TheWranglerStripsHelmetCopiesOfAnotherKindOrScaleAndTheSwitcherSwapsOnListedPoints()
        {
            WorldItemData mask = JobScene.Asset<WorldItemData>("DemonMask");
            AttachablePointData faceData = JobScene.Asset<AttachablePointData>("Face");
            Transform scaled = new GameObject("Scaled").transform;
            scaled.localScale = Vector3.one * 2f;
            // Three copies: the mask kind at scale one, the Bucket kind, and the mask kind under a
            // parent scaled by two. Only the first should keep its helmet parts.
            GameObject helmet = Copy(mask, mask, null);
            GameObject bucket = Copy(JobScene.Asset<WorldItemData>("Bucket"), mask, null);
            GameObject big = Copy(mask, mask, scaled);
            AttachGameObjectSwitcher switcher = helmet.GetComponent<AttachGameObjectSwitcher>();
            GameObject worn = JobScene.Child<Transform>(helmet, "Worn").gameObject, loose = JobScene.Child<Transform>(helmet, "Loose").gameObject;
            JobScene.Set(switcher, "item", helmet.GetComponent<AttachableItem>());
            JobScene.Set(switcher, "attachGameObject", loose);
            JobScene.Set(switcher, "detachGameObject", worn);
            JobScene.Set(switcher, "validAttachablePointData", new[] { faceData });
            // All copies are woken together after the switcher is wired, and the wrangler gets two
            // frames to act.
            foreach (GameObject copy in new[] { helmet, bucket, big })
            {
                copy.SetActive(true);
            }
            EngineLoop.RunFrames(2);

            Assert.NotNull(helmet.GetComponent<DemonHelmetController>());
            foreach (GameObject copy in new[] { bucket, big })
            {
                Assert.Null(copy.GetComponent<DemonHelmetController>());
                Assert.Null(copy.GetComponent<AttachGameObjectSwitcher>());
                Assert.Null(copy.GetComponent<AttachableItem>());
                Assert.Null(copy.GetComponent<DemonHelmetAbsurdityWrangler>());
            }

            AttachableItem attachable = helmet.GetComponent<AttachableItem>();
            attachable.AttachTo(Point("Shelf", new Vector3(-2f, 1f, 0f), JobScene.Asset<AttachablePointData>("Shelf")));
            // Shelf data is not in the switcher's list, so neither child changes.
            Assert.True(worn.activeSelf && loose.activeSelf);
            // Face is listed: after attaching, worn stays on and loose is turned off; detaching
            // swaps them back.
            attachable.AttachTo(Point("Face", new Vector3(2f, 1f, 0f), faceData));
            Assert.True(worn.activeSelf);
            Assert.False(loose.activeSelf);
            attachable.Detach();
            Assert.False(worn.activeSelf);
            Assert.True(loose.activeSelf);
        }

        [Fact]
        public void TheCronenbergScreamEventPlaysEveryScreamBeforeRepeatingOne()
        {
            GameObject cronenberg = JobScene.Inactive("Cronenberg");
            AudioSourceHelper mouth = Speaker(cronenberg, "Mouth");
            AudioClip[] screams = { JobScene.Clip("S1", 1f), JobScene.Clip("S2", 1f), JobScene.Clip("S3", 1f) };
            CronenbergScreamController scream = cronenberg.AddComponent<CronenbergScreamController>();
            JobScene.Set(scream, "audioSourceHelper", mouth);
            JobScene.Set(scream, "screamingCronenberg", screams);
            cronenberg.SetActive(true);

            HashSet<AudioClip> heard = new HashSet<AudioClip>();
            // Three animation events against three screams. Three distinct clips afterwards means
            // no scream repeats before all have played.
            for (int i = 0; i < 3; i++)
            {
                // The animation event, as the animator sends it.
                cronenberg.SendMessage("PlayNextScream");
                Assert.True(mouth.IsPlaying);
                heard.Add(mouth.Clip);
            }
            Assert.Equal(3, heard.Count);
        }
    }
}
