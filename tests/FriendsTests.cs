using System;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;
using Facebook;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Facebook's local users: the test user and its friends Ada and Ben.
    public class FriendsTests : IDisposable
    {
        /// <summary>
        /// Facebook uids of the local users; Me is the test user.
        /// </summary>
        const string Me = "100000000000001", Ada = "100000000000002", Ben = "100000000000003";

        /// <summary>
        /// Tests switch the local user to a friend's uid; this puts Me back for the next test.
        /// </summary>
        public void Dispose() { FB.LocalUserId = Me; }


        // Connects the account to Facebook as the local user uid, the way the game's Connect buttons do.
        static void Connect(TestGame game, string uid)
        {
            FB.LocalUserId = uid;
            // The scope is empty and the result is ignored; only the local login state matters.
            FB.Login("", r => { });
            // The game's own authentication, run as a coroutine, so the frames below are what
            // complete it.
            DragonAcademyController.Instance.StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());
            game.Run(100);
        }

        // Fetches the friends' requests and, once the server's messages have come, opens the inbox.
        static InboxRow[] OpenInbox(TestGame game)
        {
            bool fetched = false;
            Action<IMessage[]> done = m => fetched = true;
            // Subscribing before the fetch means an answer that comes back during FetchMessages is
            // not missed.
            ServerMessage.OnMessagesReceived += done;
            FacebookRequests.Instance.FetchRequests();
            ServerMessage.FetchMessages();
            TestGame.RunUntil(() => fetched);
            // Unsubscribing keeps later calls from reusing this flag.
            ServerMessage.OnMessagesReceived -= done;
            DialogManager.Instance.StartCoroutine(DialogManager.Instance.ShowInboxDialog(new InboxDialogInputData(), null));
            game.Run(100);
            // Only rows with Data are returned.
            return UnityEngine.Object.FindObjectsOfType<InboxRow>().Where(r => r.Data != null).ToArray();
        }

        // Checks every message and, once the dialog shows Accept (it looks at the checks twice a second), presses it; the
        // inbox then saves the account (after telling the server which messages were accepted): waits for the save's answer.
        static void AcceptAll(TestGame game, InboxRow[] rows)
        {
            // Each tap toggles a row's check.
            foreach (InboxRow row in rows) row.RowButton.Tap();
            GameObject accept = UnityEngine.Object.FindObjectOfType<InboxDialog>().ConfirmButton;
            TestGame.RunUntil(() => accept.activeSelf, 60);
            accept.GetComponent<UIButton>().Tap();
            TestGame.RunUntil(() => !Account.IsSaving);
            game.Run(60);
        }

        [Fact]
        public void ALifeAFriendSendsReachesTheInboxThroughTheServerAndAcceptingItAddsALife()
        {
            using (TestGame game = TestGame.AtMap())
            {
                // Ada's account must exist on the server with her uid and name before she sends.
                Played(Ada, "Ada", 500);
                FB.LocalUserId = Ada;
                FB.Login("", r => { });
                // Ada is the logged-in user here, so the life is hers to Me.
                FacebookRequests.Instance.SendMoreLivesReward(Me);   // as Ada's game gives the test user a life
                Connect(game, Me);
                InboxRow life = Assert.Single(OpenInbox(game));
                Assert.Equal("Ada sent you an extra life!", life.Description.Text);
                // Lives are read just before accepting, so only the accepted life counts.
                int lives = Account.Instance.PrivateData.Lives;
                AcceptAll(game, new[] { life });
                Assert.Equal(lives + 1, Account.Instance.PrivateData.Lives);
            }
        }

        // A message the server sends with a reward (three Runic Hammers): accepted, its reward is given; the inbox opened
        // again has nothing left to accept.
        [Fact]
        public void AMessageAcceptedTwiceCountsOnce()
        {
            using (TestGame game = TestGame.AtMap())
            {
                // One product "1000"; the test expects three hammers from it.
                var reward = Newtonsoft.Json.Linq.JObject.Parse("{\"Rewards\":[{\"ProductId\":\"1000\",\"Quantity\":1}]}");
                Player.Program.Server.SendMessage(Account.Instance.Id, ServerMessage.MESSAGE_TYPE_CSR, "Sorry for the wait!", reward);
                // A fresh account may have no hammer entry yet.
                int hammers = Account.Instance.PrivateData.Boosters.TryGetValue(BoosterType.HAMMER, out int h) ? h : 0;
                InboxRow message = Assert.Single(OpenInbox(game));
                Assert.Equal("Customer Service", message.PlayerName.Text);
                AcceptAll(game, new[] { message });
                // The reopened inbox is accepted as well; nothing it holds may add hammers again.
                AcceptAll(game, OpenInbox(game));
                Assert.Equal(hammers + 3, Account.Instance.PrivateData.Boosters[BoosterType.HAMMER]);
            }
        }

        // Four messages: the inbox's list shows three rows above Accept, a drag brings the fourth up, and Accept takes the
        // first and fourth, checked.
        [Fact]
        public void TheInboxScrollsToRowsBelowItsListAndAcceptsThoseChecked()
        {
            using (TestGame game = TestGame.AtMap())
            {
                for (int i = 1; i <= 4; i++) Player.Program.Server.SendMessage(Account.Instance.Id, ServerMessage.MESSAGE_TYPE_CSR, "Hello " + i);
                OpenInbox(game);
                // 320 430 checks the first row. The drag from 330 to 430 brings the fourth row up,
                // 320 230 checks it, and 320 100 is Accept.
                TestGame.Lines("press 320 430\nrelease\npress 320 330\nmove 320 380\nmove 320 430\nrelease\npress 320 230\nrelease\nwait 40\npress 320 100\nrelease\n", 100);
                TestGame.RunUntil(() => !Account.IsSaving);
                // Order is sorted so only which messages remain is compared: the first and fourth
                // are gone.
                Assert.Equal(new[] { "Hello 2", "Hello 3" }, OpenInbox(game).Select(r => r.Description.Text).OrderBy(t => t));
            }
        }

        // With messages, the inbox lists an invite row after them: Select All checks the messages and stays checked, so
        // pressed again it unchecks them.
        [Fact]
        public void SelectAllInTheInboxChecksEveryMessageAndPressedAgainUnchecksThem()
        {
            using (TestGame game = TestGame.AtMap())
            {
                for (int i = 1; i <= 2; i++) Player.Program.Server.SendMessage(Account.Instance.Id, ServerMessage.MESSAGE_TYPE_CSR, "Hello " + i);
                InboxRow[] rows = OpenInbox(game);
                InboxDialog inbox = UnityEngine.Object.FindObjectOfType<InboxDialog>();
                inbox.SelectAllButton.Tap();
                game.Run(60);   // past the dialog's look at the checks
                Assert.Equal("Checked", inbox.SelectAllToggle.StateName);
                inbox.SelectAllButton.Tap();
                // No frames run after the second tap, so the rows are unchecked at once, and each
                // row's own checkbox is read.
                Assert.All(rows, r => Assert.Equal("Unchecked", r.Checkbox.GetComponent<UIStateToggleBtn>().StateName));
            }
        }

        // The map's friends: each friend's name by the milestone it is at.
        static string[] FriendsOnTheMap(TestGame game)
        {
            // The map is reloaded so it is built after the Connect.
            Application.LoadLevel("Quests");
            game.Run(100);
            // Only shown pictures count. Each picture sits two levels under its milestone.
            return UnityEngine.Object.FindObjectsOfType<POIFacebookPic>().Where(p => p.gameObject.activeInHierarchy)
                .Select(p => p.transform.parent.parent.GetComponent<MilestonePOI>().Milestone.Id + " " + p.PlayerName.GetComponent<SpriteText>().Text).OrderBy(n => n).ToArray();
        }

        // Connected, with no friend who plays: no friend on the map, and a level's leaderboard lists no one and asks to invite.
        [Fact]
        public void AnEmptyFriendsListShowsNoFriendAndAsksToInvite()
        {
            using (TestGame game = TestGame.AtMap())
            {
                Connect(game, Me);
                Assert.Empty(ChaosSocial.Instance.Friends);
                Assert.Empty(FriendsOnTheMap(game));
                LevelLeaderboards board = Leaderboard(game);
                Assert.Empty(board.GetComponentsInChildren<LeaderboardSlot>());
                Assert.Equal("Invite your friends to play!", board.ConnectDescription.GetComponent<SpriteText>().Text);
            }
        }

        // Ada and Ben played the first level (their accounts saved with their progress): the map shows them at that level,
        // and its leaderboard lists them best first.
        [Fact]
        public void FriendsShowAtTheirMilestoneAndTheLevelsLeaderboardListsThemBestFirst()
        {
            using (TestGame game = TestGame.AtMap())
            {
                Played(Ada, "Ada", 500);
                Played(Ben, "Ben", 900);
                Connect(game, Me);
                // Names are sorted, so Ada comes before Ben regardless of score.
                Assert.Equal(new[] { First.Id + " Ada", First.Id + " Ben" }, FriendsOnTheMap(game));
                // Each slot reads as position, name, score: Ben's 900 is ranked above Ada's 500.
                Assert.Equal(new[] { "1 Ben 900", "2 Ada 500" }, Leaderboard(game).GetComponentsInChildren<LeaderboardSlot>()
                    .Select(s => string.Join(" ", new[] { s.LeaderboardPosition, s.PlayerName, s.PlayerScoreText }.Select(t => t.GetComponent<SpriteText>().Text))));
            }
        }

        // On a tablet held sideways, the map of an account connected to Facebook shows the star leaderboard of friends in
        // its tray, the lives and inbox moved aside for it; turned upright, the map hides them and moves them back.
        [Fact]
        public void OnALandscapeScreenTheMapShowsTheStarLeaderboardAndATurnToPortraitHidesIt()
        {
            // 1920 by 1080 is a sideways screen.
            using (TestGame game = TestGame.AtMap((1920, 1080)))
            {
                Connect(game, Me);
                Application.LoadLevel("Quests");
                game.Run(100);
                QuestController quests = UnityEngine.Object.FindObjectOfType<QuestController>();
                GameObject leaderboard = quests.LeaderboardAnchor.transform.Find("Leaderboard").gameObject;
                GameObject tray = quests.LeaderboardAnchor.transform.Find("LeaderboardTray").gameObject;
                Assert.True(leaderboard.activeSelf && tray.activeSelf);
                // The lives and inbox are moved aside by 375 for the tray.
                Assert.Equal(375f, quests.LeftParentAnchor.transform.localPosition.x);
                (Screen.width, Screen.height) = (Screen.height, Screen.width);
                TestGame.RunUntil(() => !leaderboard.activeSelf, 30);
                Assert.False(leaderboard.activeSelf || tray.activeSelf);
                Assert.Equal(0f, quests.LeftParentAnchor.transform.localPosition.x);
            }
        }

        static Milestone First { get { return QuestController.CurrentCampaign.Quests[0].Milestones[0]; } }

        // The first level's leaderboard, as the level's dialog shows it.
        static LevelLeaderboards Leaderboard(TestGame game)
        {
            // The prefab is built on its own and set to the first level, and a few frames let it
            // fill.
            var board = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/LevelLeaderboards", typeof(GameObject)))).GetComponent<LevelLeaderboards>();
            board.Init(First);
            game.Run(10);
            return board;
        }

        // A friend's account on the server, logged in with Facebook, that scored on the first level.
        static void Played(string uid, string name, int score)
        {
            DAAppClient client = DragonAcademyController.AppClient;
            var login = client.Authenticate(new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest
            {
                Upsert = true,
                Providers = new List<ProviderEntry<FriendData>> { new ProviderEntry<FriendData> { Provider = ProviderType.FACEBOOK, Uid = uid } },
            });
            // This loop runs no game frames, so the request must finish without them.
            while (!login.Done) { }
            Account friend = login.Response.Account;
            friend.DisplayName = name;
            // CurrentMilestone places the friend on the map at the first level, and LevelScores
            // gives the leaderboard score.
            friend.PublicData = new PublicPlayerState
            {
                CampaignProgress = new Dictionary<string, CampaignProgressData> { { "main", new CampaignProgressData { CurrentMilestone = First, QuestProgress = new QuestProgressData[0] } } },
                LevelScores = new Dictionary<string, ScoreRecordSet> { { First.Id, new ScoreRecordSet(First.Id, new[] { new ScoreRecord { Score = score } }) } },
            };
            // The friend's own id and token save the friend's account.
            var save = client.UpdateAccount(friend, friend.Id, friend.AuthToken);
            while (!save.Done) { }
        }
    }
}
