/*
 * Drives the whiteboard brain module and the freeplay stats board through the engine loop, then
 * checks the board sprites, the arm animator, the audio and the saved game state. Build wires two
 * sprite renderers, a spawner for the arm prefab, the controller and its module onto one inactive
 * object, and switches it on only when every field is set. The tests then send sprite
 * replacements, step frames or seconds, and read the swipe shader values to follow each wipe. The
 * last test builds a stats text from stored save values and updates it as the save changes.
 */
using System.Collections.Generic;
using LanlaLin;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J55_WhiteboardTests : GameTest
    {
        /// <summary>
        /// The arm's extend sound; the tests check that it is playing to tell that the arm was sent
        /// out.
        /// </summary>
        readonly AudioClip armSound = JobScene.Clip("ArmExtend", 1f);
        readonly Sprite vive = new Sprite { name = "Vive" }, touch = new Sprite { name = "Touch" };
        /// <summary>
        /// Filled by Build in slot order. Successive replacements are checked to move between these
        /// two renderers.
        /// </summary>
        SpriteRenderer[] board;
        WhiteboardController whiteboard;
        BrainControlledModule_Whiteboard module;

        public J55_WhiteboardTests()
        {
            FirstScene.Create();
        }

        // The board as its scene holds it: two sprite renderers with the swipe material, and a spawner, waking first, that puts the arm prefab
        // (animator, 0.5 s extend and 1 s sweep clips) beside it on waking.
        void Build()
        {
            GameObject arm = JobScene.Prefab("WhiteboardArm");
            WhiteboardArmController armController = arm.AddComponent<WhiteboardArmController>();
            JobScene.Set(armController, "animator", arm.AddComponent<Animator>());
            JobScene.Set(armController, "extendClip", JobScene.Anim("Extend", 0.5f));
            JobScene.Set(armController, "sweepClip", JobScene.Anim("Sweep", 1f));
            Transform animTransform = new GameObject("ArmAnim").transform;
            animTransform.SetParent(arm.transform, false);
            animTransform.localPosition = new Vector3(0f, 0f, -0.5f);
            JobScene.Set(armController, "whiteboardArmAnimTransform", animTransform);
            JobScene.Set(armController, "armExtendClip", armSound);

            // The object stays inactive until all fields below are set, so the components wake
            // with their references already in place.
            GameObject go = JobScene.Inactive("Whiteboard");
            GameObjectPrefabSpawner spawner = go.AddComponent<GameObjectPrefabSpawner>();
            JobScene.Set(spawner, "prefab", arm);
            board = new[] { JobScene.Child<SpriteRenderer>(go, "Sprite0"), JobScene.Child<SpriteRenderer>(go, "Sprite1") };
            foreach (SpriteRenderer r in board)
            {
                r.sharedMaterial = JobScene.Mat();
            }
            whiteboard = go.AddComponent<WhiteboardController>();
            JobScene.Set(whiteboard, "boardSprites", board);
            JobScene.Set(whiteboard, "whiteboardArmPrefabSpawner", spawner);
            module = go.AddComponent<BrainControlledModule_Whiteboard>();
            JobScene.Set(module, "whiteboardController", whiteboard);
            go.SetActive(true);
        }

        /// <summary>
        /// In Unity, reading material rather than sharedMaterial gives the renderer its own
        /// instance, so each renderer's swipe progress is read on its own.
        /// </summary>
        static float Ratio(SpriteRenderer r)
        {
            return r.material.GetFloat("_SwipeRatio");
        }

        [Fact]
        public void ReplacingTheSpriteSweepsTheArmWipingTheOldSpriteOffAndTheNewOneOn()
        {
            Build();
            JobScene.EffectRun run = JobScene.RunEffect(module, "ReplaceSpriteOnBoard", vive);
            // After three frames the arm is extending and the first sprite is on the first
            // renderer, but the sweep is still running, so the run is not yet complete.
            EngineLoop.RunFrames(3);
            Assert.True(((Animator)JobScene.Get(whiteboard.whiteboardArmController, "animator")).GetBool("ExtendArm"));
            Assert.True(JobScene.IsPlaying(armSound));
            Assert.Equal(vive, board[0].sprite);
            Assert.True(board[0].gameObject.activeSelf);
            // The first wipe sets this renderer's direction to 3. When a second sprite arrives,
            // the same renderer's direction becomes 2 while the new sprite goes to the other
            // renderer.
            Assert.Equal(3f, board[0].material.GetFloat("_SwipeDirection"));
            Assert.False(run.Completed);
            // 1.1 s covers the 1 s sweep clip set in Build, so the effect completes and the swipe
            // ratio reaches 1.
            EngineLoop.RunSeconds(1.1f);
            Assert.True(run.Completed);
            Assert.Equal(1f, Ratio(board[0]));

            // The clear and add effects return true straight away, but the replace effect returns
            // false here because its sweep still has to run.
            Assert.False(JobScene.RunEffectNow(module, "ReplaceSpriteOnBoard", touch));
            Assert.Equal(touch, board[1].sprite);
            Assert.Equal(2f, board[0].material.GetFloat("_SwipeDirection"));
            EngineLoop.RunSeconds(1.1f);
            // After the second sweep, the old renderer is hidden and its sprite is cleared, so
            // only the second renderer is shown.
            Assert.False(board[0].gameObject.activeSelf);
            Assert.Null(board[0].sprite);
            Assert.True(board[1].gameObject.activeSelf);
        }

        [Fact]
        public void ASpriteSentDuringARenderIsQueuedAndDrawnAfterIt()
        {
            Build();
            // Started straight on the controller, without the module, so that two requests can
            // overlap.
            whiteboard.StartCoroutine(whiteboard.ReplaceSprite(vive));
            EngineLoop.RunFrames(2);
            // Sent two frames into the first render. It has to wait, so the second renderer stays
            // empty until the first sweep ends.
            whiteboard.StartCoroutine(whiteboard.ReplaceSprite(touch));
            EngineLoop.RunFrames(2);
            Assert.Equal(vive, board[0].sprite);
            Assert.Null(board[1].sprite);
            EngineLoop.RunSeconds(1.1f);
            Assert.Equal(touch, board[1].sprite);
            EngineLoop.RunSeconds(1.1f);
            Assert.False(board[0].gameObject.activeSelf);

            // Clearing completes within the call, and it hides and empties the renderer that was
            // showing.
            Assert.True(JobScene.RunEffectNow(module, "ClearBoard"));
            Assert.False(board[1].gameObject.activeSelf);
            Assert.Null(board[1].sprite);
        }

        [Fact]
        public void WithoutARiftTheViveSpriteIsDrawnAndTheDeprecatedAddCallsOnlyLogAnError()
        {
            Build();
            // Of the two sprites given to the platform-dependent effect, the first one is drawn on
            // the rig that FirstScene.Create built.
            JobScene.RunEffect(module, "ReplaceSpriteOnBoardPlatformDependent", vive, touch);
            EngineLoop.RunFrames(3);
            Assert.Equal(vive, board[0].sprite);
            // 2.5 s lets that replace finish, so the add calls below run on an idle board.
            EngineLoop.RunSeconds(2.5f);

            // The list is taken before the calls and checked after them, so it gathers the errors
            // logged from this point on.
            List<string> errors = JobScene.Logs(LogType.Error);
            Assert.True(JobScene.RunEffectNow(module, "AddSpriteToBoard", touch));
            Assert.True(JobScene.RunEffectNow(module, "AddSpriteToBoardPlatformDependent"));
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.Equal("Add Sprite to white board is depricated. Please use replace sprite instead.", e));
            // Neither add call changes what the board shows.
            Assert.Equal(vive, board[0].sprite);
        }

        [Fact]
        public void TheStatsBoardShowsTheSaveAndMovesJerryOnlyForward()
        {
            // The found count is measured against this list of two cassettes.
            CassetteData a = JobScene.Asset<CassetteData>("A"), b = JobScene.Asset<CassetteData>("B");
            a.cassetteName = "A";
            b.cassetteName = "B";
            GameStateData state = GlobalStorage.Instance.GameStateData;
            state.SetCassettesFound("A");
            state.SetShootoutHighScore(12);
            state.SetYearsInTroy(100000000);
            GameObject go = JobScene.Inactive("StatsBoard");
            TextMeshPro text = go.AddComponent<TextMeshPro>();
            // The stats component fills placeholders 0 to 4 when it wakes. The expected strings
            // show the found count, the high score, a third value, the Jerry status and the years
            // text.
            text.text = "{0}|{1}|{2}|{3}|{4}";
            FreeplayWhiteboardText stats = go.AddComponent<FreeplayWhiteboardText>();
            JobScene.Set(stats, "allCassetteData", new List<CassetteData> { a, b });
            JobScene.Set(stats, "statusText", text);
            BrainControlledModule_FreeplayWhiteboardText module = go.AddComponent<BrainControlledModule_FreeplayWhiteboardText>();
            JobScene.Set(module, "freeplayWhiteboardText", stats);
            go.SetActive(true);
            EngineLoop.RunFrames(1);
            // A years value of 100000000 is shown as Timeless, and no status has been set yet, so
            // the fourth slot reads Missing.
            Assert.Equal("1 of 2|12|0|Missing|Timeless", text.text);

            // Setting complete changes the status text to In trouble and stores the enum value in
            // the save.
            Assert.True(JobScene.RunEffectNow(module, "JerryStatusUpdate", FreeplayWhiteboardText.JerryEnum.complete));
            Assert.Equal("1 of 2|12|0|In trouble|Timeless", text.text);
            Assert.Equal((int)FreeplayWhiteboardText.JerryEnum.complete, state.JerryState);
            // Setting found afterwards leaves the text unchanged, so the status only moves
            // forward.
            Assert.True(JobScene.RunEffectNow(module, "JerryStatusUpdate", FreeplayWhiteboardText.JerryEnum.found));
            Assert.Equal("1 of 2|12|0|In trouble|Timeless", text.text);

            // Playing the second tape adds it to the saved list, which gives 2 of 2, and sets an
            // achievement key to 1 now that all cassettes are found.
            stats.TapePlayed(b);
            Assert.Equal("2 of 2|12|0|In trouble|Timeless", text.text);
            Assert.Equal("A|B", state.CassettesFound);
            Assert.Equal(1, PlayerPrefs.GetInt("RickAndMortySimAchievement-7"));
        }
    }
}
