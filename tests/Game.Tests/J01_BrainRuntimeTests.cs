/*
 * Builds brain data in code the way a designer's asset holds it, then checks how the brain runtime
 * plays it. The tests cover the order and timing of a node's effects, random nodes, an effect
 * waiting on a shared variable, extra brains started and stopped, effects aimed at another unique
 * object, and a module added twice. Each test activates an object, advances EngineLoop by frames
 * or seconds, and compares what DebugLog effects said or what errors were logged.
 */
using System;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Brain data as a designer's asset holds it, and the brain objects a scene would hold (J01-J05).
    internal static class Brains
    {
        /// <summary>
        /// Each argument becomes a BrainParameter, in order, typed by its runtime type. The checks
        /// run top to bottom, so the first match wins. Anything unmatched falls to the Object
        /// branch, where a value that is neither null nor a UnityEngine.Object makes the cast
        /// throw. The module is named by its full type name, the same text the duplicate-module
        /// error in the last test prints.
        /// </summary>
        public static BrainEffect Effect<TModule>(string function, params object[] args) where TModule : BrainControlledModule
        {
            BrainEffect effect = new BrainEffect();
            effect.EditorSetContextIsSelf(true);
            effect.EditorSetClassName(typeof(TModule).ToString());
            effect.EditorSetFunctionName(function);
            foreach (object arg in args)
            {
                BrainParameter p = new BrainParameter();
                // Enums are stored by their integer value through Convert.ToInt32, which is how
                // the fourth test passes the comparison type of WaitForBoolVariable.
                if (arg is bool b) { p.EditorSetType(BrainParameter.ObjectContainerTypes.Bool); p.EditorSetBoolData(b); }
                else if (arg is Enum e) { p.EditorSetType(BrainParameter.ObjectContainerTypes.Enum); p.EditorSetIntData(Convert.ToInt32(e)); }
                else if (arg is int i) { p.EditorSetType(BrainParameter.ObjectContainerTypes.Int); p.EditorSetIntData(i); }
                else if (arg is float f) { p.EditorSetType(BrainParameter.ObjectContainerTypes.Float); p.EditorSetFloatData(f); }
                else if (arg is string s) { p.EditorSetType(BrainParameter.ObjectContainerTypes.String); p.EditorSetStringData(s); }
                else if (arg is Vector3 v) { p.EditorSetType(BrainParameter.ObjectContainerTypes.Vector3); p.EditorSetVector3Data(v); }
                else if (arg is BrainCauseGroup g) { p.EditorSetType(BrainParameter.ObjectContainerTypes.CauseGroup); p.EditorSetCauseGroupData(g); }
                else if (arg is AudioClip[] clips) { p.EditorSetType(BrainParameter.ObjectContainerTypes.ArrayOfAudioClips); p.EditorSetArrayOfObjectsData(clips); }
                else { p.EditorSetType(BrainParameter.ObjectContainerTypes.Object); p.EditorSetObjectData((UnityEngine.Object)arg); }
                effect.Parameters.Add(p);
            }
            return effect;
        }

        public static BrainEffect Log(string msg)
        {
            return Effect<BrainControlledModule_Core>("DebugLog", msg);
        }

        public static BrainEffect Wait(float seconds)
        {
            // The same value goes in twice, so the first test can count on a 0.5 s wait still
            // running at 0.3 s and being over by 0.8 s.
            return Effect<BrainControlledModule_Core>("WaitForRandomAmountOfTime", seconds, seconds);
        }

        /// <summary>
        /// Sets the effect and returns it, so calls can be chained onto Log or Wait. nextNode is
        /// the id of the node to run once this effect completes, as node 1 after "bye" in the first
        /// test; effects that start no node keep -1.
        /// </summary>
        public static BrainEffect With(this BrainEffect effect, BrainEffect.EffectTimingModes mode, float delay = 0f, int nextNode = -1)
        {
            effect.EditorSetTimingMode(mode);
            effect.EditorSetDelayTime(delay);
            effect.EditorSetNodeIDToTriggerOnComplete(nextNode);
            return effect;
        }

        public static BrainNode Node(int id, params BrainEffect[] effects)
        {
            BrainNode node = new BrainNode(id);
            node.Effects.AddRange(effects);
            return node;
        }

        public static BrainData Data(string name, params BrainNode[] nodes)
        {
            BrainData data = ScriptableObject.CreateInstance<BrainData>();
            data.name = name;
            data.Nodes.AddRange(nodes);
            return data;
        }

        // A brain object as the scene holds it: its fields are set before it wakes.
        public static GameObject Object(string name, BrainData data, params Type[] modules)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            JobScene.Set(go.AddComponent<BrainControlledObjectInstance>(), "data", data);
            foreach (Type module in modules)
            {
                go.AddComponent(module);
            }
            return go;
        }

        // The messages of the brains' DebugLog effects, in order.
        public static List<string> Said()
        {
            List<string> said = new List<string>();
            // The handler is never removed. Only messages starting with "<b>" count. For a message
            // such as "<b>X</b>: hello" followed by a newline, +6 skips the six characters of
            // "</b>: " and the split keeps "hello". Without "</b>: ", IndexOf gives -1 and the
            // text is taken from index 5.
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (text.StartsWith("<b>"))
                {
                    said.Add(text.Substring(text.IndexOf("</b>: ") + 6).Split('\n')[0]);
                }
            };
            return said;
        }

        public static List<string> Logs(LogType type)
        {
            List<string> logs = new List<string>();
            // Keeps the full text of each message of the given type, so tests can compare error
            // messages exactly.
            Application.logMessageReceived += (text, stack, t) =>
            {
                if (t == type)
                {
                    logs.Add(text);
                }
            };
            return logs;
        }

        public static BrainEffectInstance Instance(BrainDataStatusController brain, int node, int effect)
        {
            return brain.GetNodeStatusByID(node).EffectStatusControllersList[effect];
        }
    }

    public class J01_BrainRuntimeTests : GameTest
    {
        /// <summary>
        /// Field initializers run before the GameTest constructor, so this handler is attached
        /// before EngineLoop.Reset, and each test gets a new, empty list.
        /// </summary>
        readonly List<string> said = Brains.Said();

        [Fact]
        public void StartNodeRunsItsEffectsInOrderThenTheLinkedNode()
        {
            BrainData data = Brains.Data("Intro",
                Brains.Node(0, Brains.Log("hello"), Brains.Wait(0.5f).With(BrainEffect.EffectTimingModes.AfterPrevious),
                    Brains.Log("bye").With(BrainEffect.EffectTimingModes.AfterPrevious, 0f, 1)),
                Brains.Node(1, Brains.Log("next node")));
            Brains.Object("Rick", data).SetActive(true);

            // At 0.3 s the 0.5 s wait is still running, so neither "bye" nor the node it links to
            // has run.
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(new[] { "hello" }, said);

            // By 0.8 s the wait is over, so "bye" follows, and then node 1, which "bye" links to.
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "hello", "bye", "next node" }, said);
        }

        [Fact]
        public void NormalEffectsStartTogetherAndWithPreviousStartsWithTheOneBefore()
        {
            BrainData data = Brains.Data("Parallel",
                Brains.Node(0, Brains.Wait(1f).With(BrainEffect.EffectTimingModes.Normal, 0f, 1), Brains.Log("with").With(BrainEffect.EffectTimingModes.WithPrevious, 0.4f),
                    Brains.Log("normal").With(BrainEffect.EffectTimingModes.Normal, 0.2f)),
                Brains.Node(1, Brains.Log("done")));
            Brains.Object("Rick", data).SetActive(true);

            // The wait and "normal" are both Normal, so both start at 0; "with" starts with the
            // wait, the effect before it, after its own 0.4 s delay. So at 0.3 s only "normal"
            // (0.2 s delay) has run, "with" has run by 0.5 s, and the 1 s wait has ended and
            // started node 1 by 1.1 s.
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(new[] { "normal" }, said);
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal(new[] { "normal", "with" }, said);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(new[] { "normal", "with", "done" }, said);
        }

        [Fact]
        public void RandomNodesRunOneEffectAndTheNonRepeatingOneNeverTheSameTwice()
        {
            BrainNode random = Brains.Node(0, Brains.Log("a"), Brains.Log("b"), Brains.Log("c"));
            random.EditorSetExecuteType(BrainNode.ExecuteTypes.OneRandomEffect);
            BrainNode nonRepeating = Brains.Node(1, Brains.Log("x"), Brains.Log("y"));
            nonRepeating.EditorSetExecuteType(BrainNode.ExecuteTypes.OneRandomEffectNonRepeating);
            BrainControlledObjectInstance brain = Brains.Object("Rick", Brains.Data("Random", random, nonRepeating)).GetComponent<BrainControlledObjectInstance>();
            brain.gameObject.SetActive(true);

            // Node 0 runs as the object wakes and logs exactly one of its three effects.
            EngineLoop.RunFrames(3);
            Assert.Single(said);
            Assert.Contains(said[0], new[] { "a", "b", "c" });

            said.Clear();
            // With two effects and no repeat allowed, eight runs of node 1 must alternate between
            // x and y.
            for (int i = 0; i < 8; i++)
            {
                brain.CurrentRuntimeStatusController.MainBrainStatus.ExecuteNodeByID(1);
                EngineLoop.RunFrames(1);
            }
            Assert.Equal(8, said.Count);
            for (int i = 1; i < said.Count; i++)
            {
                Assert.NotEqual(said[i - 1], said[i]);
            }
        }

        [Fact]
        public void SettingAVariableWakesTheEffectWaitingOnIt()
        {
            BrainData data = Brains.Data("Switch", Brains.Node(0,
                Brains.Effect<BrainControlledModule_Core>("WaitForBoolVariable", "TroyMachineSwitchActivated", BrainVariable.BrainVariableComparisonTypes.IsEqualTo, true),
                Brains.Log("switched").With(BrainEffect.EffectTimingModes.AfterPrevious)));
            Brains.Object("Troy", data).SetActive(true);
            EngineLoop.RunFrames(3);

            BrainManager.Instance.VariableListStatus.SetVariable("TroyMachineSwitchActivated", false);
            EngineLoop.RunFrames(3);
            Assert.Empty(said);

            BrainManager.Instance.VariableListStatus.SetVariable("TroyMachineSwitchActivated", true);
            EngineLoop.RunFrames(3);
            Assert.Equal(new[] { "switched" }, said);
        }

        [Fact]
        public void ExtraBrainsStartOnceAndStoppingOneDropsItsPendingEffects()
        {
            List<string> errors = Brains.Logs(LogType.Error);
            BrainControlledObjectInstance rick = Brains.Object("Rick", null).GetComponent<BrainControlledObjectInstance>();
            rick.gameObject.SetActive(true);
            BrainData extra = Brains.Data("Extra", Brains.Node(0, Brains.Log("now"), Brains.Log("later").With(BrainEffect.EffectTimingModes.Normal, 0.5f)));

            // The object has no data of its own, so the extra brain is the only one it runs. A
            // second start of the same data returns null and logs an error instead of running it
            // twice.
            Assert.NotNull(rick.CurrentRuntimeStatusController.StartRunningBrain(extra));
            Assert.Null(rick.CurrentRuntimeStatusController.StartRunningBrain(extra));
            Assert.Contains("Extra is already running within Rick", errors);
            EngineLoop.RunFrames(2);
            // Stopped after "now" ran but before the 0.5 s delay of "later" ended, so "later"
            // never runs and the brain's status is dropped.
            rick.CurrentRuntimeStatusController.StopRunningBrain(extra);
            EngineLoop.RunSeconds(1f);

            Assert.Equal(new[] { "now" }, said);
            Assert.Empty(rick.CurrentRuntimeStatusController.AllContainedBrainStatuses);
        }

        [Fact]
        public void EffectInTheContextOfAnotherUniqueObjectRunsOnThatObject()
        {
            UniqueObjectData mortyData = ScriptableObject.CreateInstance<UniqueObjectData>();
            GameObject morty = Brains.Object("Morty", null, typeof(BrainControlledModule_GameObject));
            JobScene.Set(morty.AddComponent<UniqueObject>(), "uniqueObjectData", mortyData);
            morty.SetActive(true);
            BrainEffect hide = Brains.Effect<BrainControlledModule_GameObject>("SetActiveSelf", false);
            // With the self context turned off, the effect is aimed through mortyData at the
            // object whose UniqueObject holds that data, and uses that object's GameObject module.
            hide.EditorSetContextIsSelf(false);
            hide.EditorSetContextObject(mortyData);
            Brains.Object("Rick", Brains.Data("Hide", Brains.Node(0, hide, Brains.Log("hidden").With(BrainEffect.EffectTimingModes.AfterPrevious)))).SetActive(true);

            EngineLoop.RunFrames(3);

            Assert.False(morty.activeSelf);
            Assert.Equal(new[] { "hidden" }, said);
        }

        [Fact]
        public void TheSameModuleTwiceOnAnObjectIsAnErrorAndRegisteredOnce()
        {
            List<string> errors = Brains.Logs(LogType.Error);
            BrainData data = Brains.Data("Twice", Brains.Node(0, Brains.Log("one"), Brains.Log("two").With(BrainEffect.EffectTimingModes.AfterPrevious)));
            GameObject rick = Brains.Object("Rick", data, typeof(BrainControlledModule_Core), typeof(BrainControlledModule_Core));

            rick.SetActive(true);
            EngineLoop.RunFrames(3);

            Assert.Equal(new[] { "The same module is used twice on Rick: LanlaLin.Brain.BrainControlledModule_Core" }, errors);
            Assert.Single(rick.GetComponent<BrainControlledObjectInstance>().RegisteredModuleEvents);
            Assert.Equal(new[] { "one", "two" }, said);
        }
    }
}
