/*
 * Checks that GrowHand scales its object along the given curve over the given time and then
 * removes its own component.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HandGrowthControllerTests : GameTest
    {
        [Fact]
        public void GrowHandScalesAlongTheCurveThenRemovesItself()
        {
            GameObject hand = new GameObject("Hand");
            HandGrowthController growth = hand.AddComponent<HandGrowthController>();

            // The linear curve gives scale 2 halfway through and 3 at the end, which the two
            // ranges check.
            growth.GrowHand(AnimationCurve.Linear(0f, 1f, 1f, 3f), 1f);
            EngineLoop.RunFrames(30);

            Assert.InRange(hand.transform.localScale.x, 1.9f, 2.1f);
            Assert.True(growth);

            EngineLoop.RunFrames(40);

            Assert.InRange(hand.transform.localScale.x, 2.9f, 3.01f);
            Assert.False(growth);
            Assert.Null(hand.GetComponent<HandGrowthController>());
        }
    }
}
