// A puzzle saved in the game's short XML and read back; the purchase record's salted hash.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts;
using Xunit;

namespace Tests.Rules
{
    public class SaveAndHashRules
    {
        // XmlSerializerWrapper is internal to the game's assembly; the game saves through it.
        static string Save(Game game) => (string)typeof(Game).Assembly.GetType("Assets.Scripts.XmlSerializerWrapper")
            .GetMethods().Single(m => m.Name == "SerializeToXml" && m.GetParameters().Length == 1)
            .MakeGenericMethod(typeof(Game)).Invoke(null, new object[] { game });

        [Fact]
        public void Game_SavedAndReadBack_IsEqual_WithShortXmlNames()
        {
            var game = new Game { BackgroundIndex = 2, Description1 = "one", Description2 = "two", TutorialType = BoxTypeEnum.Red, NextTutorialName = "02_Asteroid" };
            var move = new GameMove { Move = 3 };
            move.GameBoxes.Add(new Box { Type = BoxTypeEnum.Green, Row = 1, Column = 2, IsCracked = 1, MoveArrow = Arrow.arrow_left });
            move.TeleportationBoxes.Add(new Box { Type = BoxTypeEnum.Teleportation, Row = 4, Column = 5 });
            game.GameMoves.Add(move);
            game.GameMoves.Add(new GameMove { Move = 2 });

            string xml = Save(game);
            // Each fragment pairs a property with its short XML name. For example, Description1
            // "one" is written as d1="one" and BoxTypeEnum.Red as t="r". The teleportation box,
            // whose IsCracked and MoveArrow were not set, is written with cr="0" and a="n".
            foreach (var name in new[] { "<g ", "d1=\"one\"", "d2=\"two\"", "t=\"r\"", "n=\"02_Asteroid\"", "bg=\"2\"", "<gml>", "<gm m=\"3\">",
                                         "<gb>", "<b t=\"gn\" cr=\"1\" r=\"1\" c=\"2\" a=\"l\" />", "<tb>", "<b t=\"t\" cr=\"0\" r=\"4\" c=\"5\" a=\"n\" />" })
                Assert.Contains(name, xml);

            // Game.GetGame reads the XML back. The equality check then relies on Game's own
            // equality, which the last step shows takes box positions into account.
            var back = Game.GetGame(xml);
            Assert.Equal(game, back);
            Assert.Equal(("one", "two", BoxTypeEnum.Red, "02_Asteroid", Arrow.arrow_left),
                (back.Description1, back.Description2, back.TutorialType, back.NextTutorialName, back.GameMoves[0].GameBoxes[0].MoveArrow));

            // Changing one box's row on the copy is enough to make the two games unequal.
            back.GameMoves[0].GameBoxes[0].Row = 0; // a moved box makes another game
            Assert.NotEqual(game, back);
        }

        [Fact]
        public void Hash_IsSaltThenSha256OfSaltAndInput_NewSaltEachCall()
        {
            var pandora = PandoraSS.PandoraSS.GetInstance();
            // Hashing the same input twice must give two different strings, since each result
            // carries its own salt.
            string first = pandora.Hash("purchase"), second = pandora.Hash("purchase");

            foreach (var hash in new[] { first, second })
            {
                // The result is 128 lowercase hex characters: a 64-character salt followed by the
                // 64-character hex of a SHA-256 digest.
                Assert.Matches("^[0-9a-f]{128}$", hash);
                string salt = hash.Substring(0, 64);
                // The digest is taken over the UTF-8 bytes of the salt's hex text followed by the
                // input, that is, salt + "purchase".
                Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(salt + "purchase"))), hash.Substring(64));
            }
            Assert.NotEqual(first, second);
        }
    }
}
