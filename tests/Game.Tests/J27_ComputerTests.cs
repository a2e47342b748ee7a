/*
 * Exercises the computer job from a hand-built scene: Build() wires a tower, an OS prefab and the
 * Brain module, then each test drives effects, carries items and clicks through J25Scene helpers
 * while EngineLoop advances time. Assertions read state through the Running lookup, the events
 * list and the objects Build() keeps in fields. The first five tests need Build() called first;
 * the last builds only its own touch zone. The timings asserted here (monitor rise, boot delay,
 * popup spacing, blue-screen delay, clip length) all come from the clips and components set up in
 * this class.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Computer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.J25Scene;

namespace Game.Tests
{
    public class J27_ComputerTests : GameTest
    {
        static readonly Vector3 Screen = new Vector3(20f, 0f, 600f);
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        /// <summary>
        /// brokenData seeds every vital slot through its prefab and is also listed as an invalid
        /// attachable item, which is why a broken part in the fuse slot does not close the door in
        /// the repair test.
        /// </summary>
        readonly WorldItemData brokenData = JobScene.Asset<WorldItemData>("BrokenPart"), partData = JobScene.Asset<WorldItemData>("WorkingPart");
        readonly AudioClip songA = Song("Song A"), songB = Song("Song B");
        /// <summary>
        /// These fields are assigned only by Build(), so they stay null in the touch-screen test,
        /// which never calls it.
        /// </summary>
        ComputerController computer;
        BrainControlledModule_Computer module;
        Animation monitor;
        GrabbableItem mouse;
        GameObject hidden;
        AttachablePoint port, fusePoint;
        AttachablePoint[] vitalPoints;
        Renderer[] partRenderers;
        ParticleSystem fried;
        Animator door;
        Material fixedMaterial;
        GameObject drive;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own rig and its own
        /// events list.
        /// </summary>
        public J27_ComputerTests()
        {
            rig = FirstScene.Create();
            JobScene.UseTouchController(rig.Hands[0]);
            events = JobScene.Events();
        }

        /// <summary>
        /// The clip holds 1000 samples of a sine wave stepping 0.6 radians per sample, so its
        /// values span -1 to 1 and give the visualizer bars a non-zero level to show.
        /// </summary>
        static AudioClip Song(string name)
        {
            AudioClip clip = JobScene.Clip(name, 1f);
            clip.SetData(Enumerable.Range(0, 1000).Select(i => Mathf.Sin(i * 0.6f)).ToArray(), 0);
            return clip;
        }

        /// <summary>
        /// The trailing arguments are name/value pairs; with opens left null the clickable opens no
        /// window.
        /// </summary>
        static ComputerClickable Clickable(string name, GameObject parent, float x, float y, ComputerWindow opens = null)
        {
            return Add<ComputerClickable>(UI(name, parent, x, y), "_opensWindow", opens);
        }

        static ComputerWindow Window(string name, GameObject parent, float x, float y)
        {
            // The window starts inactive and carries its own Close clickable at (30, 30), which
            // the virus test clicks to dismiss each popup.
            GameObject go = UI(name, parent, x, y, false);
            return Add<ComputerWindow>(go, "_closeButton", Clickable("Close", go, 30f, 30f));
        }

        // The OS prefab: a desktop with its icons (the music app's among them), two virus popups, the blue screen
        // and the music window with its song grid, visualizer bars and play and stop buttons.
        GameObject OS()
        {
            GameObject os = UI("OS", JobScene.Inactive("Prefabs"), 0f, 0f);
            GameObject desktop = UI("Desktop", os, 0f, 0f);
            // The music window is made before the icons so the music icon can be given it as the
            // window it opens.
            ComputerWindow music = Window("MusicWindow", desktop, 0f, 0f);
            GameObject icons = UI("Icons", desktop, 0f, 0f);
            GameObject musicIcon = Clickable("MusicIcon", icons, -400f, 400f, music).gameObject;
            // The song icon lives outside the OS under its own inactive parent; the music program
            // clones it per song, which is why the first test looks for "SongIcon(Clone)".
            GameObject iconPrefab = UI("SongIcon", JobScene.Inactive("Prefabs"), 0f, 0f);
            Add<MusicSongIcon>(iconPrefab, "_clickable", iconPrefab.AddComponent<ComputerClickable>(), "_nameText", Child(iconPrefab, "Name", Vector3.zero).AddComponent<Text>(),
                "_highlight", Child(iconPrefab, "Highlight", Vector3.zero).AddComponent<Image>());
            GameObject bars = Child(music.gameObject, "Bars", Vector3.zero);
            // Sixteen bars, the count the first test checks before it reads their scales.
            for (int i = 0; i < 16; i++)
            {
                Child(bars, "Bar" + i, Vector3.zero);
            }
            Add<MusicProgram>(music.gameObject, "_songsGrid", UI("Songs", music.gameObject, -200f, 0f).AddComponent<GridLayoutGroup>(), "_songIconPrefab", iconPrefab,
                "_visualizerRoot", bars.transform, "_playButton", Clickable("Play", music.gameObject, 200f, -200f), "_stopButton", Clickable("Stop", music.gameObject, 300f, -200f));
            // Popup1 is listed before Popup2, the order the virus test expects them to appear; the
            // blue screen canvas starts inactive.
            Add<DesktopProgram>(desktop, "_popups", new List<ComputerWindow> { Window("Popup1", desktop, 100f, 100f), Window("Popup2", desktop, -100f, -100f) },
                "_iconsRoot", icons, "_musicIcon", musicIcon, "_blueScreenClip", JobScene.Clip("BlueScreen", 1f), "_blueScreenOfDeath", UI("BlueScreen", os, 0f, 0f, false).AddComponent<Canvas>());
            return os;
        }

        GameObject PartPrefab(WorldItemData data)
        {
            GameObject part = Item(data.name, Vector3.zero, data);
            part.AddComponent<AttachableItem>();
            return Prefab(part);
        }

        // The desk as its scene holds it: the tower with its power supply, USB port, two vital part slots and
        // fuse slot, the screen with its camera, the monitor and mouse, and the Brain module driving them.
        void Build()
        {
            // The tower starts inactive and is only activated after the module's fields are all
            // set.
            GameObject tower = Child(null, "Computer", new Vector3(20f, 1f, 0f), false);
            Child(tower, "PSU", Vector3.zero).AddComponent<PSUDevice>();
            port = Point(tower, "UsbPort", new Vector3(0.3f, 0f, 0f));
            Add<ThumbDriveArrayDevice>(Child(tower, "UsbBay", Vector3.zero), "_ports", new[] { port });
            // Computer() gives the tower a screen at Screen running this OS; the tower must
            // already hold its PSU and USB bay by then.
            computer = Computer(tower, Screen, OS());

            vitalPoints = new[] { Point(tower, "RamSlot", new Vector3(-0.3f, 0f, 0f)), Point(tower, "GpuSlot", new Vector3(-0.3f, 0.3f, 0f)) };
            fusePoint = Point(tower, "FuseSlot", new Vector3(0f, 0.3f, 0f));
            // Every slot gets its own fresh broken and working prefab, so the two slots share no
            // part instance.
            var slots = vitalPoints.Select(p => new BrainControlledModule_Computer.VitialComputerAttachPoints
                { attachPoint = p, brokenPart = PartPrefab(brokenData).GetComponent<AttachableItem>(), workingPart = PartPrefab(partData).GetComponent<AttachableItem>() }).ToArray();
            // Each slot's Glow renderer is the one the repair test expects to switch to
            // fixedMaterial once a working part sits in that slot.
            partRenderers = vitalPoints.Select(p => (Renderer)Child(p.gameObject, "Glow", Vector3.zero).AddComponent<MeshRenderer>()).ToArray();
            monitor = Child(tower, "Monitor", Vector3.zero).AddComponent<Animation>();
            // The rise raises the monitor's local y from 0 to 1 over one second, so a reveal is
            // still playing at 0.5 s and finished by 1.2 s.
            AnimationClip rise = new AnimationClip { name = "MonitorRise" };
            rise.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            monitor.clip = rise;
            // The mouse must already exist as a child named Mouse under the tower; otherwise Find
            // returns null and reading gameObject throws.
            GameObject mouseGo = tower.transform.Find("Mouse").gameObject;
            mouse = mouseGo.GetComponent<GrabbableItem>();
            // The mouse starts disabled; a finished reveal enables it and a conceal disables it
            // again.
            mouse.enabled = false;
            hidden = Child(tower, "DeskCover", Vector3.zero);
            fried = Child(tower, "Smoke", Vector3.zero).AddComponent<ParticleSystem>();
            door = Child(tower, "Door", Vector3.zero).AddComponent<Animator>();
            fixedMaterial = Mat("Fixed");
            // The brain object stays inactive until every field is set, so its components start up
            // with all their references in place.
            GameObject brain = Child(tower, "ComputerBrain", Vector3.zero, false);
            module = Add<BrainControlledModule_Computer>(brain, "_computer", computer, "_mouseGrabbable", mouse, "_monitorRootAnimation", monitor,
                "_mouseRootAnimator", mouseGo.AddComponent<Animator>(), "objectsToHideWhenConcealed", new[] { hidden },
                "_monitorRootAudio", monitor.gameObject.AddComponent<AudioSourceHelper>(), "_mouseRootAudio", mouseGo.AddComponent<AudioSourceHelper>(), "_towerAudio", tower.AddComponent<AudioSourceHelper>(),
                "_monitorRevealClip", JobScene.Clip("MonitorReveal", 1f), "_towerBootClip", JobScene.Clip("Boot", 1f), "_towerFriedClip", JobScene.Clip("Fried", 1f),
                "_towerFixedMaterial", fixedMaterial, "_fuseAttachablePoint", fusePoint, "_doorAnimator", door, "_friedParticles", new[] { fried },
                "_partsFriedParticles", vitalPoints.Select(p => Child(p.gameObject, "Sparks", Vector3.zero).AddComponent<ParticleSystem>()).ToArray(),
                "_partsFixedRenderers", partRenderers, "_friedSoundLoops", vitalPoints.Select(p => p.gameObject.AddComponent<AudioSourceHelper>()).ToArray(),
                "_invalidAttachableItems", new[] { brokenData }, "_vitialComputerAttachPoints", slots);
            // Tower first, then brain, then one frame so both have started before a test acts.
            tower.SetActive(true);
            brain.SetActive(true);
            EngineLoop.RunFrames(1);
        }

        GameObject ThumbDrive(params ThumbDriveAudioFile[] files)
        {
            // The drive appears beside the tower, within carrying distance of the USB port.
            GameObject go = Item("ThumbDrive", new Vector3(21f, 1f, 0.5f));
            go.AddComponent<AttachableItem>();
            Add<ThumbDriveController>(go, "_audioFiles", files);
            go.SetActive(true);
            return go;
        }

        GameObject Running(string name)
        {
            // Returns the first active object under the computer with that exact name, or null
            // when none is active, which is how tests tell whether a screen is showing.
            return computer.GetComponentsInChildren<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        [Fact]
        public void RevealingTheComputerBootsItAndTheDrivesSongsPlayOnItsSpeaker()
        {
            Build();
            // Carrying the drive to the port's position must plug it in before the reveal, so the
            // music app can list its two songs.
            Carry(rig, ThumbDrive(new ThumbDriveAudioFile { FileName = "Song A", AudioClip = songA }, new ThumbDriveAudioFile { FileName = "Song B", AudioClip = songB }), port.transform.position);
            Assert.True(port.IsOccupied);

            // At 0.5 s the monitor animation is still running; by 1.2 s the reveal has completed,
            // the mouse is usable and the desk cover is hidden.
            JobScene.EffectRun reveal = JobScene.RunEffect(module, "Reveal");
            EngineLoop.RunSeconds(0.5f);
            Assert.True(monitor.isPlaying);
            Assert.False(reveal.Completed);
            EngineLoop.RunSeconds(0.7f);
            Assert.True(reveal.Completed);
            Assert.True(mouse.enabled);
            Assert.False(hidden.activeSelf);
            // The reveal leaves the computer booting: the desktop is not up yet and appears within
            // the next 2.1 s.
            Assert.Null(Running("Desktop"));
            EngineLoop.RunSeconds(2.1f);

            ComputerClickable icon = Running("MusicIcon").GetComponent<ComputerClickable>();
            Click(computer, icon);
            EngineLoop.RunSeconds(0.3f);
            // Passing true finds Play even while it is inactive inside the music window.
            ComputerClickable play = Running("MusicWindow").GetComponent<MusicProgram>().GetComponentsInChildren<ComputerClickable>(true).First(c => c.name == "Play");
            // Play with no song selected leaves the speaker silent.
            Click(computer, play);
            Assert.False(computer.Audio.IsPlaying);

            // The assertions expect the first active song icon found to be Song B.
            Click(computer, Running("SongIcon(Clone)").GetComponent<ComputerClickable>());
            Click(computer, play);
            AudioSource source = computer.Audio.GetComponent<AudioSource>();
            Assert.Same(songB, source.clip);
            Assert.True(source.isPlaying);
            // Bars rise 0.3 s into playback; after another second the 1-second clip has ended,
            // every bar is back to zero height and Play is shown again.
            EngineLoop.RunSeconds(0.3f);
            Transform[] bars = Running("Bars").GetComponentsInChildren<Transform>().Skip(1).ToArray();
            Assert.Equal(16, bars.Length);
            Assert.Contains(bars, b => b.localScale.y > 0.01f);
            EngineLoop.RunSeconds(1f);
            Assert.False(source.isPlaying);
            Assert.All(bars, b => Assert.Equal(0f, b.localScale.y));
            Assert.True(play.gameObject.activeSelf);
        }
    
        [Fact]
        public void AnInfectedDesktopOpensItsPopupsThenShowsTheBlueScreenAndCrashes()
        {
            Build();
            // RevealImmediate skips the monitor animation; the infection flag is then set and a
            // reboot picks it up.
            JobScene.RunEffect(module, "RevealImmediate");
            EngineLoop.RunFrames(2);
            JobScene.EffectRun infect = JobScene.RunEffect(module, "SetInfected", true);
            JobScene.RunEffect(module, "Reboot");
            EngineLoop.RunFrames(2);
            Assert.True(infect.Completed);
            // The flag is saved in the hard drive's DesktopState, so it is still set right after
            // the reboot request.
            Assert.True(computer.HardDrive.LoadOrCreateData<DesktopProgramState>("DesktopState").IsInfected);
            // Once the desktop boots the virus starts, clears the saved flag and hides the icons.
            EngineLoop.RunSeconds(2.1f);

            Assert.Contains("COMPUTER_VIRUS_STARTED", events);
            Assert.False(computer.HardDrive.LoadOrCreateData<DesktopProgramState>("DesktopState").IsInfected);
            Assert.False(Running("Desktop").transform.Find("Icons").gameObject.activeSelf);
            // Popups open one at a time: only Popup1 at first, and Popup2 by one second later.
            Assert.NotNull(Running("Popup1"));
            Assert.Null(Running("Popup2"));
            EngineLoop.RunSeconds(1f);
            // Closing both popups brings up the blue screen with its clip on the computer's
            // speaker.
            Click(computer, Running("Popup1").transform.Find("Close"));
            Click(computer, Running("Popup2").transform.Find("Close"));
            EngineLoop.RunFrames(2);

            Assert.NotNull(Running("BlueScreen"));
            Assert.Equal("BlueScreen", computer.Audio.GetComponent<AudioSource>().clip.name);
            // The crash event comes about three seconds after the blue screen, and the desktop is
            // gone with it.
            Assert.DoesNotContain("COMPUTER_CRASHED", events);
            EngineLoop.RunSeconds(3.1f);
            Assert.Contains("COMPUTER_CRASHED", events);
            Assert.Null(Running("Desktop"));
        }

        [Fact]
        public void TheComputerIsRepairedOnlyOnceEveryVitalPartIsAWorkingOne()
        {
            Build();
            // Every vital slot starts holding a broken part.
            Assert.All(vitalPoints, p => Assert.Same(brokenData, p.AttachedItems[0].GetComponent<WorldItem>().Data));
            GameObject ram = Object.Instantiate(PartPrefab(partData), new Vector3(21f, 1f, 1f), Quaternion.identity);
            GameObject gpu = Object.Instantiate(PartPrefab(partData), new Vector3(21.5f, 1f, 1f), Quaternion.identity);

            // Pulling a broken part out empties its slot before the working one goes in.
            Carry(rig, vitalPoints[0].AttachedItems[0].gameObject, new Vector3(22f, 2f, 2f));
            Assert.False(vitalPoints[0].IsOccupied);
            Carry(rig, ram, vitalPoints[0].transform.position);
            // One working part turns its own slot's renderer to fixedMaterial, but the repair
            // event waits for the other slot.
            Assert.Same(fixedMaterial, partRenderers[0].sharedMaterial);
            Assert.DoesNotContain("COMPUTER_REPAIRED", events);

            Carry(rig, vitalPoints[1].AttachedItems[0].gameObject, new Vector3(22f, 2f, 2.5f));
            Carry(rig, gpu, vitalPoints[1].transform.position);
            Assert.Contains("COMPUTER_REPAIRED", events);
            // With both slots holding working parts the computer counts as repaired and locks both
            // parts in place.
            Assert.False(ram.GetComponent<PickupableItem>().enabled);
            Assert.False(gpu.GetComponent<PickupableItem>().enabled);

            // A broken part still fits the fuse slot, but because its data is listed as invalid
            // the door stays open; only a working part closes it.
            Carry(rig, Object.Instantiate(PartPrefab(brokenData), new Vector3(21f, 1f, 1.5f), Quaternion.identity), fusePoint.transform.position);
            Assert.True(fusePoint.IsOccupied);
            Assert.False(door.GetBool("close"));
            fusePoint.AttachedItems[0].Detach();
            Carry(rig, Object.Instantiate(PartPrefab(partData), new Vector3(21f, 1f, 1.5f), Quaternion.identity), fusePoint.transform.position);
            Assert.True(door.GetBool("close"));
        }

        [Fact]
        public void AFriedComputerSmokesAndStaysOffUntilUnfried()
        {
            Build();
            JobScene.RunEffect(module, "TurnOnImmediate");
            EngineLoop.RunFrames(2);
            // Fry shuts the computer down at once: smoke plays, the PSU reports fried and the
            // tower plays the fried clip.
            JobScene.EffectRun fry = JobScene.RunEffect(module, "Fry");
            EngineLoop.RunFrames(2);
            Assert.True(fry.Completed);
            Assert.True(fried.isPlaying);
            Assert.True(computer.GetDevice<PSUDevice>().IsFried);
            Assert.Null(Running("Desktop"));
            Assert.Equal("Fried", ((AudioSourceHelper)JobScene.Get(module, "_towerAudio")).Clip.name);

            // While fried, turning on does nothing, even after 2.5 s, longer than the 2.1 s boot
            // seen elsewhere.
            JobScene.RunEffect(module, "TurnOn");
            EngineLoop.RunSeconds(2.5f);
            Assert.Null(Running("Desktop"));

            // After Unfry the smoke stops and TurnOn boots the desktop.
            JobScene.RunEffect(module, "Unfry");
            JobScene.RunEffect(module, "TurnOn");
            EngineLoop.RunSeconds(2.5f);
            Assert.False(fried.isPlaying);
            Assert.NotNull(Running("Desktop"));
        }

        [Fact]
        public void ARevealWhileTheMonitorMovesWarnsAndCompletesAndConcealPutsItAway()
        {
            Build();
            List<string> warnings = JobScene.Logs(LogType.Warning);
            // Two frames into the first reveal the monitor is moving, so a second reveal logs a
            // warning and completes at once while the first keeps running until the rise and boot
            // are done.
            JobScene.EffectRun first = JobScene.RunEffect(module, "Reveal");
            EngineLoop.RunFrames(2);
            JobScene.EffectRun second = JobScene.RunEffect(module, "Reveal");
            EngineLoop.RunFrames(2);
            Assert.True(second.Completed);
            Assert.False(first.Completed);
            Assert.Contains("Computer is already in motion. Cannot initiate revealing sequence.", warnings);
            EngineLoop.RunSeconds(3.5f);
            Assert.True(first.Completed);
            Assert.NotNull(Running("Desktop"));

            // ConcealImmediate shuts the desktop, disables the mouse and shows the desk cover
            // again.
            JobScene.EffectRun conceal = JobScene.RunEffect(module, "ConcealImmediate");
            EngineLoop.RunFrames(2);
            Assert.True(conceal.Completed);
            Assert.Null(Running("Desktop"));
            Assert.False(mouse.enabled);
            Assert.True(hidden.activeSelf);
        }

        [Fact]
        public void AHandInTheScreenZoneTouchesTheScreen()
        {
            // This test needs none of Build(): a trigger box with a detection zone reports a touch
            // on the ComputerScreen item when the hand enters it.
            GameObject zone = Child(null, "ScreenZone", new Vector3(20f, 1.5f, -0.5f), false);
            zone.AddComponent<BoxCollider>().isTrigger = true;
            WorldItemData screen = JobScene.Asset<WorldItemData>("ComputerScreen");
            Add<ComputerNotAtTouchScreenDetection>(zone, "handDetector", zone.AddComponent<BodyPartDetectionZone>(), "screenData", screen);
            zone.SetActive(true);

            // Placing the hand at the zone's centre puts it inside the trigger; three frames let
            // the detection run.
            rig.Hands[0].transform.position = zone.transform.position;
            EngineLoop.RunFrames(3);

            Assert.Contains("ComputerScreen TOUCHED", events);
        }
    }
}
