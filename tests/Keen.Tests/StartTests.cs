/*
 * Starting map 1 is expected to build room 101 with the hero at (7,4), five lives, the intro
 * dialog, three doors and no enemies.
 */
using Keen.Example;
using Keen.Map;
using UnityEngine;
using Xunit;

namespace Keen.Tests
{
    public class StartTests
    {
        [Fact]
        public void StageSceneBuildsTheStartRoomFromTheMap()
        {
            Host host = TestGame.Start(1);

            Assert.Contains("map 1 room 101 | hero (7,4) | lives 5", host.Status());
            Assert.Contains("screen IntroDialog", host.Status());
            InteractionsManager im = InteractionsManager.instance;
            Assert.Equal(3, im.getDoors().Count);
            Assert.Empty(im.GetEnemies());
        }
    }
}
