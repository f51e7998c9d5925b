using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class StoreTests
    {
        // A new player signed in (or the saved one, from dataPath), on the map; the app root's ProductPurchaser has
        // the store's product list.
        static TestGame SignedIn(string dataPath = null)
        {
            Account.Reset();
            var game = new TestGame(buildLevels: true, dataPath: dataPath);
            game.Run();
            if (dataPath == null) Object.FindObjectOfType<LoginController>().Play();
            game.Run(300);
            return game;
        }

        static int Hammers { get { return Account.Instance.PrivateData.GetBoosterCount(BoosterType.HAMMER); } }

        // Offers runic hammers at the store's price, taps Buy, and answers what the dialog says then.
        static string BuyHammers(TestGame game)
        {
            ProductPurchaser.PromptPurchase(Product.GetProduct(ProductId.RUNIC_HAMMER));
            game.Run(30);
            ItemUnlockDialog dialog = Object.FindObjectOfType<ItemUnlockDialog>();
            Assert.Equal("$0.99", dialog.PriceText.Text);
            dialog.GreenButton.Tap();
            game.Run(60);
            string said = dialog.Subtitle.Text;
            dialog.GreenButton.Tap();
            game.Run(30);
            Assert.True(dialog == null);
            return said;
        }

        // Runs frames until done (at most 3000).
        static void Until(Func<bool> done) { for (int i = 0; i < 3000 && !done(); i++) Host.Frame(); }

        // The player's input lines, a line a frame.
        static void Lines(string lines) { Player.Program.Run(new System.IO.StringReader(lines), true, 200); }

        [Fact]
        public void AnUnpaidPurchaseGrantsNothingAndTheDialogSaysSo()
        {
            using (TestGame game = SignedIn())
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
            using (TestGame game = SignedIn())
            {
                GameController board = null;
                GameController.JumpToFirstBoard();
                Until(() => (board = Object.FindObjectOfType<GameController>()) != null && board.IsInitialized() && !board.IsProcessing());
                board.Constraints.MovesUsed = board.Constraints.MoveLimit - 1;
                Lines("wait 3\npress 250 270\nwait 3\nmove 320 270\nwait 3\nrelease\n");
                Until(() => GameObject.Find("PlayOnButton") != null);
                Lines("wait 60\npress 320 405\nrelease\nwait 60\n");
                ItemUnlockDialog dialog = Object.FindObjectOfType<ItemUnlockDialog>();
                Assert.Equal(new[] { "5 Extra Moves", "$0.99" }, new[] { dialog.Title.Text, dialog.PriceText.Text });
                Lines("press 320 380\nrelease\nwait 30\n");
                Assert.Equal("We were unable to complete your purchase. Please try again later.", dialog.Subtitle.Text);
                Lines("press 320 380\nrelease\n");
                Until(() => GameObject.Find("EndButton") != null);
                Assert.True(board.IsGameOver());
                Assert.Equal(0, board.Constraints.MovesPurchased);
            }
        }

        [Fact]
        public void APaidPurchaseThatTheServerRefusesGrantsNothing()
        {
            using (TestGame game = SignedIn())
            {
                int hammers = Hammers;
                StoreStandIn.SimulatePaidForTests = true;
                try { Assert.StartsWith("We were unable to verify your purchase.", BuyHammers(game)); }
                finally { StoreStandIn.SimulatePaidForTests = false; }
                Assert.Equal(hammers, Hammers);
            }
        }

        [Fact]
        public void APendingReceiptIsKeptAcrossARestartAndRetried()
        {
            var verified = new List<PendingReceipt>();
            using (TestGame game = SignedIn())
            {
                NewProcess();
                PendingReceipts.AddReceipt(new PendingReceipt("googleplay", "1000", "receipt"));
                using (TestGame again = SignedIn(game.DataPath))
                {
                    NewProcess();
                    Assert.Equal(1, PendingReceipts.Count());
                    PendingReceipts.Process(verified.Add, verified.Add);
                    again.Run(60);
                    Assert.Empty(verified);   // the server refused it: kept for the next retry
                    Assert.Contains("\"Attempts\":1", PlayerPrefs.GetString("teamChaosPendingReceipts"));
                }
            }
        }

        // What a new process of the game starts with: no receipts read yet, no retry made.
        static void NewProcess()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(PendingReceipts).GetField("_receipts", flags).SetValue(null, null);
            typeof(PendingReceipts).GetField("LastRetry", flags).SetValue(null, DateTime.MinValue);
        }
    }
}
