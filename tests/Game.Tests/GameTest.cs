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
        }
    }
}
