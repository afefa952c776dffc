using System.Linq;
using Elrivia.AdminHammer;
using Jotunn.Managers;
using StandIn;
using UnityEngine;
using Xunit;

namespace AdminHammer.Tests
{
    public class HammerTests : Game
    {
        [Fact]
        public void LoadingPutsTheHammerIntoTheGameAndRegistersTheCommand()
        {
            Start();

            var hammer = ObjectDB.instance.GetItemPrefab("Elrivia_AdminHammer");
            Assert.NotNull(hammer);
            Assert.Same(hammer, ZNetScene.instance.GetPrefab("Elrivia_AdminHammer"));
            Assert.Single(CommandManager.Instance.CustomCommands, c => c.Name == "adminhammer");
        }
    }
}
