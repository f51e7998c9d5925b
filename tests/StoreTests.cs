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
