using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Facebook;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        // Launches to the Login screen with no account in memory and dialogs that a tap anywhere closes, as a fresh process has.
        static TestGame AtLogin(string dataPath = null)
        {
            Account.Reset();
            DialogManager.EnableAnywhereCloses();
            var game = new TestGame(buildLevels: true, dataPath: dataPath);
            game.Run();
            return game;
        }

        static void Play(TestGame game)
        {
            Object.FindObjectOfType<LoginController>().Play();
            game.Run(300);
        }

        [Fact]
        public void ANewAccountSignsInIsSavedAndFoundOnTheNextStart()
        {
            using (TestGame game = AtLogin())
            {
                Play(game);
                string id = Account.Instance.Id;
                Assert.Contains(Player.Program.Server.Accounts, a => (string)a["Id"] == id);
                Assert.Contains(id, PlayerPrefs.GetString(Account.ACCOUNT_KEY));
                Assert.Equal("Quests", game.LevelsAsked.Last());
                Assert.Equal(Enumerable.Range(1, 26).Select(n => "main_" + n.ToString("D3")),
                    QuestController.CurrentCampaign.Quests.SelectMany(q => q.Milestones).Select(m => m.Level.Id));

                using (TestGame again = AtLogin(game.DataPath))
                {
                    Assert.Equal(id, Account.Instance.Id);
                    Assert.Equal("Quests", again.LevelsAsked.Last());
                }
            }
        }

        // Connecting Facebook whose login belongs to another account: the server refuses (409), the conflict dialog tells
        // the player, and closing it signs that other account in.
        [Fact]
        public void ARefusedLoginShowsTheConflictDialogAndSwitchesToTheOtherAccount()
        {
            using (TestGame game = AtLogin())
            {
                Play(game);
                FB.Login("", r => { });
                string other = null;
                DragonAcademyController.AppClient.Authenticate(new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest
                {
                    Upsert = true,
                    Providers = new List<ProviderEntry<FriendData>> { new ProviderEntry<FriendData> { Provider = ProviderType.FACEBOOK, Uid = FB.UserId } },
                }, r => other = r.Account.Id, e => { });
                Application.LoadLevel("Login");
                game.Run(100);
                Object.FindObjectOfType<LoginController>().Connect();
                game.Run(100);
                Assert.Contains("already used by another player", Object.FindObjectOfType<ObjectiveModule>().DialogText.Text);
                DialogManager.AnywhereClosesBtn.Tap();
                game.Run(300);
                Assert.Equal(other, Account.Instance.Id);
                Assert.Equal("Quests", game.LevelsAsked.Last());
            }
        }

        // Without the server the new account is made and kept locally, its registration pending; once the server answers,
        // a save registers it.
        [Fact]
        public void AnAccountMadeOfflineIsKeptAndRegisteredWhenTheServerAnswers()
        {
            using (TestGame game = AtLogin())
            {
                Player.Program.Server.Stop();
                Play(game);
                Assert.Null(Account.Instance.Id);
                Assert.Contains(Account.Instance.Providers[0].Uid, PlayerPrefs.GetString(Account.ACCOUNT_KEY));
                Assert.Equal(1, LocalStorage.Instance.LoadInt("pendingRegistrationKey"));
                Player.Program.Server.Start();
                AccountManager.Instance.StartCoroutine(AccountManager.Instance.Save());
                game.Run(100);
                Assert.Contains(Player.Program.Server.Accounts, a => (string)a["Id"] == Account.Instance.Id);
                Assert.False(LocalStorage.Instance.HasKey("pendingRegistrationKey"));
            }
        }

        // No Game Center here: its profile call ends at once, as its login does, and without a name it has not succeeded.
        [Fact]
        public void AGameCenterProfileCallEndsWithoutSuccess()
        {
            ProfileCall call = ProviderFactory.CreateProvider(ProviderType.GC).GetProfile();
            Assert.True(call.Done);
            Assert.False(call.Success);
        }
    }
}
