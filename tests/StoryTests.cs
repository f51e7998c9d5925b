using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    public class StoryTests
    {
        // From the map, the settings dialog's Story button: each page's frames show one after another
        // and leave together, then the map comes back.
        [Fact]
        public void TheStoryShowsItsFramesInOrderThenTheMap()
        {
            using (TestGame game = TestGame.AtMap())
            {
                PlayStory(game);
                // The list starts with the no-frames state, so the first recorded change is the
                // first frame appearing.
                var shown = new List<string> { "" };
                RunUntil(() =>
                {
                    string now = string.Join(" ", UnityEngine.Object.FindObjectsOfType<StoryFrame>().Select(f => f.name));
                    // Only changes are kept, so a set of frames that stays up for many frames
                    // counts once.
                    if (now != shown.Last()) shown.Add(now);
                    return game.LevelsAsked.Contains("Quests");
                });
                // No state lies between a page's full set and the next page's first frame, so a
                // page's frames leave together. The closing "" is the map with no frames.
                Assert.Equal(new[] { "", "Page1Frame1", "Page1Frame1 Page1Frame2", "Page2Frame1", "Page2Frame1 Page2Frame2", "" }, shown);
                // PlayStory cleared the list just before the tap, so this is every level asked for
                // from the Story button onwards.
                Assert.Equal(new[] { "Transition", "Story", "Transition", "Quests" }, game.LevelsAsked);
                Assert.True(Account.Instance.PrivateData.HasViewedStory);
            }
        }

        // Skipped while its pages play (the sounds turned down to 0.75), the story goes to the map with the player's sound
        // volume back, as the story's end leaves it.
        [Fact]
        public void ASkippedStoryGoesToTheMapWithTheSoundVolumeBack()
        {
            using (TestGame game = TestGame.AtMap())
            {
                // Read before the story turns the sounds down.
                float volume = GlobalAudio.Instance.SoundFxVolume;
                PlayStory(game);
                // The button is waited for until it is active, not just present.
                RunUntil(() => GameObject.Find("SkipButton")?.activeInHierarchy == true);
                GameObject.Find("SkipButton").GetComponent<UIButton>().Tap();
                RunUntil(() => game.LevelsAsked.Contains("Quests"));
                Assert.Equal(volume, GlobalAudio.Instance.SoundFxVolume);
            }
        }

        // The first board's guide (src/Resources/BoardGuides) shows the swap of (2, 0) and (3, 0); the valid swap of (3, 1)
        // and (4, 1) is not taken, the guided one is, and the guide goes on to its next step.
        [Fact]
        public void AGuidedFirstMoveRefusesAnotherSwapAndTakesTheGuidedOne()
        {
            using (TestGame game = TestGame.AtMap())
            {
                GameController.JumpToFirstBoard();
                GameController board = null;
                // Texts().Any() waits for the guide's first text, not only for a settled board.
                RunUntil(() => (board = UnityEngine.Object.FindObjectOfType<GameController>()) != null && board.IsInitialized() && !board.IsProcessing() && Texts().Any());
                Assert.Equal(new[] { "Swap these two runes to line up three of a kind!" }, Texts());
                // Both tiles are taken before any swap, so each can be checked by identity
                // afterwards.
                Tile other = board.Grid.GetCell(new GridPosition(3, 1)).Tile, guided = board.Grid.GetCell(new GridPosition(3, 0)).Tile;

                Swap(board, 3, 1, 4, 1);
                // A refused swap uses no move.
                Assert.Equal(0, board.Constraints.MovesUsed);
                Assert.Same(other, board.Grid.GetCell(new GridPosition(3, 1)).Tile);

                Swap(board, 2, 0, 3, 0);
                Assert.Equal(1, board.Constraints.MovesUsed);
                // Unity's == counts a destroyed object as null, so this holds once the matched
                // tile is destroyed. Assert.Null would not see that.
                Assert.True(guided == null);
                // Sixty frames run in full, since done never holds, letting the guide reach its
                // next step.
                RunUntil(() => false, 60);
                Assert.Equal(new[] { "Well done! Matched runes feed your dragon.", "Reach the target score before your moves run out." }, Texts());
            }
        }

        // The settings dialog's Story button, pressed from the map; the levels asked for are counted from there.
        static void PlayStory(TestGame game)
        {
            DialogManager.Instance.StartCoroutine(DialogManager.Instance.ShowSettingsDialog());
            // Frames for the dialog to open before its button is looked up.
            game.Run(60);
            game.LevelsAsked.Clear();
            GameObject.Find("StoryButton").GetComponent<UIButton>().Tap();
        }

        static string[] Texts() { return UnityEngine.Object.FindObjectsOfType<ObjectiveModule>().Select(m => m.DialogText.Text).ToArray(); }

        // The player's lines from one cell to the other: a 7x7 board's cell (x, y) is at screen (320 + 70(x-3), 480 + 70(y-3)).
        static void Swap(GameController board, int x1, int y1, int x2, int y2)
        {
            // 110 + 70x is 320 + 70(x-3). For example, (2, 0) presses at 250 270 and (3, 0)
            // releases at 320 270. The 7 caps the input's frames.
            Player.Program.Run(new StringReader($"press {110 + 70 * x1} {270 + 70 * y1}\nwait 2\nmove {110 + 70 * x2} {270 + 70 * y2}\nwait 2\nrelease\n"), true, 7);
            // Waits for the swap and anything it sets off to finish.
            RunUntil(() => !board.IsProcessing());
        }
    }
}
