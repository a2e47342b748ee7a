/*
 * Checks the main menu's DVD player. Four shelf slots each populate with a disc from a
 * DVDPrefabIniter, and the hand lays a disc on the tray. The Play and Eject buttons, TV texture
 * and text, credits and tutorial audio then respond. The constructor loads the three progression
 * stages that decide which slots show. BuildPlayer wires everything while it is inactive, then
 * runs two frames so the slots populate. A test that needs a stage other than the first sets it
 * before BuildPlayer and uses EngineLoop time to let the tray, audio and scene load finish.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.JobScene;
using static Game.Tests.Parts;

namespace Game.Tests
{
    // J44: the main menu's DVD player: discs on the shelf by stage, the tray, the TV, Play (tutorial first on stage 1), credits.
    public class J44_DVDMenuTests : GameTest
    {
        readonly PlayerHand hand;
        readonly List<string> errors;
        /// <summary>
        /// The current stage among these three decides which shelf slots show.
        /// </summary>
        readonly ProgressionStageData[] stages = new ProgressionStageData[3];
        DVDPlayerController player;
        EjectableAttachablePoint tray;
        PushableButton playButton, ejectButton;
        GameObject[] slots;
        /// <summary>
        /// Kept as fields so the tutorial test can ask whether these two clips are playing.
        /// </summary>
        AudioClip stinger = Clip("Stinger", 1f), tutorial2 = Clip("Tutorial2", 4f);

        public J44_DVDMenuTests()
        {
            hand = new PlayerHand(FirstScene.Create());
            errors = Logs(LogType.Error);
            for (int i = 0; i < 3; i++)
            {
                stages[i] = Resources.Load<ProgressionStageData>("Progression/Stages/Stage" + (i + 1));
            }
        }

        // A shelf slot 0.5 m apart from the next, holding the disc its DVDPrefabIniter spawns.
        static GameObject Slot(Transform prefabs, int index, ProgressionStageData stage, string label)
        {
            GameObject disc = Part(prefabs.gameObject, "DVD", Vector3.zero);
            disc.AddComponent<Rigidbody>().useGravity = false;
            disc.AddComponent<BoxCollider>().size = new Vector3(0.12f, 0.01f, 0.12f);
            disc.AddComponent<PickupableItem>();
            disc.AddComponent<AttachableItem>();
            DVDProgressionController dvd = disc.AddComponent<DVDProgressionController>();
            SetAll(dvd, "dvdRenderer", Screen(disc, "Label"), "myWorldItem", disc.AddComponent<WorldItem>());
            GameObject spawner = Part(prefabs.gameObject, "DVDSpawner" + index, Vector3.zero);
            // The spawner gives the disc its stage, its label and a TV texture named label +
            // "Screen". The first test recognises that name on the TV.
            SetAll(spawner.AddComponent<DVDPrefabIniter>(), "prefab", dvd, "progressionStage", stage, "progressionStageName", label,
                "TVTexture", new Texture2D(4, 4) { name = label + "Screen" }, "worldItemData", Asset<WorldItemData>(label + "Disc"));

            GameObject slot = Inactive("Slot" + index);
            // Slots run along x at -1, -0.5, 0 and 0.5 m.
            slot.transform.position = new Vector3(-1f + 0.5f * index, 1f, 1f);
            slot.AddComponent<SphereCollider>().isTrigger = true;
            slot.AddComponent<AttachablePoint>().prefabsToPopulateWith = new[] { spawner };
            return slot;
        }

        void BuildPlayer()
        {
            Transform prefabs = Inactive("Prefabs").transform;
            // The Credits disc uses the first stage, like Tutorial, so with the first stage
            // current both show and the middle two stay hidden.
            slots = new[]
            {
                Slot(prefabs, 0, stages[0], "Tutorial"), Slot(prefabs, 1, stages[1], "Season Two"), Slot(prefabs, 2, stages[2], "Finale"), Slot(prefabs, 3, stages[0], "Credits")
            };
            GameObject go = Inactive("DVDPlayer");
            go.transform.position = new Vector3(0f, 1f, 2f);
            ejectButton = Button(go, "Eject", new Vector3(0.3f, 0.2f, 0f));
            playButton = Button(go, "Play", new Vector3(-0.3f, 0.2f, 0f));
            GameObject trayObject = Part(go, "Tray", Vector3.zero);
            trayObject.AddComponent<BoxCollider>().isTrigger = true;
            tray = trayObject.AddComponent<EjectableAttachablePoint>();
            // The tray serves as both the ejectable and the attachable point, and its eject button
            // is the player's Eject.
            Set(tray, "ejectButton", ejectButton);
            GameObject credits = Part(go, "Credits", Vector3.zero);
            // Credits start inactive; the credits disc turns them on.
            credits.SetActive(false);
            CreditsController creditsController = credits.AddComponent<CreditsController>();
            SetAll(creditsController, "creditsRoll", Part(credits, "Roll", Vector3.zero).transform, "lorvevelAudioSource", credits.AddComponent<AudioSourceHelper>(),
                "creditsMusic", Clip("CreditsMusic", 30f));

            player = go.AddComponent<DVDPlayerController>();
            SetAll(player, "ejectableAttachpoint", tray, "attachablePoint", tray, "playButton", playButton, "ejectButton", ejectButton,
                "firstProgressionStage", stages[0], "tvRenderer", Screen(go, "TV"), "disks", slots,
                "TVText1", Part(go, "TVText1", Vector3.zero).AddComponent<TextMeshPro>(), "TVText2", Part(go, "TVText2", Vector3.zero).AddComponent<TextMeshPro>(),
                "PlayerText", Part(go, "PlayerText", Vector3.zero).AddComponent<TextMeshPro>(), "TVDefault", new Texture2D(4, 4) { name = "Default" },
                "TVLoadingScreen", new Texture2D(4, 4) { name = "Loading" }, "TVBouncer", Part(go, "Bouncer", Vector3.zero), "TVLoadBar", Part(go, "LoadBar", Vector3.zero),
                "creditsController", creditsController, "ViveFrebScreen", Part(go, "Vive", Vector3.zero), "OculusSteamVRFrebScreen", Part(go, "OculusSteamVR", Vector3.zero),
                "OculusSDKFrebScreen", Part(go, "OculusSDK", Vector3.zero), "buttonConfirmationScreen", Part(go, "Confirmed", Vector3.zero),
                "TVSound", Part(go, "TVSound", Vector3.zero).AddComponent<AudioSourceHelper>(), "TVSound2", Part(go, "TVSound2", Vector3.zero).AddComponent<AudioSourceHelper>(),
                "Tutorial1", new[] { Clip("Tutorial1", 2f) }, "Tutorial2", tutorial2, "musicLoop", Clip("MenuMusic", 10f), "musicStinger", stinger);
            // The hardware and confirmation screens start hidden; the tutorial test expects the
            // confirmation screen to appear later.
            foreach (string screen in new[] { "Vive", "OculusSteamVR", "OculusSDK", "Confirmed" })
            {
                go.transform.Find(screen).gameObject.SetActive(false);
            }
            go.SetActive(true);
            // Two frames let the slots populate with their discs.
            EngineLoop.RunFrames(2);
        }

        // The player takes the disc from its slot and lays it on the open tray, which carries it in.
        void Insert(int slot)
        {
            hand.Grab(slots[slot].transform.position);
            hand.MoveTo(tray.transform.position);
            hand.Release();
            // The 1.5 seconds let the tray carry the disc in.
            EngineLoop.RunSeconds(1.5f);
        }

        string Text(string name)
        {
            return player.transform.Find(name).GetComponent<TextMeshPro>().text;
        }

        [Fact]
        public void PlayingTheDiscOfAReachedStageSetsThatStageAndLoadsTheGarage()
        {
            // Setting the second stage before building shows its slot while the third stays
            // hidden.
            ProgressionManager.Instance.SetStage(stages[1]);
            BuildPlayer();
            Assert.True(slots[1].activeSelf);
            Assert.False(slots[2].activeSelf);
            Insert(1);
            // With the disc in, the player shows its label, and the TV shows "-Paused-" and the
            // disc's texture.
            Assert.Equal("Season Two", Text("PlayerText"));
            Assert.Equal("-Paused-", Text("TVText1"));
            Assert.Equal("Season TwoScreen", player.transform.Find("TV").GetComponent<Renderer>().material.mainTexture.name);

            hand.Press(playButton);
            // Play makes the eject button's body kinematic, locking it. After 3 seconds the garage
            // scene is loaded with stage index 1, stored as Stage2.
            Assert.True(ejectButton.GetComponent<Rigidbody>().isKinematic);
            EngineLoop.RunSeconds(3f);
            Assert.Equal("RicksGarage", SceneManager.GetActiveScene().name);
            Assert.Equal(1, ProgressionManager.Instance.CurrentProgressionIndex);
            Assert.Equal("Stage2", GlobalStorage.Instance.GameStateData.CurrentProgressionStageName);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheFirstStagesDiscRunsTheTutorialFirstAndPlayIsIgnoredWithoutADiscOrMeanwhile()
        {
            BuildPlayer();
            // Play with an empty tray is ignored; there is no scene change after 3 seconds.
            hand.Press(playButton);
            EngineLoop.RunSeconds(3f);
            Assert.NotEqual("RicksGarage", SceneManager.GetActiveScene().name);

            Insert(0);
            // With the first stage's disc, Play starts the tutorial instead of loading, and a
            // second press meanwhile is ignored.
            hand.Press(playButton);
            // No headset in this build: the tutorial names the hardware unsupported and shows no controller screen.
            Assert.Equal(new[] { "Unsupported hardware detected!" }, errors);
            Assert.Equal("PRESS IT!", Text("PlayerText"));
            Assert.False(player.transform.Find("Vive").gameObject.activeSelf);
            Assert.True(ejectButton.GetComponent<Rigidbody>().isKinematic);
            hand.Press(playButton);
            EngineLoop.RunSeconds(3f);
            Assert.NotEqual("RicksGarage", SceneManager.GetActiveScene().name);

            // Holding X for two frames shows the confirmation screen and starts the stinger, and
            // about 5.1 seconds later Tutorial2 is playing.
            Input.SetKey(KeyCode.X, true);
            EngineLoop.RunFrames(2);
            Input.SetKey(KeyCode.X, false);
            Assert.True(player.transform.Find("Confirmed").gameObject.activeSelf);
            Assert.True(IsPlaying(stinger));
            EngineLoop.RunSeconds(5.1f);
            Assert.True(IsPlaying(tutorial2));
            EngineLoop.RunSeconds(1f);
            // Only after the tutorial does Play load the garage at Stage1, and the
            // unsupported-hardware error is still the only one logged.
            hand.Press(playButton);
            EngineLoop.RunSeconds(5f);
            Assert.Equal("RicksGarage", SceneManager.GetActiveScene().name);
            Assert.Equal("Stage1", GlobalStorage.Instance.GameStateData.CurrentProgressionStageName);
            Assert.Single(errors);
        }

        [Fact]
        public void TheCreditsDiscRollsTheCreditsUntilItIsEjected()
        {
            BuildPlayer();
            // The credits disc activates the credits with their music, and two seconds later the
            // roll has moved up.
            Insert(3);
            CreditsController credits = player.GetComponentInChildren<CreditsController>(true);
            Assert.True(credits.gameObject.activeSelf);
            Assert.Equal("CreditsMusic", credits.GetComponent<AudioSourceHelper>().Clip.name);
            EngineLoop.RunSeconds(2f);
            Assert.True(credits.transform.Find("Roll").localPosition.y > 0f);

            // Ejecting turns the credits off and resets the player text and TV texture. Play with
            // the empty tray then stays in the menu.
            hand.Press(ejectButton);
            EngineLoop.RunSeconds(1f);
            Assert.False(credits.gameObject.activeSelf);
            Assert.Equal("INSERT DISC", Text("PlayerText"));
            Assert.Equal("Default", player.transform.Find("TV").GetComponent<Renderer>().material.mainTexture.name);
            hand.Press(playButton);
            EngineLoop.RunSeconds(3f);
            Assert.NotEqual("RicksGarage", SceneManager.GetActiveScene().name);
            Assert.Empty(errors);
        }

        [Fact]
        public void DiscsShowFromTheirStageOnOrAllWithControlAltA()
        {
            BuildPlayer();
            // With no stage set, only the Tutorial and Credits slots show.
            Assert.Equal(new[] { true, false, false, true }, System.Array.ConvertAll(slots, slot => slot.activeSelf));
            // Holding Control, Alt and A together for two frames reveals every slot.
            Input.SetKey(KeyCode.LeftControl, true);
            Input.SetKey(KeyCode.LeftAlt, true);
            Input.SetKey(KeyCode.A, true);
            EngineLoop.RunFrames(2);
            foreach (KeyCode key in new[] { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.A })
            {
                Input.SetKey(key, false);
            }
            Assert.Equal(new[] { true, true, true, true }, System.Array.ConvertAll(slots, slot => slot.activeSelf));
        }
    }
}
