/*
 * Drives the trader conversation through typed input and checks the full-screen dialogue view, its
 * option buttons, the Yarn variables saved to world.json and the YarnUtils helpers. Visited takes
 * a fresh or reused data folder from the menu to a started conversation, and the tests read the
 * look that Game.Run returns.
 */
using System.IO;
using System.Linq;
using alrilix.core;
using alrilix.game;
using alrilix.ui;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dacha.Tests
{
    public class DialogueTests
    {
        /// <summary>
        /// Owner id for the YarnUtils inventory calls; the test expects it to start with one
        /// seed-carrot, while the id "nobody" holds nothing.
        /// </summary>
        private const string Hero = "a39ec9fe6637dc046b8a87e795dffbd4";

        private static Game Visited(string dataPath = null)
        {
            var game = new Game(dataPath);
            // Selects slot 1, aims at the trader and holds the left button for 0.4 seconds, which
            // the tests take as enough to open the dialogue.
            game.Run("click single", "wait 1", "key Digit1", "aim trader", "hold left", "wait 0.4", "release left", "wait 0.1");
            return game;
        }

        /// <summary>
        /// The tests treat this Canvas being enabled as the dialogue view being open.
        /// </summary>
        private static Canvas View => FullScreenDialogueView.instance.GetComponent<Canvas>();

        [Fact]
        public void VisitTypesEachLineAClickHurriesItTheNextGoesOnAndTheEndClosesTheView()
        {
            using var game = Visited();
            Assert.True(View.enabled);
            // Run with no lines only reads the look, so right after the visit the speaker and
            // portrait show while the first line is still being typed.
            string look = game.Run();
            Assert.Contains("text speaker: Trader", look);
            Assert.Contains("portrait: trader-portrait at left", look);
            Assert.DoesNotContain("text text: Hello, neighbour! Welcome to the dacha.", look);

            // A click on the dialogue finishes the typing at once; carriage returns are dropped so
            // the trailing newline matches whether the look uses \r\n or \n.
            Assert.Contains("text text: Hello, neighbour! Welcome to the dacha.\n", game.Run("click dialogue").Replace("\r", ""));
            // The next click moves to the next line, and 0.02 seconds later only its start is
            // typed, so the pattern accepts a lone "L" at the end or "Le".
            Assert.Matches("text text: L(e|$)", game.Run("click dialogue", "wait 0.02"));

            // Eight seconds is taken as enough to type the remaining lines; picking an option and
            // waiting again runs the dialogue to its end.
            game.Run("wait 8", "click Tell me about the garden.", "wait 8");
            Assert.False(View.enabled);
        }

        [Fact]
        public void OptionsBecomeButtonsAndAClickRunsItsBranch()
        {
            using var game = Visited();
            string look = game.Run("wait 8");
            var options = FullScreenDialogueView.instance.GetComponentInChildren<LayoutGroup>().transform;
            Assert.Equal(2, options.childCount);
            Assert.Contains("option(Clone)[Tell me about the garden.] option(Clone)[Give me some seeds.]", look);

            // The dialogue click hurries the branch's line so its full text can be matched, and
            // the option clones must be gone from the look and the layout.
            look = game.Run("click Tell me about the garden.", "wait 0.1", "click dialogue");
            Assert.Contains("Dig with the shovel, level with the rake, mow with the sickle.", look);
            Assert.DoesNotContain("option(Clone)", look);
            Assert.Equal(0, options.childCount);
        }

        [Fact]
        public void SetVariablesAreSavedKeptOverARestartAndHideTheBubble()
        {
            string data;
            using (var game = Visited())
            {
                data = game.DataPath;
                Assert.Contains("text bubble-text: !", game.Run());
                // Choosing the seeds branch sets $met_trader, hides the bubble and writes the
                // variable into world.json.
                string look = game.Run("wait 8", "click Give me some seeds.", "wait 3");
                Assert.True(VariableStorage.instance.TryGetValue("$met_trader", out bool met) && met);
                Assert.DoesNotContain("bubble-text", look);
                Assert.Contains("\"$met_trader\":true", File.ReadAllText(Path.Combine(data, "world.json")));
            }
            // A second Game on the same folder acts as a restart: the variable is loaded back and
            // the bubble stays hidden.
            using var again = new Game(data);
            string after = again.Run("click single", "wait 1");
            Assert.True(VariableStorage.instance.TryGetValue("$met_trader", out bool kept) && kept);
            Assert.DoesNotContain("bubble-text", after);
            object seen = null;
            // SetValue is expected to call the subscriber before it returns, with the boxed value
            // 3f.
            VariableStorage.instance.Subscribe("$gold", value => seen = value);
            VariableStorage.instance.SetValue("$gold", 3f);
            Assert.Equal(3f, seen);
        }

        [Fact]
        public void YarnFunctionsAndCommandsActOnTheHerosInventory()
        {
            using var game = new Game();
            game.Run("click single", "wait 1");
            // Both 1 and 6 must appear in 200 rolls, so the range includes both ends.
            var rolls = Enumerable.Range(0, 200).Select(_ => YarnUtils.DiceRoll(6)).ToList();
            Assert.Equal(1, rolls.Min());
            Assert.Equal(6, rolls.Max());

            Assert.True(YarnUtils.HasItem(Hero, "seed-carrot"));
            Assert.False(YarnUtils.HasItem(Hero, "carrot"));
            Assert.False(YarnUtils.HasItem("nobody", "seed-carrot"));
            Assert.True(YarnUtils.HasItems(Hero, "seed-carrot", 1));
            Assert.False(YarnUtils.HasItems(Hero, "seed-carrot", 3));

            // Two more seeds bring the count to 3, and the new carrot takes the next free hotbar
            // slot, 3.
            YarnUtils.AddItem(Hero, "seed-carrot", 2);
            YarnUtils.AddItem(Hero, "carrot", 1);
            Assert.True(YarnUtils.HasItems(Hero, "seed-carrot", 3));
            Assert.True(YarnUtils.HasItem(Hero, "carrot"));
            Assert.Contains("hotbar: [1 hand] [2 seed-carrot*] [3 carrot]", game.Run());
            // After the reset the next 200 rolls must differ from the first, so the reset does not
            // replay a fixed sequence.
            Engine.Reset();
            Assert.NotEqual(rolls, Enumerable.Range(0, 200).Select(_ => YarnUtils.DiceRoll(6)).ToList());
        }
    }
}
