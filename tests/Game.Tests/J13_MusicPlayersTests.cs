/*
 * Tests the wearable music players, song sequencing and the headset mixer filters. Each test
 * builds an inactive item in a hand, fills its controller's private fields by reflection, wakes
 * it, then grabs, releases and attaches it to points on the rig while running the engine loop. The
 * checks read the speakers' clip, play state, time and volume, plus the mixer's high-pass and
 * low-pass values. Held items give a 1500/3600 band; worn items give 10/22000 or a 22000 low-pass.
 * Both the rig and the mixer are created anew for each test, after the base class resets the
 * world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    public class J13_MusicPlayersTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly AudioMixer mixer;

        public J13_MusicPlayersTests()
        {
            rig = FirstScene.Create();
            mixer = AudioManager.Instance.MixerSettings.SpatializerMixer;
        }

        // Sets the serialized fields the scene file would hold.
        static T Set<T>(T target, params object[] pairs)
        {
            // The arguments alternate field name and value, e.g. Set(song, "_songSections",
            // sections). Each name is looked up on the runtime type first and then on each base
            // type in turn, so private fields declared on a base class are found too.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                FieldInfo f = null;
                for (Type t = target.GetType(); f == null; t = t.BaseType)
                {
                    f = t.GetField((string)pairs[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                f.SetValue(target, pairs[i + 1]);
            }
            return target;
        }

        static AudioClip Clip(string name, float seconds)
        {
            // Mono, 44.1 kHz, not streamed. The sample count is 44100 times the length, truncated:
            // 30 s gives 1,323,000 samples.
            return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
        }

        static Song MakeSong(params AudioClip[][] sections)
        {
            // Each argument array becomes one SongSection's variations, and the sections keep the
            // argument order.
            return Set(new Song(), "_songSections", sections.Select(v => Set(new SongSection(), "_sectionVariations", v)).ToArray());
        }

        float Mixer(string parameter)
        {
            float value;
            mixer.GetFloat(parameter, out value);
            return value;
        }

        Debug_TrackedInputController Input(int hand)
        {
            return rig.Hands[hand].GetComponent<Debug_TrackedInputController>();
        }

        // An inactive wearable item lying in the given hand (0 left, 1 right), with two speakers when asked.
        GameObject Wearable(string name, int hand, out AudioSourceHelperLegacy left, out AudioSourceHelperLegacy right)
        {
            // The item starts inactive so the caller can add and fill its controller first. Both
            // speakers are children at the item's origin.
            GameObject item = new GameObject(name);
            item.SetActive(false);
            item.transform.position = rig.Hands[hand].transform.position;
            item.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            item.AddComponent<Rigidbody>().isKinematic = true;
            item.AddComponent<AttachableItem>();
            left = new GameObject("Left").AddComponent<AudioSourceHelperLegacy>();
            left.transform.SetParent(item.transform, false);
            right = new GameObject("Right").AddComponent<AudioSourceHelperLegacy>();
            right.transform.SetParent(item.transform, false);
            return item;
        }

        void Grab(int hand)
        {
            // Three frames let the hand register the item in reach, and two more let the grab take
            // hold.
            EngineLoop.RunFrames(3);
            Input(hand).isGrabbing = true;
            EngineLoop.RunFrames(2);
        }

        AttachablePoint Point(string name, Vector3 at, AttachablePointData data)
        {
            GameObject point = new GameObject(name);
            point.transform.position = at;
            SphereCollider trigger = point.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.15f;
            // Points get a 0.15 m trigger, so an attachable item brought inside it can attach.
            return Set(point.AddComponent<AttachablePoint>(), "data", data);
        }

        [Fact]
        public void HeadphonesPlayTheSongMuffledInHandAndFullRangeWhenWornOnTheHat()
        {
            AudioSourceHelperLegacy left, right;
            GameObject headphones = Wearable("Headphones", 0, out left, out right);
            AudioClip verse = Clip("verse", 30f);
            Set(headphones.AddComponent<HeadphonesMusicController>(), "puzzleSong", MakeSong(new[] { verse }), "leftMusicAudioSrc", left, "rightMusicAudioSrc", right, "spatializedMixer", mixer);
            headphones.SetActive(true);
            AttachablePoint hat = rig.Head.GetComponent<HeadDecoManager>().HatAttachPoint;

            // In hand, the song plays on both speakers at a reduced volume, fully 3D (spatialBlend
            // 1), through the 1500/3600 band.
            Grab(0);
            EngineLoop.RunSeconds(1f);
            Assert.True(left.IsPlaying && right.IsPlaying && left.Clip == verse && right.Clip == verse);
            Assert.InRange(left.VolumeScale, 0.1f, 0.5f);
            Assert.Equal(1500f, Mixer("Headset_Highpass"));
            Assert.Equal(3600f, Mixer("Headset_Lowpass"));
            Assert.Equal(1f, left.UnityAudioSource.spatialBlend);

            rig.Hands[0].transform.position = hat.transform.position;
            // Ten frames let the item register the hat point's trigger before the release, which
            // attaches it there.
            EngineLoop.RunFrames(10);
            Input(0).isGrabbing = false;
            EngineLoop.RunFrames(3);

            Assert.Same(hat, headphones.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.True(left.IsPlaying && right.IsPlaying);
            // Worn, the filters open to 10/22000 and the speakers become 2D (spatialBlend 0).
            Assert.Equal(10f, Mixer("Headset_Highpass"));
            Assert.Equal(22000f, Mixer("Headset_Lowpass"));
            Assert.Equal(0f, right.UnityAudioSource.spatialBlend);
        }

        [Fact]
        public void GrabbingATaggedObjectCrossFadesToItsCategoryOnlyWhileTheHeadphonesAreHeld()
        {
            AudioSourceHelperLegacy left, right;
            GameObject headphones = Wearable("Headphones", 0, out left, out right);
            AudioClip verse = Clip("verse", 30f), drama = Clip("drama", 30f);
            HeadphonesMusicController music = Set(headphones.AddComponent<HeadphonesMusicController>(), "puzzleSong", MakeSong(new[] { verse }), "leftMusicAudioSrc", left,
                "rightMusicAudioSrc", right, "spatializedMixer", mixer, "dramaMusicClips", new[] { drama }, "actionMusicClips", new[] { Clip("action", 30f) });
            headphones.SetActive(true);
            GameObject comic = new GameObject("Comic");
            comic.SetActive(false);
            comic.transform.position = rig.Hands[1].transform.position;
            comic.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            comic.AddComponent<Rigidbody>().isKinematic = true;
            comic.AddComponent<PickupableItem>();
            // The comic is tagged Drama, so holding it asks the headphones for drama music.
            Set(comic.AddComponent<ObjectMusicController>(), "musicCategoryType", MusicCategoryType.Drama);
            comic.SetActive(true);

            Grab(0);
            Grab(1);
            // By 1.9 s the verse is still playing but faded below 0.1. By 2.2 s both speakers have
            // switched to drama, so the cross-fade is a fade-out followed by a switch.
            EngineLoop.RunSeconds(1.9f);
            Assert.Same(verse, left.Clip);
            Assert.True(left.VolumeScale < 0.1f);
            EngineLoop.RunSeconds(0.3f);
            Assert.True(left.IsPlaying && left.Clip == drama && right.Clip == drama);

            // Put down, the headphones ignore a new category.
            Input(0).isGrabbing = false;
            // Releasing the headphones stops them. A transition asked for afterwards is ignored:
            // after 2.5 s the clip is still drama and silent.
            EngineLoop.RunFrames(2);
            Assert.False(left.IsPlaying);
            music.TransitionHeadphonesMusic(MusicCategoryType.Action);
            EngineLoop.RunSeconds(2.5f);
            Assert.Same(drama, left.Clip);
            Assert.False(left.IsPlaying);
        }

        [Fact]
        public void SongPlaysEveryVariationAndCanStartOnAnySection()
        {
            AudioSourceHelperLegacy left = new GameObject("L").AddComponent<AudioSourceHelperLegacy>();
            AudioSourceHelperLegacy right = new GameObject("R").AddComponent<AudioSourceHelperLegacy>();
            AudioClip[] first = { Clip("a1", 1f), Clip("a2", 1f) }, second = { Clip("b1", 1f), Clip("b2", 1f) };
            Song song = MakeSong(first, second);
            HashSet<int> startSections = new HashSet<int>();
            // Each MoveNext runs StartSong only up to its first yield, which is enough to set the
            // chosen start section. Forty tries have to see both sections 0 and 1.
            for (int i = 0; i < 40; i++)
            {
                song.StartSong(left, right).MoveNext();
                startSections.Add(song.currentSectionIndex);
            }
            Assert.Equal(new[] { 0, 1 }, startSections.OrderBy(s => s));

            HashSet<AudioClip> played = new HashSet<AudioClip>();
            left.OnPlayStarted += (source, clip) => played.Add(clip);
            // The coroutine needs a MonoBehaviour host, and SpeakerMusicController serves only as
            // that host. In 60 s of 1 s clips, all four variations must play.
            new GameObject("Player").AddComponent<SpeakerMusicController>().StartCoroutine(song.StartSong(left, right));
            EngineLoop.RunSeconds(60f);
            Assert.Equal(4, played.Count);
        }

        [Fact]
        public void EachSectionLeadsIntoTheNextThroughItsOwnTransition()
        {
            AudioSourceHelperLegacy left = new GameObject("L").AddComponent<AudioSourceHelperLegacy>();
            AudioSourceHelperLegacy right = new GameObject("R").AddComponent<AudioSourceHelperLegacy>();
            Song song = MakeSong(new[] { Clip("a1", 1f), Clip("a2", 1f) }, new[] { Clip("b1", 1f), Clip("b2", 1f) });
            Set(song.SongSections[0], "_transitionToNext", Clip("aToB", 1f));
            Set(song.SongSections[1], "_transitionToNext", Clip("bToA", 1f));
            List<string> played = new List<string>();
            left.OnPlayStarted += (source, clip) => played.Add(clip.name);
            new GameObject("Player").AddComponent<SpeakerMusicController>().StartCoroutine(song.StartSong(left, right));
            EngineLoop.RunSeconds(30f);

            // The range 1 to Count-2 skips the first and last clips, so every transition has a
            // neighbour on both sides. In the sequence "a2", "aToB", "b1", the transition's first
            // letter 'a' matches the clip before, and its fourth letter 'B', lowered, matches the
            // clip after.
            List<int> transitions = Enumerable.Range(1, played.Count - 2).Where(i => played[i].Contains("To")).ToList();
            Assert.NotEmpty(transitions);
            Assert.All(transitions, i => Assert.Equal(played[i][0], played[i - 1][0]));
            Assert.All(transitions, i => Assert.Equal(char.ToLower(played[i][3]), played[i + 1][0]));
        }

        [Fact]
        public void GogglesStartOnceThenPauseInTheWorldAndResumeFilteredForTheHeadset()
        {
            AudioSourceHelperLegacy speaker, unused;
            GameObject goggles = Wearable("Goggles", 1, out speaker, out unused);
            AudioClip theme = Clip("theme", 60f);
            Set(goggles.AddComponent<GogglesMusicController>(), "goggleLorvevelAudioSource", speaker, "pickupableMusic", theme, "spatializedMixer", mixer);
            goggles.SetActive(true);
            AttachablePoint face = rig.Head.GetComponent<HeadDecoManager>().GlassesAttachPoint;

            // Picked up, the goggles start the theme at once, spatialized and through the 1500
            // high-pass.
            Grab(1);
            Assert.True(speaker.IsPlaying && speaker.Clip == theme && speaker.UnityAudioSource.spatialize);
            Assert.Equal(1500f, Mixer("Headset_Highpass"));
            EngineLoop.RunSeconds(1f);
            Input(1).isGrabbing = false;
            EngineLoop.RunSeconds(1f);
            // Put down in the world, the speaker pauses rather than stops.
            Assert.True(speaker.Paused);
            goggles.GetComponent<AttachableItem>().AttachTo(face);

            // Worn on the face, the theme resumes near the 1 s it had reached before the pause,
            // unspatialized and with the 22000 low-pass.
            Assert.False(speaker.Paused);
            Assert.InRange(speaker.Time, 0.95f, 1.1f);
            Assert.False(speaker.UnityAudioSource.spatialize);
            Assert.Equal(22000f, Mixer("Headset_Lowpass"));
            goggles.GetComponent<AttachableItem>().Detach();
            // Detaching brings back the 3600 low-pass and keeps the theme playing.
            Assert.Equal(3600f, Mixer("Headset_Lowpass"));
            Assert.True(speaker.IsPlaying);
        }

        [Fact]
        public void MusicHeadphonesResumeOnlyOnTheHatPointAndPlayEverySongPairBeforeRepeating()
        {
            AudioSourceHelperLegacy left, right;
            GameObject headphones = Wearable("Headphones", 0, out left, out right);
            AudioClip[] lefts = { Clip("songA_L", 2f), Clip("songB_L", 2f) }, rights = { Clip("songA_R", 2f), Clip("songB_R", 2f) };
            AttachablePoint hat = rig.Head.GetComponent<HeadDecoManager>().HatAttachPoint;
            // The hat point's data is loaded from Resources. Only an attach point with that data
            // counts as the hat, so the shelf's fresh data does not.
            Set(headphones.AddComponent<MusicHeadphonesController>(), "hatAttachPoint", Resources.Load<AttachablePointData>("Start/HatPoint"), "pickupable", headphones.GetComponent<PickupableItem>(), "attachable", headphones.GetComponent<AttachableItem>(),
                "leftMusicAudioSrc", left, "rightMusicAudioSrc", right, "spatializedMixer", mixer, "leftSongClips", lefts, "rightSongClips", rights);
            headphones.SetActive(true);
            AttachablePoint shelf = Point("Shelf", new Vector3(2f, 1f, 0f), ScriptableObject.CreateInstance<AttachablePointData>());

            Grab(0);
            AudioClip first = left.Clip;
            // The left and right clips come from the same index, so they always form a pair.
            Assert.True(left.IsPlaying && Array.IndexOf(lefts, first) == Array.IndexOf(rights, right.Clip));
            EngineLoop.RunSeconds(0.5f);
            Input(0).isGrabbing = false;
            EngineLoop.RunFrames(2);
            headphones.GetComponent<AttachableItem>().AttachTo(shelf);
            EngineLoop.RunSeconds(1f);
            // On the shelf, the music stays stopped and the filters keep the 3600 low-pass.
            Assert.False(left.IsPlaying);
            Assert.Equal(3600f, Mixer("Headset_Lowpass"));

            headphones.GetComponent<AttachableItem>().AttachTo(hat);
            Assert.True(left.IsPlaying && left.Clip == first);
            // On the hat, the same pair resumes at about the 0.5 s reached while held.
            Assert.InRange(left.Time, 0.45f, 0.6f);
            Assert.Equal(22000f, Mixer("Headset_Lowpass"));
            EngineLoop.RunSeconds(1.6f);
            // About 1.6 s later the 2 s clip has ended, and with two pairs the next clip must be
            // the other one.
            Assert.True(left.IsPlaying && left.Clip != first);
        }

        [Fact]
        public void MusicHeadphonesWithOneSongPairReplayItWhenItEnds()
        {
            AudioSourceHelperLegacy left, right;
            GameObject headphones = Wearable("Headphones", 0, out left, out right);
            AudioClip songL = Clip("songA_L", 1f);
            Set(headphones.AddComponent<MusicHeadphonesController>(), "pickupable", headphones.GetComponent<PickupableItem>(), "attachable", headphones.GetComponent<AttachableItem>(),
                "leftMusicAudioSrc", left, "rightMusicAudioSrc", right, "spatializedMixer", mixer, "leftSongClips", new[] { songL }, "rightSongClips", new[] { Clip("songA_R", 1f) });
            headphones.SetActive(true);

            Grab(0);
            // At 1.5 s the single 1 s pair has ended once and is playing again.
            EngineLoop.RunSeconds(1.5f);
            Assert.True(left.IsPlaying && left.Clip == songL);
        }
    }
}
