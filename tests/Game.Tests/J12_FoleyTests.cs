/*
 * Tests for foley and interaction sounds. They cover FoleyController events played at frame
 * offsets from a character's points, with room-size variants, and a door hinge that swaps ambience
 * and lifts occlusion. They also cover a scrape loop driven by hinge speed, drips and sparks
 * driven by particle counts, an interval clip player, enable-driven playback, and a held item's
 * whoosh and one-time pickup sound. Components are built inactive, their serialized fields are
 * filled by reflection through Set, and then they are activated. Hand tests drive the rig's right
 * hand (Hands[1]): GrabWithRightHand grabs, then SwingHandTo moves the hand around the door pivot
 * frame by frame. Dispose unsubscribes logging and clears the layout config that the room-size
 * test sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.PlaySpaceCustomizer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J12_FoleyTests : GameTest, IDisposable
    {
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Set once in the constructor; hand tests move Hands[1] directly and grab through its
        /// Debug_TrackedInputController.
        /// </summary>
        readonly MasterHMDAndInputController rig;

        public J12_FoleyTests()
        {
            rig = FirstScene.Create();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            // Clears the room layout config so that a size set by one test does not carry over
            // into the next.
            Room.activeRoom.activeLayout.config = null;
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            log.Add(type + ": " + condition);
        }

        // Sets the serialized fields the scene file would hold.
        static T Set<T>(T target, params object[] pairs)
        {
            // pairs alternates a field name and its value, so an odd-length array fails on pairs[i
            // + 1].
            for (int i = 0; i < pairs.Length; i += 2)
            {
                FieldInfo f = null;
                // Base types are searched until the field is found, which reaches private fields
                // declared on base classes. An unknown name walks past object, and t.GetField then
                // throws on null.
                for (Type t = target.GetType(); f == null; t = t.BaseType)
                {
                    f = t.GetField((string)pairs[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                f.SetValue(target, pairs[i + 1]);
            }
            return target;
        }

        static AudioClip Clip(string name, float seconds = 1f)
        {
            return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
        }

        static AudioSourceHelper PooledPlaying(AudioClip clip)
        {
            // Returns the first pooled source playing this exact clip, or null if there is none.
            return UnityEngine.Object.FindObjectsOfType<AudioSourceHelper>().FirstOrDefault(s => s.name == "Temporary LorvevelAudioSource" && s.IsPlaying && s.Clip == clip);
        }

        static FoleyAnimationTrigger Trigger(string animation, params AudioEvent[] events)
        {
            FoleyAnimationTrigger trigger = ScriptableObject.CreateInstance<FoleyAnimationTrigger>();
            Set(trigger, "animationString", animation, "getNameByString", true, "isNameShortened", true, "audioEvents", events);
            return trigger;
        }

        static AudioEvent Event(int frame, AudioClip clip, FoleyPosition at)
        {
            // The frame offset is counted from the animation start; in the first test, frame 45
            // fires between 0.45 s and 0.55 s.
            return new AudioEvent { frameTrigger = frame, audioClipEvent = clip, positionTrigger = at };
        }

        // A character with a head point and a body source, its foley set to the given triggers.
        static FoleyController Character(FoleyAnimationTrigger[] triggers, PlayspaceDependentFoley[] roomTriggers, PlayspaceDependentAnimator animator, out Transform head, out AudioSourceHelper body)
        {
            GameObject character = new GameObject("Morty");
            character.SetActive(false);
            head = new GameObject("Head").transform;
            head.SetParent(character.transform, false);
            head.localPosition = new Vector3(0f, 1.5f, 2f);
            body = new GameObject("Body").AddComponent<AudioSourceHelper>();
            body.transform.SetParent(character.transform, false);
            // FoleyPositionList is a private nested type, so its array and entries are built by
            // reflection.
            Type entryType = typeof(FoleyController).GetNestedType("FoleyPositionList", BindingFlags.NonPublic);
            Array positions = Array.CreateInstance(entryType, 3);
            // Each entry holds a position, a transform and a source. Head has only a transform,
            // Body only a source, and LeftHand has neither, which the logging test relies on.
            object[][] values = { new object[] { FoleyPosition.Head, head, null }, new object[] { FoleyPosition.Body, null, body }, new object[] { FoleyPosition.LeftHand, null, null } };
            for (int i = 0; i < 3; i++)
            {
                positions.SetValue(Set(Activator.CreateInstance(entryType), "foleyPosition", values[i][0], "transformPosition", values[i][1], "audioSourceHelper", values[i][2]), i);
            }
            // The character is activated only after every field is set, so the controller wakes
            // with complete data.
            FoleyController foley = Set(character.AddComponent<FoleyController>(), "foleyAnimationArray", triggers, "playSpaceDependentFoleyAnimation", roomTriggers,
                "optionalPlaySpaceDependentAnimator", animator, "foleyPositionList", positions);
            character.SetActive(true);
            return foley;
        }

        [Fact]
        public void FoleyEventsPlayAtTheirFrameOffsetsFromTheAnimationStart()
        {
            AudioClip grunt = Clip("grunt"), step = Clip("step");
            Transform head;
            AudioSourceHelper body;
            FoleyController foley = Character(new[] { Trigger("anim_Enter", Event(0, grunt, FoleyPosition.Head), Event(45, step, FoleyPosition.Body)) }, new PlayspaceDependentFoley[0], null, out head, out body);

            foley.PlayFoleyForAnimation("Enter");

            // A head event plays on a pooled source placed at the head's world position.
            Assert.Equal(head.position, PooledPlaying(grunt).transform.position);
            EngineLoop.RunSeconds(0.45f);
            Assert.False(body.IsPlaying);
            EngineLoop.RunSeconds(0.1f);
            // A body event plays on the body's own source, and does not start until frame 45 has
            // passed.
            Assert.True(body.IsPlaying);
            Assert.Same(step, body.Clip);
        }

        [Fact]
        public void RoomSizePicksTheFoleyVariantAndANewAnimationCancelsPendingEvents()
        {
            Room.activeRoom.activeLayout.config = ScriptableObject.CreateInstance<LayoutConfiguration>();
            // The layout is 2.2 × 2 m; the expected size to use, 2, equals the shorter side here.
            Room.activeRoom.activeLayout.config.sizeInMeters = new Vector2(2.2f, 2f);
            GameObject rigged = new GameObject("Animator");
            rigged.SetActive(false);
            PlayspaceDependentAnimator animator = Set(rigged.AddComponent<PlayspaceDependentAnimator>(), "animator", rigged.AddComponent<Animator>());
            rigged.SetActive(true);
            AudioClip small = Clip("small"), large = Clip("large"), wave = Clip("wave");
            PlayspaceDependentFoley byRoom = ScriptableObject.CreateInstance<PlayspaceDependentFoley>();
            byRoom.animationString = "Jump";
            byRoom.smallRoomFoleyAnimation = Trigger("Jump", Event(90, small, FoleyPosition.Body));
            byRoom.largeRoomFoleyAnimation = Trigger("Jump", Event(0, large, FoleyPosition.Head));
            Transform head;
            AudioSourceHelper body;
            FoleyController foley = Character(new[] { Trigger("Jump", Event(0, large, FoleyPosition.Head)), Trigger("Wave", Event(0, wave, FoleyPosition.Head)) }, new[] { byRoom }, animator, out head, out body);

            foley.PlayFoleyForAnimation("Jump");
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(2f, animator.PlayspaceSizeToUse);
            // The room variant replaces the plain Jump trigger. Because the large-room event at
            // frame 0 did not play, the small-room variant was chosen, and its event is still
            // pending at frame 90.
            Assert.Null(PooledPlaying(large));
            foley.PlayFoleyForAnimation("Wave");
            EngineLoop.RunSeconds(1f);

            // Starting Wave cancels the pending small-room event, so the body source stays silent
            // while the wave plays.
            Assert.False(body.IsPlaying);
            Assert.NotNull(PooledPlaying(wave));
        }

        [Fact]
        public void FoleyPositionWithNeitherTransformNorSourceIsLogged()
        {
            Transform head;
            AudioSourceHelper body;
            FoleyController foley = Character(new[] { Trigger("Wave", Event(0, Clip("clap"), FoleyPosition.LeftHand), Event(0, Clip("grunt"), FoleyPosition.Body)) }, new PlayspaceDependentFoley[0], null, out head, out body);

            foley.PlayFoleyForAnimation("Wave");

            Assert.Contains("Log: Missing position on animation foley sound for object name:Morty", log);
            // The missing LeftHand position is logged, and the Body event in the same trigger
            // still plays.
            Assert.True(body.IsPlaying);
        }

        // A door hinged about Y at the left of the right hand, its handle around the hand.
        GrabbableHinge Door(GameObject root)
        {
            GameObject door = new GameObject("Door");
            door.transform.SetParent(root.transform, false);
            // The hinge's pivot is at (-0.25, 1.2, 0.3), the value SwingHandTo uses as its pivot.
            door.transform.localPosition = new Vector3(-0.25f, 1.2f, 0.3f);
            BoxCollider box = door.AddComponent<BoxCollider>();
            // The collider is offset 0.5 m along the door's x axis, which puts the handle where
            // SwingHandTo places the hand at angle 0.
            box.center = new Vector3(0.5f, 0f, 0f);
            box.size = new Vector3(0.3f, 0.3f, 0.1f);
            return Set(door.AddComponent<GrabbableHinge>(), "initialLock", LimitedIndirectGrabbableController.LockingPosition.Lower, "axis", IndirectGrabbableController.AxisTypes.Y);
        }

        Debug_TrackedInputController GrabWithRightHand()
        {
            Debug_TrackedInputController input = rig.Hands[1].GetComponent<Debug_TrackedInputController>();
            // Three frames let the hand settle at its position before the grab starts; two more
            // let the grab take hold.
            EngineLoop.RunFrames(3);
            input.isGrabbing = true;
            EngineLoop.RunFrames(2);
            return input;
        }

        // Swings the hand about the door's pivot to the given angle, a few degrees a frame.
        void SwingHandTo(float fromAngle, float toAngle)
        {
            Vector3 pivot = new Vector3(-0.25f, 1.2f, 0.3f);
            // Steps are about 3° each: for example, 0 to 95 gives round(95 / 3) = 32 steps. Equal
            // angles give 0 steps and no movement.
            int steps = (int)Math.Round(Math.Abs(toAngle - fromAngle) / 3f);
            for (int i = 1; i <= steps; i++)
            {
                // The hand is placed on a 0.5 m radius around the pivot, rotated about Y to the
                // interpolated angle for this step.
                rig.Hands[1].transform.position = pivot + Quaternion.Euler(0f, Mathf.Lerp(fromAngle, toAngle, i / (float)steps), 0f) * new Vector3(0.5f, 0f, 0f);
                EngineLoop.RunFrames(1);
            }
        }

        [Fact]
        public void OpeningTheDoorByHandSwapsTheAmbienceAndLiftsTheOcclusion()
        {
            GameObject room = new GameObject("Bathroom");
            room.SetActive(false);
            GrabbableHinge door = Door(room);
            AudioSourceHelper ambience = new GameObject("Ambience").AddComponent<AudioSourceHelper>();
            AudioSourceHelper behindDoor = new GameObject("Shower").AddComponent<AudioSourceHelper>();
            AudioClip closedAmbience = Clip("closed", 10f), openAmbience = Clip("open", 10f), openClip = Clip("creak"), closeClip = Clip("slam"), endHit = Clip("thud");
            Set(room.AddComponent<GrabbableHingeSoundController>(), "doorHinges", new[] { door }, "doorClosedAmbience", closedAmbience, "doorOpenAmbience", openAmbience,
                "hingeOpenClip", openClip, "hingeCloseClip", closeClip, "hingeEndHitClip", endHit, "hingeEndMoveawayClip", Clip("scrape"), "ambientLorvevelAudioSource", ambience);
            // The lock state is a private nested enum, parsed by name so the occlusion starts in
            // its lower locked state.
            Set(room.AddComponent<DoorAudioOcclusion>(), "grabbableHinge", door, "doorLorvevelAudioSourceArray", new[] { behindDoor }, "lockState", Enum.Parse(typeof(DoorAudioOcclusion).GetNestedType("LockState", BindingFlags.NonPublic), "LowerLock"));
            room.SetActive(true);
            AudioLowPassFilter lowPass = behindDoor.GetComponent<AudioLowPassFilter>();
            EngineLoop.RunFrames(1);
            Assert.Same(closedAmbience, ambience.Clip);
            Assert.Equal(3000f, lowPass.cutoffFrequency);
            // Closed, the sound behind the door is muffled to a 3000 Hz cutoff at a 0.4 volume
            // scale.
            Assert.Equal(0.4f, behindDoor.VolumeScale);

            GrabWithRightHand();
            // Swinging past 90° drives the hinge to its upper end.
            SwingHandTo(0f, 95f);

            // The door is fully open: the open ambience plays, the creak and end-hit clips sound,
            // and the occlusion lifts to 22000 Hz at full volume.
            Assert.Equal(1f, door.NormalizedAxisValue);
            Assert.True(ambience.IsPlaying && ambience.Clip == openAmbience);
            Assert.NotNull(PooledPlaying(openClip));
            Assert.NotNull(PooledPlaying(endHit));
            Assert.Equal(22000f, lowPass.cutoffFrequency);
            Assert.Equal(1f, behindDoor.VolumeScale);

            // Swinging back to -5° pushes the door into its lower soft lock, which swaps back to
            // the closed ambience, plays the slam and restores the muffle.
            SwingHandTo(95f, -5f);
            Assert.True(door.IsLowerSoftLocked);
            Assert.True(ambience.IsPlaying && ambience.Clip == closedAmbience);
            Assert.NotNull(PooledPlaying(closeClip));
            Assert.Equal(3000f, lowPass.cutoffFrequency);
        }

        [Fact]
        public void ScrapeLoopFollowsTheHingeSpeedWhileHeldAndStopsOnRelease()
        {
            GameObject room = new GameObject("Garage");
            room.SetActive(false);
            GrabbableHinge door = Door(room);
            AudioSourceHelper scrape = new GameObject("Scrape").AddComponent<AudioSourceHelper>();
            Set(room.AddComponent<HingeOrSliderSoundController>(), "grabbableHinge", door, "audioSourceHelper", scrape, "sliderClip", Clip("scrape"));
            room.SetActive(true);

            Debug_TrackedInputController input = GrabWithRightHand();
            Assert.True(scrape.IsPlaying && scrape.Loop);
            // The scrape loop starts on grab, but stays silent until the hinge moves.
            Assert.Equal(0f, scrape.VolumeScale);
            // 3 degrees a frame of a 90 degree hinge at 60 fps is 2 per second, two thirds of the top speed.
            SwingHandTo(0f, 30f);
            Assert.InRange(scrape.VolumeScale, 0.6f, 0.7f);
            Assert.InRange(scrape.PitchScale, 1.2f, 1.27f);
            EngineLoop.RunFrames(2);
            // Two frames without motion bring the volume back to 0, while the loop keeps playing
            // until release.
            Assert.Equal(0f, scrape.VolumeScale);

            input.isGrabbing = false;
            EngineLoop.RunFrames(2);
            Assert.False(scrape.IsPlaying);
        }

        [Fact]
        public void ScrapeControllerWithNoHingeOrSliderOnlyWarns()
        {
            GameObject broken = new GameObject("Broken");
            broken.SetActive(false);
            broken.AddComponent<HingeOrSliderSoundController>();
            broken.SetActive(true);
            // Activating and then deactivating produces exactly one warning, so the log must
            // contain that entry and nothing else.
            broken.SetActive(false);

            Assert.Equal(new[] { "Warning: No Grabbable Hinge or Slider set on Sound Controller Broken" }, log);
        }

        [Fact]
        public void RisingParticleCountsQueueDripsAndSparksAfterTheirDelay()
        {
            GameObject sink = new GameObject("Sink");
            sink.SetActive(false);
            ParticleSystem drops = sink.AddComponent<ParticleSystem>();
            drops.playOnAwake = false;
            AudioSourceHelper dripSource = new GameObject("DripSource").AddComponent<AudioSourceHelper>();
            AudioClip drip = Clip("drip");
            Set(sink.AddComponent<SinkDripping>(), "drippingClips", new[] { drip }, "optionalSource", dripSource);
            GameObject wire = new GameObject("Wire");
            ParticleSystem sparks = wire.AddComponent<ParticleSystem>();
            sparks.playOnAwake = false;
            AudioClip zap = Clip("zap");
            Set(wire.AddComponent<SparkSoundEmmitter>(), "sparkClips", new[] { zap }, "sparkParticleSystem", sparks);
            sink.SetActive(true);
            EngineLoop.RunFrames(2);
            // The drip component sets its optional source to volume 0.1 during startup.
            Assert.Equal(0.1f, dripSource.Volume);

            // One emission raises each particle count, which queues a drip and counts as the first
            // rising frame for the sparks.
            drops.Emit(1);
            sparks.Emit(1);
            EngineLoop.RunFrames(1);
            EngineLoop.RunSeconds(0.25f);
            Assert.False(dripSource.IsPlaying);
            EngineLoop.RunSeconds(0.1f);
            // The drip starts between 0.25 s and 0.35 s after the rise.
            Assert.True(dripSource.IsPlaying);

            // Sparks sound on every third frame in which their count rose.
            sparks.Emit(1);
            EngineLoop.RunFrames(1);
            Assert.Null(PooledPlaying(zap));
            sparks.Emit(1);
            EngineLoop.RunFrames(2);
            // The third rising frame sounds the zap on a pooled source at volume 0.1.
            Assert.Equal(0.1f, PooledPlaying(zap).UnityAudioSource.volume, 3);
        }

        [Fact]
        public void IntervalPlayerCyclesItsClipsAndWarnsWhenItHasNone()
        {
            AudioSourceHelper clock = new GameObject("Clock").AddComponent<AudioSourceHelper>();
            AudioClip tick = Clip("tick", 0.5f), tock = Clip("tock", 0.5f);
            GameObject looper = new GameObject("Looper");
            looper.SetActive(false);
            // The clips are two 0.5 s clips played through the clock's helper.
            Set(looper.AddComponent<PlayClipsInConstantIntervals>(), "lorvevelAudioSource", clock, "audioClips", new[] { tick, tock });
            looper.SetActive(true);
            // This one is created active with no clips, so it warns as soon as it wakes.
            new GameObject("Empty").AddComponent<PlayClipsInConstantIntervals>();

            List<AudioClip> played = new List<AudioClip>();
            clock.OnPlayStarted += (source, clip) => played.Add(clip);
            EngineLoop.RunSeconds(9.5f);

            // Over 9.5 s the clips alternate in list order and wrap around: tick, tock, tick.
            Assert.Equal(new[] { tick, tock, tick }, played);
            Assert.Contains("Warning: No AudioClips have been added to Clip Looper", log);
        }

        [Fact]
        public void EnablingPlaysTheSourceAndOnlyPlayOnEnableStopsItOnDisable()
        {
            AudioSourceHelper hum = new GameObject("Hum").AddComponent<AudioSourceHelper>();
            AudioSourceHelper chime = new GameObject("Chime").AddComponent<AudioSourceHelper>();
            chime.Clip = Clip("chime", 5f);
            GameObject machine = new GameObject("Machine");
            machine.SetActive(false);
            // PlayOnEnable is set to play the hum clip looped on enable.
            Set(machine.AddComponent<PlayOnEnable>(), "audioSourceHelper", hum, "optionalClipToPlay", Clip("hum"), "loopAudio", true);
            Set(machine.AddComponent<PlaySoundOnEnable>(), "lorvevelAudioSource", chime);

            machine.SetActive(true);
            Assert.True(hum.IsPlaying && hum.Loop && chime.IsPlaying);
            machine.SetActive(false);
            // Disabling stops the hum, while PlaySoundOnEnable leaves the chime playing.
            Assert.False(hum.IsPlaying);
            Assert.True(chime.IsPlaying);
        }

        [Fact]
        public void HeldItemWhooshesWhenSwungFastAndPlaysItsPickupSoundOnce()
        {
            GameObject bat = new GameObject("Bat");
            bat.SetActive(false);
            bat.transform.position = rig.Hands[1].transform.position;
            bat.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            // The bat is kinematic and sits at the hand, so the grab picks it up without physics
            // moving it first.
            bat.AddComponent<Rigidbody>().isKinematic = true;
            PickupableItem item = bat.AddComponent<PickupableItem>();
            AudioClip whoosh = Clip("whoosh", 0.2f), pickup = Clip("pickup", 0.1f);
            Set(bat.AddComponent<SwingController>(), "swingClips", new[] { whoosh });
            Set(bat.AddComponent<PlaySoundOnPickup>(), "pickupableItem", item, "audioClips", new[] { pickup }, "playOneTimeOnly", true);
            bat.SetActive(true);

            Debug_TrackedInputController input = GrabWithRightHand();
            // The pickup sound plays once on the first grab.
            Assert.NotNull(PooledPlaying(pickup));
            EngineLoop.RunSeconds(0.2f);
            // Holding the bat still for 0.2 s produces no whoosh.
            Assert.Null(PooledPlaying(whoosh));
            for (int i = 0; i < 6; i++)
            {
                // Moving 0.1 m a frame for six frames is a fast swing.
                rig.Hands[1].transform.position += Vector3.right * 0.1f;
                EngineLoop.RunFrames(1);
            }
            // 6 m/s is past the full-volume speed of 5 m/s.
            Assert.Equal(0.6f, PooledPlaying(whoosh).VolumeScale, 3);

            input.isGrabbing = false;
            EngineLoop.RunSeconds(0.3f);
            // After release, the bat is frozen and put back at the hand so that the second grab
            // can take it.
            bat.GetComponent<Rigidbody>().isKinematic = true;
            bat.transform.position = rig.Hands[1].transform.position;
            EngineLoop.RunFrames(3);
            input.isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.True(item.IsCurrInHand);
            // The bat is in hand again, but with playOneTimeOnly set, no second pickup sound
            // plays.
            Assert.Null(PooledPlaying(pickup));
        }
    }
}
