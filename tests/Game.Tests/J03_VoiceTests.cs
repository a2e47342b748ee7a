/*
 * Checks the voice-related brain modules: voice lines and interrupts between characters, muting,
 * lip-sync weights, the baby monitor's extend, talk and retract sequence with its mirrored sound,
 * and the cassette player's stereo and mono playback. Speaker builds each character with a voice
 * module whose audio source and animator are filled in by reflection. Clip makes clips of exact
 * length, so each RunSeconds checkpoint falls clearly before or after a clip ends. Completion is
 * read from the said list of Brains.Log messages, and playback from each AudioSourceHelper's Clip
 * and IsPlaying.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;
using Timing = LanlaLin.Brain.BrainEffect.EffectTimingModes;

namespace Game.Tests
{
    public class J03_VoiceTests : GameTest
    {
        readonly List<string> said = Brains.Said();

        public J03_VoiceTests()
        {
            // Voice playback goes through the audio manager, which needs its loader before any
            // source plays.
            AudioManager.SetAudioImplementationLoader(ScriptableObject.CreateInstance<LorvevelAudioImplementationLoader>());
        }

        static AudioClip Clip(string name, float seconds)
        {
            // At 1000 Hz the sample count is seconds × 1000, so Clip("burp", 0.5f) has 500 samples
            // and lasts 0.5 s; the cast drops any fractional sample.
            return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        }

        // A character: a brain object with a voice module, its mouth source and its animator.
        static BrainControlledModule_Voice Speaker(string name, BrainData brain)
        {
            // A null brain gives a character that only speaks through direct calls, as Morty does
            // below.
            GameObject go = Brains.Object(name, brain, typeof(BrainControlledModule_Voice));
            BrainControlledModule_Voice voice = go.GetComponent<BrainControlledModule_Voice>();
            JobScene.Set(voice, "voiceLorvevelAudioSource", go.AddComponent<AudioSourceHelper>());
            JobScene.Set(voice, "animator", go.AddComponent<Animator>());
            return voice;
        }

        [Fact]
        public void InterruptingLineCutsOffTheOtherSpeakerAndPlaysWithLipSync()
        {
            // Morty's rant lasts 5 s. Rick waits 0.2 s, then plays the 0.5 s burp from the
            // interrupt list before the 1 s line.
            AudioClip rant = Clip("rant", 5f), burp = Clip("burp", 0.5f), line = Clip("line", 1f);
            BrainControlledModule_Voice morty = Speaker("Morty", null);
            morty.gameObject.SetActive(true);
            BrainControlledModule_Voice rick = Speaker("Rick", Brains.Data("Interrupt", Brains.Node(0,
                Brains.Wait(0.2f), Brains.Effect<BrainControlledModule_Voice>("PlayVOWithInterrupt", line, new[] { burp }).With(Timing.AfterPrevious),
                Brains.Log("said").With(Timing.AfterPrevious))));
            // The mouth mesh carries the model's blend shapes; the lip-sync plug-in hears "aa" at 0.35.
            Mesh mouthMesh = new Mesh();
            // Shape 0 is Mouth_AA, which receives the aa viseme; shape 1, Mouth_Smile, is preset
            // to 80 so its zeroing shows.
            JobScene.Set(mouthMesh, "blendShapeNames", new List<string> { "Mouth_AA", "Mouth_Smile" });
            SkinnedMeshRenderer mouth = rick.gameObject.AddComponent<SkinnedMeshRenderer>();
            mouth.sharedMesh = mouthMesh;
            mouth.SetBlendShapeWeight(1, 80f);
            OVRLipSyncContext context = rick.gameObject.AddComponent<OVRLipSyncContext>();
            ((OVRLipSync.ovrLipSyncFrame)JobScene.Get(context, "frame")).Visemes[(int)OVRLipSync.ovrLipSyncViseme.aa] = 0.35f;
            RealTimeLipSync lipSync = rick.gameObject.AddComponent<RealTimeLipSync>();
            JobScene.Set(lipSync, "previewRenderer", mouth);
            JobScene.Set(lipSync, "modelVisemePrefix", "Mouth_");
            // The prefix plus Smile names shape 1, to be zeroed; the prefix plus AA names shape 0,
            // so aa at 0.35 becomes weight 35.
            JobScene.Set(lipSync, "modelVisemesToZero", new[] { "Smile" });
            JobScene.Set(lipSync, "visemeMappings", Mapping(OVRLipSync.ovrLipSyncViseme.aa, "AA"));
            JobScene.Set(rick, "realTimeLipSync", lipSync);
            List<string> events = new List<string>();
            rick.OnVoiceDidStart += v => events.Add("start");
            rick.OnVoiceDidComplete += v => events.Add("complete");
            rick.gameObject.SetActive(true);

            // Plays outside any brain and returns the clip length, here 5 s.
            Assert.Equal(5f, morty.PlayVO_NonBrainAndGetLength(rant));
            // At 0.3 s Morty is stopped with his Cancel flag set, Rick is playing the burp and the
            // lip-sync weights are applied.
            EngineLoop.RunSeconds(0.3f);
            Assert.False(morty.VoiceLorvevelAudioSource.IsPlaying);
            Assert.True(morty.Animator.GetBool("Cancel"));
            Assert.Same(burp, rick.VoiceLorvevelAudioSource.Clip);
            Assert.Equal(35f, mouth.GetBlendShapeWeight(0));
            Assert.Equal(0f, mouth.GetBlendShapeWeight(1));

            // At 1.1 s the burp (0.2 to 0.7 s) has ended and the line plays; one start event fired
            // and nothing is logged yet.
            EngineLoop.RunSeconds(0.8f);
            Assert.Same(line, rick.VoiceLorvevelAudioSource.Clip);
            Assert.Equal(new[] { "start" }, events);
            Assert.Empty(said);

            // At 2.1 s the line has ended, so the complete event fired and the effect finished.
            EngineLoop.RunSeconds(1f);
            Assert.Equal(new[] { "start", "complete" }, events);
            Assert.Equal(new[] { "said" }, said);
        }

        /// <summary>
        /// The private field holds an array of a non-public nested type. This builds a one-element
        /// array of exactly that type, which an object[] would not match.
        /// </summary>
        static Array Mapping(OVRLipSync.ovrLipSyncViseme viseme, string model)
        {
            Type type = typeof(RealTimeLipSync).GetNestedType("VisemeMapping", BindingFlags.NonPublic);
            object mapping = Activator.CreateInstance(type);
            JobScene.Set(mapping, "PluginViseme", viseme);
            JobScene.Set(mapping, "ModelViseme", model);
            Array array = Array.CreateInstance(type, 1);
            array.SetValue(mapping, 0);
            return array;
        }

        [Fact]
        public void AnEmptyInterruptListIsAnErrorAndAnInactiveSpeakerCompletesAtOnce()
        {
            List<string> errors = Brains.Logs(LogType.Error), warnings = Brains.Logs(LogType.Warning);
            AudioClip line = Clip("line", 1f);
            // The empty interrupt list comes first. The object then deactivates itself, and PlayVO
            // runs on the now inactive speaker.
            BrainControlledModule_Voice rick = Speaker("Rick", Brains.Data("Mistakes", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Voice>("PlayVOWithInterrupt", line, new AudioClip[0]), Brains.Log("said").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_GameObject>("SetActiveSelf", false).With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Voice>("PlayVO", line).With(Timing.AfterPrevious), Brains.Log("skipped").With(Timing.AfterPrevious))));
            // Gives SetActiveSelf a module to run on.
            rick.gameObject.AddComponent<BrainControlledModule_GameObject>();
            rick.gameObject.SetActive(true);

            // At 0.5 s the error is logged, yet the line itself plays and has not finished.
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "No possible interrupt clips were specified, there's no point in this effect using an interrupt." }, errors);
            Assert.Same(line, rick.VoiceLorvevelAudioSource.Clip);
            Assert.Empty(said);

            // At 1.2 s the line has ended, and the PlayVO on the inactive speaker warned and
            // completed at once.
            EngineLoop.RunSeconds(0.7f);
            Assert.Equal(new[] { "said", "skipped" }, said);
            Assert.Contains("Rick will not play voice clip 'line' because it is inactive.", warnings);
        }

        [Fact]
        public void UnimportantLinesWaitForSilenceMutingBlocksLinesAndShutUpStops()
        {
            AudioClip rant = Clip("rant", 5f), aside = Clip("aside", 1f);
            BrainControlledModule_Voice rick = Speaker("Rick", Brains.Data("Quiet", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Voice>("PlayVOUnimportant", aside), Brains.Log("dropped").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Voice>("ShutUp").With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Voice>("MuteVoice", true).With(Timing.AfterPrevious),
                Brains.Effect<BrainControlledModule_Voice>("PlayVO", rant).With(Timing.AfterPrevious), Brains.Log("muted").With(Timing.AfterPrevious))));
            bool? muted = null;
            rick.OnMute += m => muted = m;
            rick.gameObject.SetActive(true);
            // The 5 s rant starts outside the brain, so the aside finds Rick already speaking.
            rick.PlayVO_NonBrainAndGetLength(rant);

            EngineLoop.RunFrames(10);

            // Within ten frames the aside completed without its line, ShutUp stopped the rant and
            // muting raised OnMute(true). The muted PlayVO then completed at once.
            Assert.Equal(new[] { "dropped", "muted" }, said);
            Assert.False(rick.VoiceLorvevelAudioSource.IsPlaying);
            Assert.True(muted);
            // While muted, a direct play reports length 0.
            Assert.Equal(0f, rick.PlayVO_NonBrainAndGetLength(rant));
        }

        [Fact]
        public void InterruptAllCharactersCancelsOnlyThoseSpeaking()
        {
            BrainControlledModule_Voice rick = Speaker("Rick", null), morty = Speaker("Morty", null);
            rick.gameObject.SetActive(true);
            morty.gameObject.SetActive(true);
            rick.PlayVO_NonBrainAndGetLength(Clip("rant", 5f));
            EngineLoop.RunFrames(2);
            Brains.Object("Director", Brains.Data("Silence", Brains.Node(0, Brains.Effect<BrainControlledModule_InterruptAllCharacters>("InterruptAllCharacters"),
                Brains.Log("silence").With(Timing.AfterPrevious))), typeof(BrainControlledModule_InterruptAllCharacters)).SetActive(true);

            EngineLoop.RunFrames(3);

            // Rick, who was speaking, was stopped and flagged Cancel; silent Morty was not.
            Assert.False(rick.VoiceLorvevelAudioSource.IsPlaying);
            Assert.True(rick.Animator.GetBool("Cancel"));
            Assert.False(morty.Animator.GetBool("Cancel"));
            Assert.Equal(new[] { "silence" }, said);
        }

        [Fact]
        public void BabyMonitorExtendsPlaysStaticTheLineAndStaticThenRetractsAndIsMirrored()
        {
            // Half-second static and machinery clips and a one-second line named rick_hello.
            AudioClip hiss = Clip("static", 0.5f), whirr = Clip("whirr", 0.5f), line = Clip("rick_hello", 1f);
            UniqueObjectData monitorData = ScriptableObject.CreateInstance<UniqueObjectData>();
            GameObject monitor = Brains.Object("BabyMonitor", Brains.Data("Monitor", Brains.Node(0,
                Brains.Effect<BrainControlledModule_BabyMonitor>("PlayVoice", line), Brains.Log("spoken").With(Timing.AfterPrevious))),
                typeof(BrainControlledModule_BabyMonitor));
            BrainControlledModule_BabyMonitor module = monitor.GetComponent<BrainControlledModule_BabyMonitor>();
            Animator machinery = monitor.AddComponent<Animator>();
            Animator sprites = new GameObject("Sprites").AddComponent<Animator>();
            JobScene.Set(module, "monitorMachineryAnimator", machinery);
            JobScene.Set(module, "talkingSpritesAnimator", sprites);
            JobScene.Set(module, "machineryLorvevelAudioSource", monitor.AddComponent<AudioSourceHelper>());
            JobScene.Set(module, "talkingLorvevelAudioSource", new GameObject("Speaker").AddComponent<AudioSourceHelper>());
            JobScene.Set(module, "staticSound", hiss);
            JobScene.Set(module, "movingMachinerySound", whirr);
            JobScene.Set(monitor.AddComponent<UniqueObject>(), "uniqueObjectData", monitorData);
            monitor.SetActive(true);
            // The mirror stays inactive until its fields are set, and it is given the same
            // UniqueObjectData as the monitor.
            GameObject mirror = new GameObject("Mirror");
            mirror.SetActive(false);
            AudioSourceHelper mirrorSource = mirror.AddComponent<AudioSourceHelper>();
            BabyMonitor_SoundMirrorer mirrorer = mirror.AddComponent<BabyMonitor_SoundMirrorer>();
            JobScene.Set(mirrorer, "uniqueObjectOfBabyMonitor", monitorData);
            JobScene.Set(mirrorer, "lorvevelAudioSourceToPlayThrough", mirrorSource);
            mirror.SetActive(true);
            List<string> mirrored = new List<string>();
            mirrorSource.OnPlayStarted += (source, clip) => mirrored.Add(clip.name);

            // At 2.8 s the arm is extended and talking and the sprites show Rick talking, but the
            // line is unfinished.
            EngineLoop.RunSeconds(2.8f);
            Assert.True(machinery.GetBool("Extend") && machinery.GetBool("Talking"));
            Assert.True(sprites.GetBool("RickTalking"));
            Assert.Empty(said);

            // By 3.8 s the effect has completed, and the retract has not begun.
            EngineLoop.RunSeconds(1f);
            Assert.Equal(new[] { "spoken" }, said);
            Assert.False(machinery.GetBool("Retract"));

            EngineLoop.RunSeconds(3f);
            Assert.True(machinery.GetBool("Retract"));
            Assert.False(machinery.GetBool("Talking"));
            // The mirror started the full sequence: machinery, static, line, static, machinery.
            Assert.Equal(new[] { "whirr", "static", "rick_hello", "static", "whirr" }, mirrored);
        }

        [Fact]
        public void CassettePlayerPlaysStereoLoopsAndMonoLines()
        {
            AudioClip left = Clip("left", 1f), right = Clip("right", 1f), mono = Clip("mono", 0.5f);
            GameObject player = Brains.Object("Cassette", Brains.Data("Tape", Brains.Node(0,
                Brains.Effect<BrainControlledModule_CassettePlayer>("PlayVoiceStereoLoop", left, right), Brains.Log("stereo").With(Timing.AfterPrevious))),
                typeof(BrainControlledModule_CassettePlayer));
            AudioSourceHelper l = new GameObject("L").AddComponent<AudioSourceHelper>(), r = new GameObject("R").AddComponent<AudioSourceHelper>();
            BrainControlledModule_CassettePlayer module = player.GetComponent<BrainControlledModule_CassettePlayer>();
            JobScene.Set(module, "lLorvevelAudioSource", l);
            JobScene.Set(module, "rLorvevelAudioSource", r);
            player.SetActive(true);

            EngineLoop.RunSeconds(0.5f);
            Assert.Same(left, l.Clip);
            Assert.Same(right, r.Clip);
            // At 1.5 s the effect has completed while both sides keep looping.
            EngineLoop.RunSeconds(1f);
            Assert.Equal(new[] { "stereo" }, said);
            Assert.True(l.IsPlaying && r.IsPlaying && l.Loop);

            BrainData monoTape = Brains.Data("Mono", Brains.Node(0, Brains.Effect<BrainControlledModule_CassettePlayer>("PlayVoiceMonoNoLoop", mono), Brains.Log("mono").With(Timing.AfterPrevious)));
            // A second brain is started directly on the object's status controller.
            player.GetComponent<BrainControlledObjectInstance>().CurrentRuntimeStatusController.StartRunningBrain(monoTape);
            // At 0.3 s the mono clip has replaced both looping sides and does not loop.
            EngineLoop.RunSeconds(0.3f);
            Assert.Same(mono, l.Clip);
            Assert.Same(mono, r.Clip);
            Assert.False(l.Loop);
            // By 0.8 s the half-second clip has ended and both sources are idle.
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "stereo", "mono" }, said);
            Assert.False(l.IsPlaying || r.IsPlaying);
        }
    }
}
