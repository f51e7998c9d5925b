using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Tests.TestGame;
using Object = UnityEngine.Object;

namespace Tests
{
    public class StoreTests
    {
        /// <summary>
        /// Read anew on each use, so the counts before and after come from the live account.
        /// </summary>
        static int Hammers { get { return Account.Instance.PrivateData.GetBoosterCount(BoosterType.HAMMER); } }

        // Offers runic hammers at the store's price, taps Buy, and answers what the dialog says then.
        static string BuyHammers(TestGame game)
        {
            ProductPurchaser.PromptPurchase(Product.GetProduct(ProductId.RUNIC_HAMMER));
            game.Run(30);
            ItemUnlockDialog dialog = Object.FindObjectOfType<ItemUnlockDialog>();
            Assert.Equal("$0.99", dialog.PriceText.Text);
            // The first tap buys, the message is read from the dialog, and a second tap closes it.
            dialog.GreenButton.Tap();
            game.Run(60);
            string said = dialog.Subtitle.Text;
            dialog.GreenButton.Tap();
            game.Run(30);
            // A destroyed Unity object compares equal to null with ==, so this checks that the
            // dialog is gone.
            Assert.True(dialog == null);
            return said;
        }

        [Fact]
        public void AnUnpaidPurchaseGrantsNothingAndTheDialogSaysSo()
        {
            using (TestGame game = AtMap())
            {
                int hammers = Hammers;
                Assert.Equal("We were unable to complete your purchase. Please try again later.", BuyHammers(game));
                Assert.Equal(hammers, Hammers);
            }
        }

        // The map's first board, its last move short of the target: PLAY ON in the out-of-moves dialog offers five
        // moves at the store's price; unpaid, the game goes on to its result (the player's input lines, as README's).
        [Fact]
        public void AGameLostOnMovesOffersMovesAndUnpaidGoesOnToItsResult()
        {
            using (TestGame game = AtMap())
            {
                GameController board = null;
                // The first rank is out of reach, so the last move can't win.
                QuestUtils.GetLastActiveMilestone().Level.Objectives.ScoreRanks[0] = 100000;   // what falls never reaches it
                GameController.JumpToFirstBoard();
                RunUntil(() => (board = Object.FindObjectOfType<GameController>()) != null && board.IsInitialized() && !board.IsProcessing());
                // One move is left.
                board.Constraints.MovesUsed = board.Constraints.MoveLimit - 1;
                Lines("wait 3\npress 250 270\nwait 3\nmove 320 270\nwait 3\nrelease\n", 200);
                RunUntil(() => GameObject.Find("PlayOnButton") != null);
                // This tap opens the moves offer.
                Lines("wait 60\npress 320 405\nrelease\nwait 60\n", 200);
                ItemUnlockDialog dialog = Object.FindObjectOfType<ItemUnlockDialog>();
                Assert.Equal(new[] { "5 Extra Moves", "$0.99" }, new[] { dialog.Title.Text, dialog.PriceText.Text });
                Lines("press 320 380\nrelease\nwait 30\n", 200);
                Assert.Equal("We were unable to complete your purchase. Please try again later.", dialog.Subtitle.Text);
                Lines("press 320 380\nrelease\n", 200);
                RunUntil(() => GameObject.Find("EndButton") != null);
                Assert.True(board.IsGameOver());
                // The refused offer added no moves.
                Assert.Equal(0, board.Constraints.MovesPurchased);
            }
        }

        [Fact]
        public void APaidPurchaseThatTheServerRefusesGrantsNothing()
        {
            using (TestGame game = AtMap())
            {
                int hammers = Hammers;
                // The flag is static and is reset in finally, so later stores answer unpaid again.
                StoreStandIn.SimulatePaidForTests = true;
                try { Assert.StartsWith("We were unable to verify your purchase.", BuyHammers(game)); }
                finally { StoreStandIn.SimulatePaidForTests = false; }
                Assert.Equal(hammers, Hammers);
            }
        }

        // A receipt kept pending is saved with the player's data and retried (the first retry of the test's start); the
        // server refuses it, so it stays, its attempt counted.
        [Fact]
        public void APendingReceiptIsSavedRetriedAndKeptWhenRefused()
        {
            var verified = new List<PendingReceipt>();
            using (TestGame game = AtMap())
            {
                PendingReceipts.AddReceipt(new PendingReceipt("googleplay", "1000", "receipt"));
                Assert.Contains("\"ProductId\":\"1000\"", PlayerPrefs.GetString("teamChaosPendingReceipts"));
                // Both callbacks add to verified, so an empty list means neither one was called.
                PendingReceipts.Process(verified.Add, verified.Add);
                game.Run(60);
                Assert.Empty(verified);   // the server refused it: kept for the next retry
                // The receipt is kept once and not added again.
                Assert.Equal(1, PendingReceipts.Count());
                Assert.Contains("\"Attempts\":1", PlayerPrefs.GetString("teamChaosPendingReceipts"));
            }
        }
    }
}
