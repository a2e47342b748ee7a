using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine is one static world, so tests run one at a time, each from an empty world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class GameTest
    {
        protected GameTest()
        {
            EngineLoop.Reset();
            // Each test saves into a PlayerPrefs file of its own.
            Environment.SetEnvironmentVariable("GAME_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".txt"));
        }
    }
}
