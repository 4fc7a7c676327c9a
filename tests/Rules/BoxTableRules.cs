// BoxTable's rules on boxes built as PlaceBox builds them: pops, falls, drones, magnets, incubators,
// and the board checks. Pictures are rows top first (row 0, where boxes fall to, is last).
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using UnityEngine;
using Xunit;

namespace Tests.Rules
{
    public class BoxTableRules
    {
        [Theory]
        [InlineData("ggg", "...")]                              // across
        [InlineData("g/g/g", "././.")]                          // down
        [InlineData("gg./rrg", "gg./rrg")]                      // twos never pop
        [InlineData("gg.ggg.", "gg.....")]                      // RemoveNonconsecutiveIndexes: a pair before a run is dropped
        [InlineData("ggg.gg.", "....gg.")]                      // ... and a pair after it
        [InlineData("ggggrrr", ".......")]                      // a run of four, and two types in one row
        [InlineData("ggg/.g./.g.", ".../.../...")]              // a box in both runs pops once
        [InlineData("aaa", "aaa")]                              // asteroids never pop
        public void Pop_ClearsRunsOfThreeAcrossAndDown(string before, string after)
        {
            var table = Board.Of(before);
            var boxes = table.SelectMany(row => row).Where(go => go != null).ToList();

            Assert.Equal(before != after, table.Pop());
            Assert.Equal(after, Board.Show(table));

            Board.Run(1); // a popped box is destroyed by its own coroutine, the others stay
            var kept = table.SelectMany(row => row).ToList();
            Assert.All(boxes, go => Assert.Equal(kept.Contains(go), go != null));
            Assert.False(GameHelper.Singleton.Popping);
        }

        [Fact]
        public void APoppedBox_HidesItsChildrenOnce_BurstsForItsClip_ThenGoes()
        {
            Board.Clear();
            var box = Board.Place(BoxTypeEnum.Green, 0, 0);
            var crack = new GameObject("Crack");
            crack.transform.SetParent(box.transform);
            Player.Scene.Anim(box, ("BoxBurstAnimation", 0.5f, null));
            Engine.EndLoad();

            box.GetComponent<BoxController>().Destroy();
            Board.Run(1);
            Assert.False(crack.activeSelf);
            crack.SetActive(true);
            Board.Run(5);
            Assert.True(crack.activeSelf); // one burst: nothing hides the children again
            Assert.True(GameHelper.Singleton.Popping);
            Board.Run(10);
            Assert.True(box == null);
            Assert.False(GameHelper.Singleton.Popping);
        }

        [Theory]
        [InlineData("g/r/./.", "././g/r", false)]    // boxes fall as far as the gap goes
        [InlineData("aldm/....", "aldm/....", false)] // asteroids, police, drones and magnets stay
        [InlineData("g/a/.", "g/a/.", false)]        // a box resting on one stays too
        [InlineData("m/g/.", "m/g/.", false)]        // a magnet above holds a box
        [InlineData("gmg/...", "gmg/...", false)]    // and so does one beside it
        [InlineData("g./.m/..", "../gm/..", false)]  // a box falling past a magnet sticks to it
        [InlineData("a/./d", "a/d/.", false)]        // drones rise
        [InlineData("./d/m", "./d/m", false)]        // a magnet below holds a drone
        [InlineData("../dm/..", "../dm/..", false)]  // and so does one beside it
        [InlineData("./d", "d/.", true)]             // a drone rising into the top row flies away
        public void FillInEmptySpace_DropsBoxesAndRaisesDrones(string before, string after, bool flewAway)
        {
            var table = Board.Of(before);

            Assert.Equal(before != after, table.FillInEmptySpace(new List<GameObject>()));
            Assert.Equal(after, Board.Show(table));
            Assert.Equal(flewAway, GameHelper.Singleton.BoxFlewAway);
        }

        [Fact]
        public void FallsGlideCellByCell_AndAFlyingDroneLeavesTheBoard()
        {
            var table = Board.Of("g./../.d");
            GameObject green = table[2][0], drone = table[0][1];

            table.FillInEmptySpace(new List<GameObject>());
            Assert.True(GameHelper.Singleton.InTransfer);
            Board.Run(60);

            Assert.Equal(".d/../g.", Board.Show(table));
            Assert.Equal(0f, green.transform.position.y, 3); // two cells down, onto row 0
            Assert.Equal(7f, drone.transform.position.y, 3); // one cell up, then six past the top row
            Assert.False(GameHelper.Singleton.InTransfer);
        }

        [Fact]
        public void Incubator_CracksOnFirstFall_BreaksOnSecond()
        {
            var table = Board.Of("i/./g");
            var incubator = table[2][0].GetComponent<BoxController>();

            table.FillInEmptySpace(new List<GameObject>());
            Assert.Equal("./i/g", Board.Show(table));
            Assert.True(incubator.isCracked);
            Assert.False(incubator.isBroken);

            table[0][0] = null; // the box below it pops
            table.FillInEmptySpace(new List<GameObject>());
            Assert.Equal("././i", Board.Show(table));
            Assert.True(incubator.isBroken);
        }

        [Theory]
        [InlineData("...", true, true)]
        [InlineData("ggg/ddd/lll/iii", true, false)] // three or more of a type, but boxes remain
        [InlineData("gg.", false, false)]            // two of a type can never be cleared
        [InlineData("gggr", false, false)]           // nor one
        [InlineData("amxc", true, true)]             // asteroids, magnets, bombs and clones: any number, and they may remain
        public void IsValid_AndIsCleared(string board, bool valid, bool cleared)
        {
            var table = Board.Of(board);
            Assert.Equal(valid, table.IsValid());
            Assert.Equal(cleared, table.IsCleared());
        }
    }
}
