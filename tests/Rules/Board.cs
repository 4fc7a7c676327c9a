// Builds a BoxTable from a picture, one letter a box, rows top first and separated by '/', each box a
// GameObject carrying BoxController (with a SpriteRenderer) as GameBaseController.PlaceBox makes it.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using UnityEngine;
using Xunit;

namespace Tests.Rules
{
    static class Board
    {
        static readonly Dictionary<char, BoxTypeEnum> Types = new Dictionary<char, BoxTypeEnum>
        {
            ['g'] = BoxTypeEnum.Green, ['r'] = BoxTypeEnum.Red, ['y'] = BoxTypeEnum.Yellow, ['a'] = BoxTypeEnum.Asteroid,
            ['m'] = BoxTypeEnum.Magnet, ['l'] = BoxTypeEnum.Police, ['d'] = BoxTypeEnum.Drone, ['x'] = BoxTypeEnum.Bomb,
            ['c'] = BoxTypeEnum.Clone, ['i'] = BoxTypeEnum.Incubator,
        };

        /// <summary>Clears the scene and sets the grid state the table reads; lifecycle is held back until EndLoad.</summary>
        public static void Clear()
        {
            Engine.BeginLoad();
            var gh = GameHelper.Singleton;
            gh.CellWidth = 1; gh.BoxScale = 1;
            gh.BoxFlewAway = gh.GlassBoxBroke = gh.InTransfer = gh.Popping = gh.Cloning = gh.MsgBox = gh.MainPanelExpanded = false;
            new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        }

        /// <summary>A game box in its cell (a teleporter behind the boxes).</summary>
        public static GameObject Place(BoxTypeEnum type, int row, int column, bool cracked = false)
        {
            var go = new GameObject($"{type} {row + 1}x{column + 1}");
            go.SetActive(false); // Awake once the type is set
            go.transform.position = new Vector3(column, row, type == BoxTypeEnum.Teleportation ? 1 : 0);
            go.AddComponent<SpriteRenderer>();
            var box = go.AddComponent<BoxController>();
            box.Type = type; box.isGameBox = true; box.isCracked = cracked;
            box.SetCoordinates(row, column);
            go.SetActive(true);
            return go;
        }

        /// <summary>Clears the scene, places the boxes, then runs lifecycle.</summary>
        public static BoxTable Of(string picture)
        {
            Clear();
            string[] lines = picture.Split('/').Reverse().ToArray();
            var table = new BoxTable(lines.Length, lines[0].Length);
            for (int row = 0; row < lines.Length; row++)
                for (int column = 0; column < lines[row].Length; column++)
                    if (lines[row][column] != '.') table[row][column] = Place(Types[lines[row][column]], row, column);
            Engine.EndLoad();
            Assert.Empty(Engine.Errors);
            return table;
        }

        /// <summary>The table as a picture; every box must carry the coordinates of its cell.</summary>
        public static string Show(BoxTable table) => string.Join("/", table.Select((list, row) => string.Concat(list.Select((go, column) =>
        {
            if (go == null) return '.';
            var box = go.GetComponent<BoxController>();
            Assert.Equal((row, column), (box.Row, box.Column));
            return Types.First(t => t.Value == box.Type).Key;
        }))).Reverse());

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Engine.Step();
            Assert.Empty(Engine.Errors); // the engine logs a script's exception and goes on
        }
    }
}
