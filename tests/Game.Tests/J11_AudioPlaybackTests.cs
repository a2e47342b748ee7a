/*
 * Tests for audio playback. They cover AudioSourceHelper's scaled volume and pitch, start and
 * finish callbacks, curves and pausing, and AudioManager's pooled temporary sources that follow a
 * parent. They also cover the bookkeeping of AudioSourceHelperPool, DirectionalAudio's cone,
 * BasicParticleEffectHelper's lifetime and the headset filter on the spatializer mixer. The
 * constructor builds the first scene and subscribes OnLog to Application.logMessageReceived;
 * Dispose, which xUnit calls after each test, unsubscribes it. Time advances only through
 * EngineLoop, so durations in assertions are simulated seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    public class J11_AudioPlaybackTests : GameTest, IDisposable
    {
        /// <summary>
        /// Entries read "Type: message", for example "Error: ...", which is the form the pool test
        /// asserts.
        /// </summary>
        readonly List<string> log = new List<string>();

        public J11_AudioPlaybackTests()
        {
            FirstScene.Create();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            log.Add(type + ": " + condition);
        }

        static AudioClip Clip(float seconds)
        {
            // The sample count is 44100 × seconds at 44100 Hz mono, so the clip lasts the given
            // seconds, with the int cast truncating any fraction of a sample.
            return AudioClip.Create("clip", (int)(44100 * seconds), 1, 44100, false);
        }

        static AudioSourceHelper[] PlayingPooledSources()
        {
            // Pooled sources are recognised by the name the manager gives them; only those that
            // are currently playing are counted as busy.
            return UnityEngine.Object.FindObjectsOfType<AudioSourceHelper>().Where(s => s.name == "Temporary LorvevelAudioSource" && s.IsPlaying).ToArray();
        }

        [Fact]
        public void HelperPlaysAtScaledVolumeAndPitchAndReportsStartAndEnd()
        {
            AudioSourceHelper helper = new GameObject("Radio").AddComponent<AudioSourceHelper>();
            helper.Volume = 0.8f;
            // The effective source volume is Volume × VolumeScale = 0.8 × 0.5 = 0.4.
            helper.VolumeScale = 0.5f;
            helper.PitchScale = 1.5f;
            AudioClip clip = Clip(1f);
            AudioClip started = null;
            bool? completed = null;
            helper.OnPlayStarted += (source, c) => started = c;
            helper.onPlayFinished = (source, didComplete) => completed = didComplete;
            EngineLoop.RunFrames(1);
            // An idle helper disables itself after a frame, and Play enables it again.
            Assert.False(helper.enabled);

            helper.Play(clip);

            Assert.True(helper.enabled);
            Assert.Same(clip, started);
            Assert.Equal(0.4f, helper.UnityAudioSource.volume, 3);
            Assert.Equal(1.5f, helper.UnityAudioSource.pitch, 3);
            // At pitch 1.5 the one-second clip ends after about 0.67 s.
            EngineLoop.RunSeconds(0.6f);
            Assert.True(helper.IsPlaying);
            Assert.Null(completed);
            // After a total of 0.75 s the clip, which ends at about 0.67 s, reports completion,
            // and the helper disables itself again.
            EngineLoop.RunSeconds(0.15f);
            Assert.True(completed);
            Assert.False(helper.enabled);
        }

        [Fact]
        public void StoppingOrDisablingMidPlayReportsAnInterruption()
        {
            AudioSourceHelper helper = new GameObject("Radio").AddComponent<AudioSourceHelper>();
            List<bool> finished = new List<bool>();
            helper.onPlayFinished = (source, didComplete) => finished.Add(didComplete);

            helper.Play(Clip(2f));
            EngineLoop.RunFrames(5);
            helper.Stop();
            // Play with no argument replays the clip set by the previous Play.
            helper.Play();
            EngineLoop.RunFrames(5);
            helper.enabled = false;
            EngineLoop.RunSeconds(3f);

            // Stopping and disabling each report one interrupted finish. Running past the clip's
            // end adds no completion.
            Assert.Equal(new[] { false, false }, finished);
            Assert.False(helper.IsPlaying);
        }

        [Fact]
        public void ManagerPlaysOnPooledSourcesThatFollowTheParentAndReturnWhenDone()
        {
            Transform car = new GameObject("Car").transform;
            // The arguments are a 0.5 s clip at volume 0.5 and pitch 2, so it plays for about 0.25
            // s.
            AudioManager.Instance.Play(Clip(0.5f), car, 0.5f, 2f);
            AudioSourceHelper source = PlayingPooledSources().Single();
            Assert.Equal(0.5f, source.UnityAudioSource.volume, 3);
            Assert.Equal(2f, source.UnityAudioSource.pitch, 3);

            car.position = new Vector3(3f, 0f, 1f);
            EngineLoop.RunFrames(1);
            // While playing, the pooled source follows its parent each frame.
            Assert.Equal(car.position, source.transform.position);

            EngineLoop.RunSeconds(0.3f);
            // By 0.3 s the clip has ended and the source has been deactivated back into the pool.
            Assert.False(source.gameObject.activeSelf);
            Assert.Empty(PlayingPooledSources());
            car.position = Vector3.zero;
            EngineLoop.RunFrames(1);
            // A returned source no longer follows the car and keeps its last position.
            Assert.Equal(new Vector3(3f, 0f, 1f), source.transform.position);
        }

        [Fact]
        public void ManagerGrowsThePoolWhenEverySourceIsBusy()
        {
            for (int i = 0; i < 20; i++)
            {
                AudioManager.Instance.Play(Clip(1f), Vector3.zero);
            }

            // Twenty clips playing at once means the pool grew to at least 20 sources.
            Assert.Equal(20, PlayingPooledSources().Length);
            EngineLoop.RunSeconds(1.1f);
            Assert.Empty(PlayingPooledSources());
        }

        [Fact]
        public void ReturningASourceToAPoolItDidNotComeFromIsLoggedAndIgnored()
        {
            AudioSourceHelperPool pool = new AudioSourceHelperPool();
            // Resize(2) fills the pool with two sources, which is the PooledCount the assertions
            // expect.
            pool.Resize(2);
            AudioSourceHelper stranger = new GameObject("Stranger").AddComponent<AudioSourceHelper>();
            stranger.Play(Clip(1f));

            pool.ReturnAudioSourceToPool(stranger);

            Assert.Contains("Error: Tried returning an audio source to a pool it didn't originate from.", log);
            // The foreign source is left untouched and keeps playing, and the pool's counts do not
            // change.
            Assert.True(stranger.IsPlaying);
            Assert.Equal(2, pool.PooledCount);
            AudioSourceHelper taken = pool.GetAudioSourceFromPool();
            pool.ReturnAudioSourceToPool(taken);
            // Returning the same source twice still leaves 2 pooled and 0 used, so a duplicate
            // return is not counted again.
            pool.ReturnAudioSourceToPool(taken);
            Assert.Equal(2, pool.PooledCount);
            Assert.Equal(0, pool.UsedCount);
        }

        [Fact]
        public void VolumeAndPitchCurvesRunOnlyWhilePlayingAndHoldWhilePaused()
        {
            AudioSourceHelper helper = new GameObject("Radio").AddComponent<AudioSourceHelper>();
            AnimationCurve fade = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            helper.ApplyVolumeCurve(fade);
            EngineLoop.RunFrames(10);
            // A curve applied while nothing is playing does not advance over ten frames.
            Assert.Equal(1f, helper.VolumeScale);

            helper.Play(Clip(5f));
            // The volume fades from 1 to 0 over 2 s, so after 1 s of play it is about 0.5.
            helper.ApplyVolumeCurve(fade, 2f);
            helper.ApplyPitchCurve(AnimationCurve.Linear(0f, 1f, 1f, 2f));
            EngineLoop.RunSeconds(1f);
            Assert.InRange(helper.VolumeScale, 0.48f, 0.52f);
            // The pitch curve runs from 1 to 2, and after 1 s the pitch is near its end value.
            Assert.InRange(helper.UnityAudioSource.pitch, 1.95f, 2f);

            helper.Paused = true;
            EngineLoop.RunSeconds(1f);
            Assert.True(helper.IsPlaying);
            Assert.InRange(helper.VolumeScale, 0.48f, 0.52f);
            helper.Paused = false;
            EngineLoop.RunSeconds(0.5f);
            // Paused time does not count: 1.5 s of play into the 2 s fade leaves about 0.25.
            Assert.InRange(helper.VolumeScale, 0.23f, 0.27f);
        }

        [Fact]
        public void DirectionalSourceAttenuatesOutsideItsConeWhilePlaying()
        {
            Transform listener = AudioManager.Instance.CurrentAudioListener.transform;
            GameObject speaker = new GameObject("Speaker");
            // The speaker sits 2 m behind the listener. With no rotation its forward axis (+z)
            // points at the listener.
            speaker.transform.position = listener.position + Vector3.back * 2f;
            DirectionalAudio directional = speaker.AddComponent<DirectionalAudio>();
            // The test expects DirectionalAudio to bring an AudioSourceHelper and an
            // AudioLowPassFilter onto the same object.
            AudioSourceHelper helper = speaker.GetComponent<AudioSourceHelper>();
            AudioLowPassFilter lowPass = speaker.GetComponent<AudioLowPassFilter>();
            helper.Play(Clip(1f));
            EngineLoop.RunFrames(1);
            Assert.Equal(1f, helper.VolumeScale, 3);
            Assert.Equal(22000f, lowPass.cutoffFrequency, 1);

            speaker.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            EngineLoop.RunFrames(1);
            // Turned 180° away, the source drops to volume 0.2 with a 1500 Hz cutoff, compared
            // with 1 and 22000 Hz when it faces the listener.
            Assert.Equal(0.2f, helper.VolumeScale, 3);
            Assert.Equal(1500f, lowPass.cutoffFrequency, 1);

            EngineLoop.RunSeconds(1.1f);
            // Once the 1 s clip has ended, the directional component disables itself.
            Assert.False(directional.enabled);
        }

        [Fact]
        public void ParticleHelperStaysAliveUntilItsLastParticleDies()
        {
            GameObject sparks = new GameObject("Sparks");
            ParticleSystem particles = sparks.AddComponent<ParticleSystem>();
            particles.playOnAwake = false;
            particles.startLifetime = 1f;
            BasicParticleEffectHelper helper = sparks.AddComponent<BasicParticleEffectHelper>();
            // The private particle-system field is set by reflection, since the scene would
            // normally supply it.
            typeof(BasicParticleEffectHelper).GetField("baseParticleSystem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(helper, particles);
            EngineLoop.RunSeconds(1f);

            helper.Play();
            Assert.Equal(Time.time, helper.LastTimePlayed);
            EngineLoop.RunSeconds(0.5f);
            helper.Stop();
            // Stopped after 0.5 s, particles with a 1 s lifetime are still alive; after a further
            // 1.1 s none remain.
            Assert.True(helper.IsAlive());
            EngineLoop.RunSeconds(1.1f);
            Assert.False(helper.IsAlive());
        }

        [Fact]
        public void HeadsetFilterNarrowsAndReopensTheSpatializerMixer()
        {
            AudioMixer mixer = AudioManager.Instance.MixerSettings.SpatializerMixer;
            float high, low;

            AudioMixerHeadsetGroup.FilterHeadsetSound();
            Assert.True(AudioMixerHeadsetGroup.isFilterTurnedOn);
            // The && chain requires both GetFloat calls to succeed; when filtered, high-pass is
            // 1500 and low-pass is 3600.
            Assert.True(mixer.GetFloat("Headset_Highpass", out high) && mixer.GetFloat("Headset_Lowpass", out low) && high == 1500f && low == 3600f);

            AudioMixerHeadsetGroup.UnFilterHeadsetSound();
            Assert.False(AudioMixerHeadsetGroup.isFilterTurnedOn);
            // Unfiltering reopens the range to 10 Hz high-pass and 22000 Hz low-pass.
            Assert.True(mixer.GetFloat("Headset_Highpass", out high) && mixer.GetFloat("Headset_Lowpass", out low) && high == 10f && low == 22000f);
        }
    }
}
