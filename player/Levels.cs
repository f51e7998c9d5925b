// The levels' root objects, as Unity's scenes hold them: one short entry a level, blank placeholders with the
// components and children that the scripts look up, no art. The prefabs that the scripts load are in the same table.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Builds each level's root objects in code and registers a factory for every prefab the
    /// scripts load, so the game scripts run against bare objects that have the components and
    /// child names they look up. Register fills Host.Art with the sound clip types and Host.Prefabs
    /// with lambdas keyed by Resources path. A lambda runs only when its path is loaded, so a
    /// prefab's own P calls can reach prefabs registered later in Register. Build looks a level
    /// name up in s_levels and runs its builder, which mostly goes through Scene so that fields are
    /// set while the root is inactive. Child, Button, Text, Sprites and ScrollList make named
    /// children with fixed sizes and local positions, and the screen coordinates in these comments
    /// are traced from those numbers.
    /// </summary>
    public static class Levels
    {
        /// <summary>
        /// The key of the Splash entry in s_levels. Passing it to Build makes the DragonAcademy app
        /// root and then the SplashController root.
        /// </summary>
        public const string First = "Splash";

        // DragonAcademyController's AutoPlay field, which a scene sets in Unity (--autoplay).
        public static bool AutoPlay;

        /// <summary>
        /// Maps each level name to the action that creates its roots. Build runs the action once
        /// per call, so building the same level twice makes a second set of roots. Static
        /// initialisers run in declaration order, but these lambdas read s_sounds, s_familiars and
        /// s_wobblins only when invoked, after the whole class is initialised. Their later
        /// declarations therefore do no harm.
        /// </summary>
        static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>
        {
            { "Splash", () =>
                {
                    // The app root is built and activated before SplashController exists. Its
                    // components have therefore woken before the splash controller's Awake runs on
                    // its plain, active root below.
                    Scene("DragonAcademy", app =>
                    {
                        // Every component below is added while the root is inactive. None of them
                        // wakes until Scene reactivates the root, so fields assigned right after
                        // AddComponent are in place before Awake.
                        app.AddComponent<DAConnection>();
                        // A sound group a blank clip, at Audio/<group> (Register puts them in Resources).
                        app.AddComponent<AudioClipRegistry>().DynamicEntries = s_sounds
                            .Select(g => new AudioClipRegistry.AudioEntry { Name = g, ClipNames = new[] { "Audio/" + g } }).ToList();
                        app.AddComponent<GlobalAudio>();
                        app.AddComponent<ChaosSocial>();
                        app.AddComponent<AccountManager>();
                        app.AddComponent<AndroidLocalNotificationManager>();
                        // Loads Prefabs/Dialogs/MFSDialog, which RegisterFriends registers.
                        // Register has to run before this level is built so that the path has its
                        // factory.
                        app.AddComponent<FacebookRequests>().MFSDialogPrefab = P("Dialogs/MFSDialog");
                        app.AddComponent<Analytics>();
                        app.AddComponent<IAPInterface>();
                        app.AddComponent<ProductPurchaser>();
                        app.AddComponent<OrientationMonitor>();   // tells the screens when a tablet turns (a phone stays upright)
                        app.AddComponent<AssetBundles>();
                        // Push registration: GCM, which PushRegistrar asks first, and on an Amazon build ADM, the Amazon
                        // device's, which has no GCM.
                        GcmManager gcm = app.AddComponent<GcmManager>();
                        gcm.SenderId = "dev-gcm-sender";
                        gcm.ApiKey = "dev-gcm-api-key";
                        // Reads and parses the build settings JSON from Resources each time Splash
                        // is built. IsAmazonBuild decides two things: whether AdmManager is added,
                        // and, negated, whether the GCM plugin is marked supported. So exactly one
                        // of the two is switched on, while GcmManager itself is added on every
                        // build.
                        bool amazon = ClientSDK.Utils.Json.GetObjectFromJson<ChaosBuildSettings>(Resources.Load<TextAsset>("Config/ChaosBuildSettings").text).IsAmazonBuild;
                        if (amazon) app.AddComponent<AdmManager>();
                        AndroidPlugins.PushManager.Gcm.Supported = !amazon;
                        // PushRegistrar is added after both push managers while the root is still
                        // inactive, so both managers already exist on the root when it wakes.
                        app.AddComponent<PushRegistrar>();
                        // The admin flags a developer's scene sets (--debug): level skipping, the map menu's admin dialog.
                        app.AddComponent<AdminFlags>().Flags = Debug.isDebugBuild ? new[] { AdminFlags.LEVEL_SKIPPING } : new string[0];
                        // Copies the static AutoPlay at build time. Setting Levels.AutoPlay
                        // afterwards does not reach a controller that already exists.
                        app.AddComponent<DragonAcademyController>().AutoPlay = AutoPlay;
                    });
                    // A plain Root is active from creation, so SplashController's Awake runs
                    // inside AddComponent. That happens after the app root above has been
                    // activated.
                    Root("SplashController").AddComponent<SplashController>();
                } },
            { "Launch", () => Scene("LaunchController", launch =>
                {
                    // The launch controller and its Message text are both made while the launch
                    // root is inactive, so neither wakes before the other exists.
                    launch.AddComponent<LaunchController>();
                    Child(launch, "Message").AddComponent<SpriteText>();
                }) },
            { "Transition", () => { } },
            { "Playthrough", () => Root("PlaythroughController").AddComponent<PlaythroughController>() },
            { "Game", () => Scene("GameController", Game) },
            { "Login", () => Scene("LoginController", login =>
                {
                    // Options is a plain child at the login root's origin. ConnectButton hangs
                    // under Options, and PlayButton, which invokes Play, is created there but not
                    // stored on the script.
                    LoginController script = login.AddComponent<LoginController>();
                    // MainCamera gives one world unit a screen pixel, so the button positions in
                    // this level read directly as pixels from the screen's centre.
                    MainCamera(login);
                    script.Options = Child(login, "Options");
                    script.ConnectButton = Button(script.Options, "ConnectButton", script, "Connect", 0f, -150f).gameObject;   // screen (320, 330)
                    // (250, 400) from the centre is screen (570, 880) on the same 640x960 screen
                    // that the ConnectButton's trace assumes.
                    script.SettingsButton = Button(login, "SettingsButton", script, "OnSettingsPressed", 250f, 400f).gameObject;
                    Button(script.Options, "PlayButton", script, "Play", 0f, 0f);
                }) },
            { "Home", () => Root("HomeController").AddComponent<HomeController>() },
            // The story: its pages play in turn (each page's frames in order), then the map.
            { "Story", () => Scene("StoryBoard", story =>
                {
                    // The story gets two page prefabs, Story/Page1 and Story/Page2, and Register
                    // builds each of them with one group of two frames.
                    StoryBoard script = story.AddComponent<StoryBoard>();
                    MainCamera(story);
                    script.PagePrefabs = new[] { P("Story/Page1"), P("Story/Page2") };
                    // With the one-unit camera, (220, -420) lands at screen (540, 60) on a 640x960
                    // screen.
                    script.SkipButton = Button(story, "SkipButton", script, "OnSkip", 220f, -420f);
                    // The skip button is deactivated while the story root is still inactive. It
                    // stays hidden after Scene activates the root, until a script turns it on.
                    script.SkipButton.gameObject.SetActive(false);
                }) },
            { "Quests", () =>
                {
                    // Shared by the two roots: the QuestController builder assigns it and the
                    // MapController builder reads it. The quest root must be built first, or
                    // CameraToMove's GetComponent call would run on null.
                    GameObject camera = null;
                    Scene("QuestController", quests =>
                    {
                        QuestController script = quests.AddComponent<QuestController>();
                        // The map's camera uses one world unit a pixel and sits at z -1000 under
                        // the quest root. The swipe detector, the menu and both marker anchors
                        // hang off it, so they move with it.
                        camera = MainCamera(quests);
                        camera.AddComponent<SwipeDetector>();
                        // The menu with no GameController. At (-250, 400) from the one-unit
                        // camera's centre, its icon is at screen (70, 880), the same spot the
                        // board's menu reaches with (-500, 800) under its two-unit camera. Its z
                        // of 900 on a camera at -1000 puts it at world z -100.
                        Menu(camera, null, new Vector3(-250f, 400f, 900f));
                        // A pool named Quests holding the QuestPOI and POIFacebookPic prefabs. It
                        // is found by that name, and both prefabs are loaded through P while the
                        // level is built.
                        Pool(quests, "Quests", "QuestPOI", "POIFacebookPic");
                        script.LevelInfoDialogPrefab = P("LevelInfoDialog");
                        script.DragonSelectDialogPrefab = P("Dialogs/DragonSelectDialog");
                        script.DownloadCampaignPrefab = P("MapDownloadDialog");
                        GameObject familiars = Child(quests, "AnimatedFamiliarManager");   // the level info's dragon
                        familiars.AddComponent<PrefabRegistry>().Prefabs = s_familiars.Select(name => P("Dragons/Familiars/" + name))
                            .Concat(s_wobblins.Select(name => P("Wobblins/" + name))).ToArray();   // and the maps' Wobblins
                        familiars.AddComponent<AnimatedFamiliarManager>().VirtualAnimatedFamiliarPrefab = P("Dragons/VirtualAnimatedFamiliar");
                        // LeftParentAnchor groups the leaderboard, invite, send-all, lives and
                        // inbox controls, so moving it moves that whole column.
                        script.LeftParentAnchor = Child(quests, "LeftParentAnchor");
                        script.LeaderboardAnchor = Child(script.LeftParentAnchor, "LeaderboardAnchor");
                        script.LeaderboardAnchor.transform.localPosition = new Vector3(0f, 300f, 0f);   // the star leaderboard's title 145 px from the top
                        script.InviteFriendAnchor = Child(script.LeftParentAnchor, "InviteFriendAnchor");
                        script.SendAllAnchor = Child(script.LeftParentAnchor, "SendAllAnchor");
                        script.LivesButton = Button(script.LeftParentAnchor, "LivesButton", null, null, -250f, -280f);   // screen (70, 200)
                        script.LivesText = Text(script.LivesButton.gameObject, "LivesText");
                        script.LivesCountdownBg = Child(script.LivesButton.gameObject, "LivesCountdownBg");
                        script.LivesCountdownText = Text(script.LivesCountdownBg, "LivesCountdownText");
                        script.InboxButton = Button(script.LeftParentAnchor, "InboxButton", null, null, -250f, -400f);   // screen (70, 80)
                        script.InboxCountContainer = Child(script.InboxButton.gameObject, "InboxCountContainer");
                        script.InboxCount = Text(script.InboxCountContainer, "InboxCount");
                        // EmptyInbox sits on exactly the inbox button's spot, (-250, -400), which
                        // is screen (70, 80). It has its own Plus child.
                        script.EmptyInbox = Button(script.LeftParentAnchor, "EmptyInbox", null, null, -250f, -400f);
                        script.EmptyInboxPlus = Child(script.EmptyInbox.gameObject, "Plus");
                        // Made directly rather than through Button, because Button makes a
                        // UIButton and this field needs a UIStateToggleBtn.
                        script.CampaignButton = Child(quests, "CampaignButton").AddComponent<UIStateToggleBtn>();
                        script.CampaignButton.SetSize(100f, 100f);   // the Book of Chapters, at the screen's top right
                        // (250, 400) from the camera's centre is screen (570, 880) on a 640x960
                        // screen, with the 100x100 button spanning screen x 520 to 620.
                        script.CampaignButton.transform.localPosition = new Vector3(250f, 400f, 0f);
                        script.CampaignCountIcon = Child(script.CampaignButton.gameObject, "CountIcon");
                        script.CampaignCountText = Text(script.CampaignCountIcon, "CountText");
                        script.CampaignLockIcon = Child(script.CampaignButton.gameObject, "LockIcon");
                        script.CampaignBookGlow = Child(script.CampaignButton.gameObject, "BookGlow");
                        script.CampaignKey = Child(script.CampaignButton.gameObject, "Key");
                        // The lock, the glow and the key start inactive, while the count icon and
                        // its text stay active.
                        foreach (GameObject hidden in new[] { script.CampaignLockIcon, script.CampaignBookGlow, script.CampaignKey }) hidden.SetActive(false);
                    });
                    // Runs after the quest root is already active, and reads the camera that the
                    // builder above assigned.
                    Scene("MapController", map =>
                    {
                        MapController script = map.AddComponent<MapController>();
                        script.CameraToMove = camera.GetComponent<Camera>();
                        script.Container = Child(map, "Container");
                        script.MapTitlePrefab = P("MapTitle");
                        script.PlayerMarkerPrefab = P("PlayerMarker");
                        // DownlaodMapPrefab and the quest root's DownloadCampaignPrefab both load
                        // the MapDownloadDialog prefab.
                        script.DownlaodMapPrefab = P("MapDownloadDialog");
                        // Where the player's marker waits, pointing the way, while the map shows another quest: the
                        // screen's left and right edges, its dragon icon at screen (60, 580) and (580, 580).
                        script.LeftAnchor = Child(camera, "LeftAnchor").transform;
                        // The anchors are children of the camera that MapController is given to
                        // move, so they travel with it. A z of 900 on a camera at -1000 puts them
                        // at world z -100, the menu's depth.
                        script.LeftAnchor.localPosition = new Vector3(-290f, 0f, 900f);
                        script.RightAnchor = Child(camera, "RightAnchor").transform;
                        script.RightAnchor.localPosition = new Vector3(230f, 0f, 900f);
                    });
                } },
        };

        // The sound and music groups that the scripts play.
        static readonly string[] s_sounds = new[]
        {
            "Music_Opening_v2", "Music_Adventure_v1", "Music_Gameplay", "Headmaster_PopIn", "New_Message", "POI_Entry", "Gate_Open",
            "Map_Star0", "Map_Star2", "Star_One", "Star_Two", "Star_Three", "Game_Win", "Extra_Credit", "XP_Gain", "UI_Settings_Open",
            "UI_Settings_Close", "UI_Pun_Text", "UI_Gem_Tap", "UI_Gem_Swap", "UI_Button_Buy", "Tile_Match", "Tile_Match_Four",
            "Tile_Match_Swirl", "Tile_Match_Rainbow", "No_Moves_Scramble", "Wobblin_Noise", "Wobblin_Encased", "Vine_Spread",
            "Vine_Destroy", "Slime_Break", "Scroll_Appear", "Scroll_Destroy", "Potion_Appear", "Potion_Destroy", "Wall_Wood_Destroy",
            "Wall_Stone_Destroy", "Magic_Wand_Select", "Magic_Wand_Event", "Hammer", "Hammer_Booster_Tap", "Dragon_Gem_Eat",
            "Dragon_Evolve",
        }.Concat(new[] { "Baby", "Teen", "Adult" }.SelectMany(age => new[] { "Happy", "Happy_Win", "Sad_Lose" }.Select(v => "Dragon_" + age + "_VO_" + v))).ToArray();

        /// <summary>
        /// Registers every factory the game loads: the sound clip types in Host.Art, then each
        /// group's prefabs in Host.Prefabs. Factories run only when loaded, so references between
        /// groups don't constrain the order of these calls. All of it must happen before a level's
        /// build loads any of these paths.
        /// </summary>
        public static void Register()
        {
            // Each sound maps Audio/<name> to AudioClip, the same path that the Splash level's
            // AudioClipRegistry entries ask for. Renaming the scheme in one place breaks the
            // other.
            foreach (string sound in s_sounds) Host.Art["Audio/" + sound] = typeof(AudioClip);
            RegisterQuests();
            RegisterBoard();
            RegisterServices();
            RegisterStore();
            RegisterFriends();
            // Each story page gets one StoryFrameGroup named Group, holding two frames named by
            // page and frame, such as Page2Frame1 and Page2Frame2.
            foreach (string page in new[] { "Page1", "Page2" })
                Prefab<StoryPage>("Story/" + page, p =>
                {
                    StoryFrameGroup group = Child(p.gameObject, "Group").AddComponent<StoryFrameGroup>();
                    p.Groups = new[] { group };
                    // Select followed by ToArray creates the frame children right here, in order
                    // Frame1 then Frame2, rather than lazily.
                    group.Frames = new[] { "Frame1", "Frame2" }.Select(name =>
                    {
                        // page comes from the foreach variable, which C# copies fresh each
                        // iteration. Each page's factory, run later on load, therefore prefixes
                        // its own page name.
                        GameObject frame = Child(group.gameObject, page + name);
                        frame.AddComponent<PackedSprite>();
                        return frame.AddComponent<StoryFrame>();
                    }).ToArray();
                });
            // The opening background is a bare object with an Egg child carrying a PackedSprite,
            // at Prefabs/Background.
            Prefab<OpeningBackground>("Background", b => b.Egg = Child(b.gameObject, "Egg").AddComponent<PackedSprite>());
            // The transition carries its own Camera child, two egg frame objects Egg0 and Egg1,
            // and a Sprite background.
            Prefab<SceneTransition>("SceneTransition", script =>
            {
                GameObject transition = script.gameObject;
                Child(transition, "Camera").AddComponent<Camera>();
                script.EggFrames = new[] { Child(transition, "Egg0"), Child(transition, "Egg1") };
                script.Background = Child(transition, "Background").AddComponent<Sprite>();
            });
        }

        // The quest map's prefabs: a map per quest's MapPrefab, its milestones' POIs, the map title, the player's marker,
        // and the guide dialog (the map's greeting).
        static void RegisterQuests()
        {
            // MOUNTAIN1 is downloaded from the asset server (Config/ExternalMapManifest), its prefab where the download puts it.
            foreach (string path in new[] { "Prefabs/Quests/Maps/FOREST1", ExternalMapUtils.PREFAB_RESOURCE_PATH + "MOUNTAIN1" })
                Asset<QuestScrollMap>(path, m =>
                {
                    // Both maps share this builder and are registered through Asset under their
                    // full Resources paths, so neither gets the Prefabs/ prefix that Prefab adds.
                    m.Background = Child(m.gameObject, "Background").AddComponent<SimpleSprite>();
                    m.Background.gameObject.AddComponent<MeshRenderer>();   // what the map gallery sees of a map
                    // QuestEndPOI, WoblinCage and StarProgressGroup are loaded only when a map's
                    // factory runs. Each is registered further down this method.
                    m.QuestEndPOIPrefab = P("QuestEndPOI");
                    m.WoblinLocation = Child(m.gameObject, "WoblinLocation").transform;   // the quest's Wobblin, at the top right
                    m.WoblinLocation.localPosition = new Vector3(200f, 300f, 0f);
                    m.WoblinCagePrefab = P("WoblinCage");
                    m.ProgressGroupPrefab = P("StarProgressGroup");
                });
            // The Wobblin's cage: its goo (Jiggleable's height) grows with the quest's stars; full, the Wobblin floats in it.
            Prefab<WoblinCage>("WoblinCage", c =>
            {
                // Bubbles is a child of Jiggleable, so the bubbles move and scale along with the
                // goo holder.
                c.Jiggleable = Child(c.gameObject, "Jiggleable");
                c.Bubbles = Child(c.Jiggleable, "Bubbles").transform;
                // A single bubble prefab: the plain Sprite registered in RegisterBoard.
                c.BubblePrefabs = new[] { P("Sprite") };
                c.Jiggler = c.Jiggleable.AddComponent<PunchScale>();
                c.Jiggler.Sprite = Child(c.Jiggleable, "Goo");   // the goo jiggles, its height stays
                // With AnimateOnStart false here and both AutoStart flags false below, nothing in
                // the cage animates until something starts it.
                c.Jiggler.AnimateOnStart = false;
                // MoveAround and Rock share the WoblinMover child, so the Wobblin drifts and rocks
                // as one object.
                c.WoblinMover = Child(c.gameObject, "WoblinMover").AddComponent<MoveAround>();
                c.WoblinRocker = c.WoblinMover.gameObject.AddComponent<Rock>();
                c.WoblinMover.AutoStart = c.WoblinRocker.AutoStart = false;
            });
            Prefab<StarProgressGroup>("StarProgressGroup");
            Prefab<UIButton>("WhiteButton", b => b.SetSize(80f, 80f));   // the Wobblin's button: a tap tells of the Goo-hold
            // Each quest Wobblin gets an animated familiar prefab at Prefabs/Wobblins/<type>. The
            // Quests level's PrefabRegistry loads these after the dragon familiars.
            foreach (string name in s_wobblins) Familiar("Wobblins/" + name);
            // The quest's gate at its end: the diploma to earn, and its marker that opens the unlock dialog.
            Prefab<QuestEndPOI>("QuestEndPOI", e =>
            {
                // Diploma and Marker are both toggles, but only the marker is sized (80x80) and
                // wired, to OnTap on the QuestEndPOI.
                e.Diploma = Child(e.gameObject, "Diploma").AddComponent<UIStateToggleBtn>();
                e.Marker = Child(e.gameObject, "Marker").AddComponent<UIStateToggleBtn>();
                e.Marker.SetSize(80f, 80f);
                e.Marker.scriptWithMethodToInvoke = e;
                e.Marker.methodToInvoke = "OnTap";
                e.Glow = Child(e.gameObject, "Glow");
                e.GlowEffect = Child(e.Glow, "GlowEffect").AddComponent<Sprite>();
                e.GlowEffect.gameObject.AddComponent<MeshRenderer>();
            });
            // The gate's dialog: the stars still needed, Unlock (buys a diploma), Ask (friends' diplomas), Play and Close.
            Dialog<UnlockLevelsDialog>(d =>
            {
                // Three sections hang off the dialog: FBSection/FacebookUI for asking friends,
                // PayUnlockSection for paying, and RemainingStarsSection for playing on. Each
                // section's buttons and texts are its children, so deactivating a section hides
                // them too.
                GameObject go = d.gameObject;
                d.DialogTitleText = Text(go, "Title");
                // (250, 400) is the top-right Close spot that most dialogs here share. This one is
                // created with no script or method.
                d.CloseButton = Button(go, "CloseButton", null, null, 250f, 400f);
                d.FBSection = Child(go, "FBSection");
                d.FacebookUI = Child(d.FBSection, "FacebookUI");
                d.AskText = Text(d.FacebookUI, "AskText");
                d.AskNowButton = Button(d.FacebookUI, "AskNowButton", null, null, 0f, 150f);
                Text(d.AskNowButton.gameObject, "Text");
                d.LimitedOfferBanner = Child(d.FacebookUI, "LimitedOfferBanner");
                d.LoadingEgg = Child(go, "LoadingEgg");
                d.PayUnlockSection = Child(go, "PayUnlockSection");
                d.UnlockButton = Button(d.PayUnlockSection, "UnlockButton", null, null, 0f, 0f);
                d.ButtonDiplomaIcon = Child(d.UnlockButton.gameObject, "DiplomaIcon").AddComponent<UIStateToggleBtn>();
                d.RemainingStarsSection = Child(go, "RemainingStarsSection");
                d.PlayButtonIntro = Text(d.RemainingStarsSection, "PlayButtonIntro");
                // Play at (0, -200) in its section sits below Unlock, which is at its section's
                // origin.
                d.PlayButton = Button(d.RemainingStarsSection, "PlayButton", null, null, 0f, -200f);
                d.RedButtonText = Text(d.PlayButton.gameObject, "RedButtonText");
                d.RedButtonSubText = Text(d.PlayButton.gameObject, "RedButtonSubText");
                d.ButtonStarIcon = Child(d.PlayButton.gameObject, "StarIcon");
                d.ButtonWobblinIcon = Child(d.PlayButton.gameObject, "WobblinIcon");
                d.PlaqueDiplomaIcon = Child(go, "PlaqueDiplomaIcon").AddComponent<UIStateToggleBtn>();
                d.LevelProgress = Text(go, "LevelProgress");
                d.CongratsText = Text(go, "CongratsText");
                d.EarnRemainingText = Text(go, "EarnRemainingText");
                d.OrText1 = Child(go, "OrText1"); d.OrText2 = Child(go, "OrText2"); d.Box1 = Child(go, "Box1"); d.Box2 = Child(go, "Box2");
                d.ECreditContainer = Child(go, "ECreditContainer");
                d.ExtraCreditBanner = Child(d.ECreditContainer, "ExtraCreditBanner");
                d.EggstraCreditBanner = Child(d.ECreditContainer, "EggstraCreditBanner");
            });
            // The map's POI has a marker toggle wired to OnTap, the level number, three stars
            // Star0 to Star2 under Stars, and a 60x60 Button behind the marker.
            Prefab<MilestonePOI>("QuestPOI", poi =>
            {
                poi.POIMarker = Child(poi.gameObject, "POIMarker").AddComponent<UIStateToggleBtn>();
                poi.POIMarker.SetSize(80f, 80f);
                poi.POIMarker.scriptWithMethodToInvoke = poi;
                poi.POIMarker.methodToInvoke = "OnTap";
                poi.LevelNumText = Text(poi.gameObject, "LevelNumText");
                poi.StarContainer = Child(poi.gameObject, "Stars");
                // Sprites' default count of three gives Star0, Star1 and Star2 as PackedSprites.
                poi.Stars = Sprites(poi.StarContainer, "Star");
                foreach (PackedSprite star in poi.Stars) star.gameObject.AddComponent<MeshRenderer>();   // EarnStar fades it in
                poi.FacebookPicsPrefab = P("POIFacebookPics");
                poi.POIMarker.gameObject.SetActive(false);   // Load shows it on the map; the admin dialog's POIs take taps on Button
                poi.Button = Child(poi.gameObject, "Button").AddComponent<UIButton>();
                poi.Button.SetSize(60f, 60f);
                poi.Button.transform.localPosition = new Vector3(0f, 0f, 1f);   // behind the marker
            });
            // The quest admin dialog (the menu's Admin button): a POI a milestone, a quest a row; a tap completes those before it.
            // It is laid out for the board's camera, two world units a screen pixel, so it brings one, drawn over the map's
            // and the dialogs' (DialogManager's, depth 10).
            Dialog<QuestAdminDialog>(d =>
            {
                // Each milestone in the admin dialog is a QuestPOI, the same prefab the map's pool
                // holds.
                d.QuestPOIPrefab = P("QuestPOI");
                // On the dialog's two-unit camera, which sits at the dialog's origin, (250, 150)
                // is 125 px right of and 75 px above the screen's centre.
                d.CloseButton = Button(d.gameObject, "CloseButton", null, null, 250f, 150f);
                GameObject camera = Child(d.gameObject, "Camera");
                camera.tag = "MainCamera";
                Camera view = camera.AddComponent<Camera>();
                // orthographicSize is half the view's height, so Screen.height spans twice the
                // screen in world units: a 960-high screen shows y -960 to 960.
                view.orthographicSize = Screen.height;
                view.depth = 11f;
            });
            Prefab<MapTitle>("MapTitle", t =>
            {
                t.MapName = Text(t.gameObject, "MapName");
                t.CongratsText = Text(t.gameObject, "CongratsText");
                t.MapName.gameObject.AddComponent<MeshRenderer>();
                t.CongratsText.gameObject.AddComponent<MeshRenderer>();
                t.Flourish = Child(t.gameObject, "Flourish");
            });
            Prefab<QuestPlayerMarker>("PlayerMarker", m =>
            {
                // Rotator holds MarkerContainer, which holds DragonIcon, so turning Rotator turns
                // the whole marker. The icon's tap calls the marker's OnTap.
                m.Rotator = Child(m.gameObject, "Rotator").transform;
                m.MarkerContainer = Child(m.Rotator.gameObject, "MarkerContainer");
                m.DragonIcon = Child(m.MarkerContainer, "DragonIcon").AddComponent<UIStateToggleBtn>();
                m.DragonIcon.SetSize(80f, 80f);
                m.DragonIcon.scriptWithMethodToInvoke = m;
                m.DragonIcon.methodToInvoke = "OnTap";
            });
            // An objective module is a text and an image holder. Both guide dialogs load it as
            // their ObjectiveModulePrefab.
            Prefab<ObjectiveModule>("ObjectiveModule", m => { m.DialogText = Text(m.gameObject, "DialogText"); m.ImageHolder = Child(m.gameObject, "ImageHolder"); });
            Prefab<UIProgressBar>("ProgressBar");
            Prefab<PackedSprite>("Products/RUNIC_HAMMER");
            Prefab<FacebookOfferMessage>("Offers/FacebookOfferMessage", m =>
            {
                m.MessageText = Text(m.gameObject, "MessageText");
                m.OfferImage = Child(m.gameObject, "OfferImage");
                m.MessageButton = Child(m.gameObject, "MessageButton").AddComponent<UIButton>();   // the message, right of its origin
                // 400 wide and centred at x 200, the button spans x 0 to 400 from the message's
                // origin.
                m.MessageButton.SetSize(400f, 100f);
                m.MessageButton.transform.localPosition = new Vector3(200f, 0f, 0f);
                SceneUtils.SetLayerRecursively(m.transform, "Dialogs");   // it shows in dialogs
            });
            Prefab<LevelLeaderboards>("LevelLeaderboards", l =>
            {
                l.FacebookButton = Button(l.gameObject, "FacebookButton", null, null, 0f, 0f).gameObject;   // Connect, or Invite
                l.FacebookButtonText = Text(l.FacebookButton, "Text");
                // The field keeps ConnectDescription's GameObject rather than its SpriteText.
                l.ConnectDescription = Text(l.gameObject, "ConnectDescription").gameObject;
                l.LoadingEgg = Child(l.gameObject, "LoadingEgg");
                l.LeaderboardSlotPrefab = P("LeaderboardSlot");
                SceneUtils.SetLayerRecursively(l.transform, "Dialogs");   // it shows in dialogs, as its slots
            });
            // The milestone's level before it is played: its Play button (at the screen's centre) starts the game. In its
            // frame (220 above), the dragon's button and its swap button at the right pick another dragon, and a row below
            // Play holds the boosters to take along (rainbow, stripe and swirl, dragon power): a tap picks one, or offers it.
            Prefab<LevelInfoDialog>("LevelInfoDialog", d =>
            {
                // Every part sits in Frame except PlayButton, which is a child of the dialog
                // itself at its origin. Moving Frame leaves Play where it is.
                d.Frame = Child(d.gameObject, "Frame");
                d.LevelId = Text(d.Frame, "LevelId");
                d.LevelTitle = Text(d.Frame, "LevelTitle");
                d.ClockIcon = Child(d.Frame, "ClockIcon");
                d.AchievedStars = Sprites(d.Frame, "Star");
                d.OptionsHolder = Child(d.Frame, "Options");
                // Options sits 330 below Frame's origin, and the three boosters at x -220, 0 and
                // 220 make a row across it.
                d.OptionsHolder.transform.localPosition = new Vector3(0f, -330f, 0f);
                d.RainbowBooster = Booster(d.OptionsHolder, "RainbowBooster", BoosterType.RAINBOW, -220f);
                d.StripeSwirlBooster = Booster(d.OptionsHolder, "StripeSwirlBooster", BoosterType.EGGS, 0f);
                d.DragonBooster = Booster(d.OptionsHolder, "DragonBooster", BoosterType.DRAGON_POWER, 220f);
                // Reads the BoosterPanel back off each returned object in rainbow,
                // stripe-and-swirl, dragon-power order, so Panels lines up with the three fields
                // above.
                d.Panels = new[] { d.RainbowBooster, d.StripeSwirlBooster, d.DragonBooster }.Select(b => b.GetComponent<BoosterPanel>()).ToArray();
                d.DragonContainer = Child(d.Frame, "DragonContainer");
                d.ProgressBarHolder = Child(d.Frame, "ProgressBarHolder");
                // Enumerable.Repeat evaluates P once, so all seven entries hold the same
                // ProgressBar reference.
                d.ProgressBarPrefabs = Enumerable.Repeat(P("ProgressBar"), 7).ToArray();
                d.DragonName = Text(d.Frame, "DragonName");
                d.DragonLevel = Text(d.Frame, "DragonLevel");
                d.DragonButton = Button(d.Frame, "DragonButton", d, "OnDragonClick", -180f, 100f).gameObject;
                // Both the dragon and its swap button call OnDragonClick, at (-180, 100) and (180,
                // 0) in Frame.
                d.SwapDragonButton = Button(d.Frame, "SwapDragonButton", d, "OnDragonClick", 180f, 0f).gameObject;   // its y by the dragon's age
                d.PlayButton = Button(d.gameObject, "PlayButton", d, "OnContinue", 0f, 0f).gameObject;
                d.LeaderboardsPrefab = P("LevelLeaderboards");
            });
            // A map's or a campaign's download: fetching, then on failure its Try Again and Close buttons.
            Prefab<MapDownloadDialog>("MapDownloadDialog", d =>
            {
                // Headmaster, both texts and both buttons are siblings of Frame under the dialog,
                // not children of it.
                d.Frame = Child(d.gameObject, "Frame");
                d.Headmaster = Child(d.gameObject, "Headmaster");
                d.FetchingText = Text(d.gameObject, "FetchingText");
                d.FailText = Text(d.gameObject, "FailText");
                d.TryAgainButton = Button(d.gameObject, "TryAgainButton", d, "OnTryAgain", 0f, -200f).gameObject;
                d.CloseButton = Button(d.gameObject, "CloseButton", d, "OnExit", 250f, 400f);
            });
            // The Book of Chapters: a row a campaign, its buttons' Data the campaign (a tap on the row or its Play opens it).
            Prefab<CampaignRow>("CampaignRow", r =>
            {
                // The 500x100 row spans x -250 to 250. Play, 140x80 at x 180 and z -1, covers x
                // 110 to 250 over the row's right end.
                r.Title = Text(r.gameObject, "Title");
                r.Description = Text(r.gameObject, "Description");
                r.RowButton = Child(r.gameObject, "RowButton").AddComponent<UIButton>();
                r.RowButton.SetSize(500f, 100f);
                r.PlayButton = Child(r.gameObject, "PlayButton").AddComponent<UIButton>();
                r.PlayButton.SetSize(140f, 80f);
                r.PlayButton.transform.localPosition = new Vector3(180f, 0f, -1f);   // in front of the row
                r.UnlockIcon = Child(r.gameObject, "UnlockIcon");
            });
            Dialog<QuestCampaignsDialog>(d =>
            {
                // Centred at y -200 with a height of 400, the list's area spans y -400 to 0. The
                // 100-high rows fill it four at a time.
                d.List = ScrollList(d.gameObject, -200f, 400f);   // four rows
                d.CampaignRow = P("CampaignRow");
                d.CloseButton = Button(d.gameObject, "CloseButton", null, null, 250f, 400f);
            });
            // Dialog<T> registers this at Dialogs/GuideBasicDialog without the Prefabs/ prefix.
            // For that reason the board's BoardGuideManager loads it through Host.LoadPrefab, not
            // P.
            Dialog<GuideBasicDialog>(d =>
            {
                d.Frame = Child(d.gameObject, "Frame");
                d.Background = Child(d.gameObject, "Background");
                d.ObjectiveModulePrefab = P("ObjectiveModule");
                d.AnywhereClosesText = Text(d.gameObject, "AnywhereClosesText");
                d.SkipButton = Child(d.gameObject, "SkipButton").AddComponent<UIButton>();
                d.ClickBlocker = Child(d.gameObject, "ClickBlocker").AddComponent<UIButton>();
                d.Headmaster = Child(d.gameObject, "Headmaster");
            });
        }

        // The store's dialogs: a product's purchase (its price on the green button, which buys and then closes it),
        // out of lives (buy, ask, close), a dragon unlocked and the dragon select.
        static void RegisterStore()
        {
            // The main item's image and count sit in ImageContainer, with an optional bonus item
            // in BonusImageContainer beside it, then the green buy button with its text and price,
            // and Close.
            Dialog<ItemUnlockDialog>(d =>
            {
                GameObject go = d.gameObject;
                d.Frame = Child(go, "Frame");
                d.Headmaster = Child(go, "Headmaster");
                d.Title = Text(go, "Title");
                d.Subtitle = Text(go, "Subtitle");
                d.AdTipText = Text(go, "AdTipText");
                d.ImageContainer = Child(go, "ImageContainer");
                d.ImageHolder = Child(d.ImageContainer, "ImageHolder");
                d.ItemCountContainer = Child(d.ImageContainer, "ItemCountContainer");
                d.ItemCount = Text(d.ItemCountContainer, "ItemCount");
                d.IconButton = Child(d.ImageContainer, "IconButton").AddComponent<UIButton>();
                d.BonusMainItemPosition = Child(go, "BonusMainItemPosition").transform;
                d.BonusImageContainer = Child(go, "BonusImageContainer");
                d.BonusImageHolder = Child(d.BonusImageContainer, "BonusImageHolder");
                d.BonusCountContainer = Child(d.BonusImageContainer, "BonusCountContainer");
                d.BonusCount = Text(d.BonusCountContainer, "BonusCount");
                d.PlusIcon = Child(go, "PlusIcon");
                // Green at (0, -200) and Close are made with no handler here, and the item
                // dialog's script has to wire them.
                d.GreenButton = Button(go, "GreenButton", null, null, 0f, -200f);
                d.GreenButtonText = Text(d.GreenButton.gameObject, "GreenButtonText");
                d.PriceText = Text(d.GreenButton.gameObject, "PriceText");
                d.LoadingEgg = Child(go, "LoadingEgg");
                d.CloseButton = Button(go, "CloseButton", null, null, 250f, 400f);
            });
            // Buy lives under Purchase and Ask lives under Facebook, so hiding either section
            // hides its button. Buy, Ask and Close call the dialog's Buy, Ask and Close.
            Dialog<OutOfLivesDialog>(d =>
            {
                GameObject go = d.gameObject;
                d.Facebook = Child(go, "Facebook");
                d.Purchase = Child(go, "Purchase");
                // The buy button isn't stored. Only its method name ties it to the dialog.
                Button(d.Purchase, "BuyButton", d, "Buy", 0f, 0f);
                d.AskButton = Button(d.Facebook, "AskButton", d, "Ask", 0f, -100f);
                Text(d.AskButton.gameObject, "Text");
                Button(go, "CloseButton", d, "Close", 250f, 400f);
                d.TimeText = Text(go, "TimeText");
                d.HeaderText = Text(go, "HeaderText");
                d.Heart = Child(go, "Heart").AddComponent<PackedSprite>();
                d.LoadingEgg = Child(go, "LoadingEgg");
            });
            Dialog<UnlockDragonDialog>(d =>
            {
                GameObject go = d.gameObject;
                d.Headmaster = Child(go, "Headmaster");
                d.Title = Text(go, "Title");
                d.Subtitle = Text(go, "Subtitle");
                d.DragonLocation = Child(go, "DragonLocation").transform;
                d.DragonHeadshot = Child(go, "DragonHeadshot").AddComponent<PackedSprite>();
                // The confetti is the shared particle prefab at Effects/Effect.
                d.ConfettiPrefab = P("Effects/Effect");
                d.GreenButton = Button(go, "GreenButton", null, null, 0f, -200f);
                d.GreenButtonText = Text(d.GreenButton.gameObject, "GreenButtonText");
                d.CloseButton = Button(go, "CloseButton", null, null, 250f, 400f);
            });
            // The dragon select: a dragon at a time (the arrows at the sides go through them), its Use button (Buy, or
            // Locked, when not owned) below and Close (top right).
            Prefab<DragonSelectDialog>("Dialogs/DragonSelectDialog", d =>
            {
                // The arrows sit at x -250 and 250 from the dialog's centre. Three action buttons
                // are stacked at (0, -250): Green and Blue both call OnAction, and Disabled calls
                // nothing.
                GameObject go = d.gameObject;
                d.Frame = Child(go, "Frame");
                d.OptionsContainer = Child(d.Frame, "Options");
                d.DragonSelectPanelPrefab = P("Dialogs/DragonSelectPanel");
                d.SelectionDotPrefab = P("Dialogs/DragonSelectDot");
                d.LockedIcon = Child(d.Frame, "LockedIcon");
                d.PreviousArrow = Button(go, "PreviousArrow", d, "OnPreviousPressed", -250f, 0f).gameObject;
                d.NextArrow = Button(go, "NextArrow", d, "OnNextPressed", 250f, 0f).gameObject;
                d.DragonName = Text(d.Frame, "DragonName");
                d.DragonAbilityText = Text(d.Frame, "DragonAbilityText");
                d.DragonLikesText = Text(d.Frame, "DragonLikesText");
                d.DragonUnlockSection = Child(d.Frame, "DragonUnlockSection");
                d.DragonUnlockText = Text(d.DragonUnlockSection, "DragonUnlockText");
                d.RedRibbon = Child(d.DragonUnlockSection, "RedRibbon");
                d.GreenRibbon = Child(d.DragonUnlockSection, "GreenRibbon");
                // Built by hand because Button makes a UIButton and this field needs a
                // UIActionBtn. Its 200x80 size matches Button's.
                d.GreenButton = Child(go, "GreenButton").AddComponent<UIActionBtn>();
                d.GreenButton.SetSize(200f, 80f);
                d.GreenButton.transform.localPosition = new Vector3(0f, -250f, 0f);
                d.GreenButton.scriptWithMethodToInvoke = d;
                d.GreenButton.methodToInvoke = "OnAction";
                d.ButtonText = Text(d.GreenButton.gameObject, "ButtonText");
                d.BlueButton = Button(go, "BlueButton", d, "OnAction", 0f, -250f);
                d.DisabledButton = Button(go, "DisabledButton", null, null, 0f, -250f);
                d.DisabledButtonText = Text(d.DisabledButton.gameObject, "DisabledButtonText");
                Button(go, "CloseButton", d, "OnClose", 250f, 400f);
                d.PerchDragonContainer = Child(d.Frame, "PerchDragonContainer");
                d.PerchDragonLevel = Text(d.Frame, "PerchDragonLevel");
                d.LoadingEgg = Child(go, "LoadingEgg");
                d.DragonRune = Child(d.Frame, "DragonRune").AddComponent<PackedSprite>();
                // Seven references to one ProgressBar prefab, as in the level info dialog.
                d.ProgressBarPrefabs = Enumerable.Repeat(P("ProgressBar"), 7).ToArray();
                d.ProgressBarHolder = Child(d.Frame, "ProgressBarHolder");
            });
            // A panel is made per dragon: a Label, an unsized UIActionBtn and an ImageHolder. Only
            // the holder is stored.
            Prefab<DragonSelectPanel>("Dialogs/DragonSelectPanel", p =>
            {
                Text(p.gameObject, "Label");
                Child(p.gameObject, "Button").AddComponent<UIActionBtn>();
                p.ImageHolder = Child(p.gameObject, "ImageHolder");
            });
            Prefab<UIStateToggleBtn>("Dialogs/DragonSelectDot");
            // Seven image prefabs, each a bare PackedSprite at
            // Prefabs/Dialogs/DragonSelectImages/<name>.
            foreach (string dragon in new[] { "Blue", "Green", "Orange", "Red", "Violet", "White", "Bone" })
                Prefab<PackedSprite>("Dialogs/DragonSelectImages/" + dragon);   // DragonConfig's dragons, by id
        }

        // The services' dialogs: the error message, settings (the puns toggle, the story, the website and support), the game
        // menu's how to play and exit, and the message of the day.
        static void RegisterServices()
        {
            // Three how-to page children, plus Next at (0, -300) and Close. Neither button is
            // wired here.
            Dialog<HowToPlayDialog>(d =>
            {
                d.TitleText = Text(d.gameObject, "TitleText");
                d.SubtitleText = Text(d.gameObject, "SubtitleText");
                d.Headmaster = Child(d.gameObject, "Headmaster");
                d.HowToMatch3 = Child(d.gameObject, "HowToMatch3");
                d.HowToCombinations = Child(d.gameObject, "HowToCombinations");
                d.HowToSpecialEggs = Child(d.gameObject, "HowToSpecialEggs");
                d.NextButton = Button(d.gameObject, "NextButton", null, null, 0f, -300f);
                d.CloseButton = Button(d.gameObject, "CloseButton", null, null, 250f, 400f);
            });
            Dialog<ExitConfirmationDialog>(d =>   // the board menu's Back: Exit goes back to the map, Cancel plays on
            {
                d.Headmaster = Child(d.gameObject, "Headmaster");
                // Exit is at the dialog's centre and Cancel is 200 below it.
                Button(d.gameObject, "ExitButton", d, "OnExit", 0f, 0f);
                Button(d.gameObject, "CancelButton", d, "OnCancel", 0f, -200f);
            });
            Dialog<ErrorDialog>(d =>   // something went wrong: OK goes on (to the map, from the board)
            {
                d.Headmaster = Child(d.gameObject, "Headmaster");
                d.ErrorMessageText = Text(d.gameObject, "ErrorMessageText");
                Button(d.gameObject, "OKButton", d, "OnOK", 0f, -200f);
            });
            Dialog<SettingsDialog>(script =>
            {
                // The picture is a clone, not a reference: Instantiate copies the POIFacebookPic
                // prefab into the dialog, so each settings dialog gets its own picture object.
                GameObject dialog = script.gameObject;
                script.PlayerName = Text(dialog, "PlayerName");
                script.FacebookPic = Instantiate("POIFacebookPic", dialog).GetComponent<POIFacebookPic>();
                script.LoggedInText = Text(dialog, "LoggedInText").gameObject;
                // Close on this dialog calls AnimateOut on the settings script.
                script.CloseButton = Button(dialog, "CloseButton", script, "AnimateOut", 250f, 400f);
                // A 200x80 puns toggle that calls OnPunsPressed. No states are set here, unlike
                // Checkbox's Checked and Unchecked.
                script.PunCheckbox = Child(dialog, "PunCheckbox").AddComponent<UIStateToggleBtn>();
                script.PunCheckbox.SetSize(200f, 80f);
                script.PunCheckbox.scriptWithMethodToInvoke = script;
                script.PunCheckbox.methodToInvoke = "OnPunsPressed";
                script.PunText = Text(dialog, "PunText");
                script.Version = Text(dialog, "Version");
                // Story at the top left (-250, 400), Website and Support side by side at y -300.
                Button(dialog, "StoryButton", script, "OnStory", -250f, 400f);
                Button(dialog, "WebsiteButton", script, "OnWebsite", -150f, -300f);
                Button(dialog, "SupportButton", script, "OnSupportPressed", 150f, -300f);
            });
            // Registered through Prefab, so it lives at Prefabs/Dialogs/MOTDDialog, unlike the
            // Dialog<T> dialogs under Dialogs/.
            Prefab<MOTDDialog>("Dialogs/MOTDDialog", script =>
            {
                GameObject dialog = script.gameObject;
                script.Image = Child(dialog, "Image").AddComponent<SimpleSprite>();
                script.MaxSize = new Vector2(560f, 700f);
                // The CTA button's Text child is stored as ButtonText, and the button itself isn't
                // kept.
                script.ButtonText = Text(Button(dialog, "CTAButton", script, "OnCTA", 0f, -380f).gameObject, "Text");
                Button(dialog, "CloseButton", script, "OnClose", 250f, 400f);
            });
        }

        // Friends: the inbox, giving lives, the invite prompt, the Facebook offer and the friend selector (dialogs with their
        // rows), the friends' pictures on the map, and the leaderboards' slots and rows. Pictures are blank placeholders.
        static void RegisterFriends()
        {
            // The inbox, give-life and friend-selector rows share FriendRow's children under
            // Container, plus their own extras. The out arguments write straight into each row's
            // fields.
            Prefab<InboxRow>("InboxRow", r =>
            {
                r.Container = Child(r.gameObject, "Container");
                r.InviteButton = Button(r.gameObject, "InviteButton", r, "OnInvite", 0f, 0f).gameObject;
                // FriendRow fills all seven fields. RowBg goes under the row and the rest go under
                // Container.
                FriendRow(r.gameObject, r.Container, out r.Checkbox, out r.DefaultFBPic, out r.ProfilePicContainer, out r.PictureFrame, out r.RowButton, out r.RowBg, out r.PlayerName);
                r.SentIcons = Child(r.Container, "SentIcons");
                // SentIcons is a toggle with no states set.
                r.SentIcons.AddComponent<UIStateToggleBtn>();
                r.Description = Text(r.Container, "Description");
            });
            Prefab<GiveLifeRow>("GiveLifeRow", r =>
            {
                r.Container = Child(r.gameObject, "Container");
                FriendRow(r.gameObject, r.Container, out r.Checkbox, out r.DefaultFBPic, out r.ProfilePicContainer, out r.PictureFrame, out r.RowButton, out r.RowBg, out r.PlayerName);
                r.Description = Text(r.Container, "Description");
            });
            Prefab<MFSRow>("MFSRow", r =>
            {
                r.Container = Child(r.gameObject, "Container");
                FriendRow(r.gameObject, r.Container, out r.Checkbox, out r.DefaultFBPic, out r.ProfilePicContainer, out r.PictureFrame, out r.RowButton, out r.RowBg, out r.PlayerName);
            });
            // The inbox: Select All (top left), Accept (bottom), Close (top right); with no message, Connect or Invite.
            Dialog<InboxDialog>(d =>
            {
                GameObject go = d.gameObject;
                // The list covers y -300 to 0, which holds three 100-high rows. Confirm at -380
                // sits 80 below the list's bottom edge.
                d.List = ScrollList(go, -150f, 300f);   // three rows, above Accept
                d.InboxRow = P("InboxRow");
                d.CloseButton = Button(go, "CloseButton", null, null, 250f, 400f);
                d.ConfirmButton = Button(go, "ConfirmButton", null, null, 0f, -380f).gameObject;
                d.LoadingEgg = Child(go, "LoadingEgg");
                // Select All at (-200, 300), with its SelectAllToggle checkbox starting Unchecked.
                d.SelectAllButton = Button(go, "SelectAllButton", null, null, -200f, 300f);
                d.SelectAllToggle = Checkbox(go, "SelectAllToggle");
                d.SelectAllText = Child(go, "SelectAllText");
                d.EmptyInboxText = Child(go, "EmptyInboxText");
                d.AskButton = Button(go, "AskButton", d, "OnAsk", 0f, -85f);
                // The ask button's spriteText points at its own Text child.
                d.AskButton.spriteText = Text(d.AskButton.gameObject, "Text");
                d.AskPrompt = Text(go, "AskPrompt");
                d.EmptyRule = Child(go, "EmptyRule");
            });
            // Mirrors the inbox's layout: the same list area, the same Confirm and Select All
            // spots and the same checkbox.
            Dialog<GiveLivesDialog>(d =>
            {
                GameObject go = d.gameObject;
                d.List = ScrollList(go, -150f, 300f);   // three rows, above Send
                d.RowPrefab = P("GiveLifeRow");
                d.CloseButton = Button(go, "CloseButton", null, null, 250f, 400f);
                d.ConfirmButton = Button(go, "ConfirmButton", null, null, 0f, -380f).gameObject;
                d.SelectAllButton = Button(go, "SelectAllButton", null, null, -200f, 300f);
                d.SelectAllToggle = Checkbox(go, "SelectAllToggle");
                d.SelectAllText = Child(go, "SelectAllText");
            });
            Dialog<InvitePromptDialog>(d =>
            {
                // Invite and Close, both wired to the dialog's own methods.
                Button(d.gameObject, "InviteButton", d, "OnInvite", 0f, -200f);
                Button(d.gameObject, "CloseButton", d, "OnClose", 250f, 400f);
            });
            // Frame holds the title, hammer count, banner and three bullet texts. Connect and the
            // loading egg sit outside it.
            Dialog<FacebookOfferDialog>(d =>
            {
                GameObject go = d.gameObject;
                d.Frame = Child(go, "Frame");
                d.Title = Text(d.Frame, "Title");
                d.HammerIconCount = Text(d.Frame, "HammerIconCount");
                d.GreenBannerText = Text(d.Frame, "GreenBannerText");
                d.Bullet1Text = Text(d.Frame, "Bullet1Text");
                d.Bullet2Text = Text(d.Frame, "Bullet2Text");
                d.Bullet3Text = Text(d.Frame, "Bullet3Text");
                d.ConnectButton = Button(go, "ConnectButton", null, null, 0f, -200f);
                d.ButtonText = Text(d.ConnectButton.gameObject, "ButtonText");
                d.LoadingEgg = Child(go, "LoadingEgg");
            });
            // The friend selector of invites and requests: Send (bottom), Close (top right).
            Prefab<MFSDialog>("Dialogs/MFSDialog", d =>
            {
                GameObject go = d.gameObject;
                d.List = ScrollList(go, -150f, 300f);   // three rows, above Send
                // The search field is a UITextField with an unstored Text child.
                d.InputField = Child(go, "InputField").AddComponent<UITextField>();
                Text(d.InputField.gameObject, "Text");
                // The tall and short row fields both load the same MFSRow prefab.
                d.TallRowPrefab = d.ShortRowPrefab = P("MFSRow");
                d.TitleText = Text(go, "TitleText");
                // Send calls OnSend at (0, -380), and its Text child is stored as ButtonText.
                d.ButtonText = Text(Button(go, "SendButton", d, "OnSend", 0f, -380f).gameObject, "ButtonText");
                Button(go, "CloseButton", d, "OnClose", 250f, 400f);
                d.SearchClearButton = Child(go, "SearchClearButton");
                d.ThrottleMessage = Text(go, "ThrottleMessage");
                // Three tab toggles, All, Game and Last Sent, plus disabled children for the last
                // two.
                d.AllFriends = Child(go, "AllFriends").AddComponent<UIStateToggleBtn>();
                d.GameFriends = Child(go, "GameFriends").AddComponent<UIStateToggleBtn>();
                d.LastSent = Child(go, "LastSent").AddComponent<UIStateToggleBtn>();
                d.GameFriendsDisabled = Child(go, "GameFriendsDisabled");
                d.LastSentDisabled = Child(go, "LastSentDisabled");
            });
            // A friend's picture on the map: a ProfilePic SimpleSprite, a frame, a default picture
            // and a name object.
            Prefab<POIFacebookPic>("POIFacebookPic", p =>
            {
                p.ProfilePicContainer = Child(p.gameObject, "ProfilePic");
                p.ProfilePicContainer.AddComponent<SimpleSprite>();
                p.PlayerFrame = Child(p.gameObject, "PlayerFrame");
                p.DefaultFBPic = Child(p.gameObject, "DefaultFBPic");
                p.PlayerName = Text(p.gameObject, "PlayerName").gameObject;
            });
            // Loads POIFacebookPic when it is built, so loading a MilestonePOI's
            // FacebookPicsPrefab pulls in both.
            Prefab<POIFacebookPics>("POIFacebookPics", p =>
            {
                p.POIFBPicPrefab = P("POIFacebookPic");
                p.PicFrameTrail = Child(p.gameObject, "PicFrameTrail");
                p.FacebookIcon = Child(p.gameObject, "FacebookIcon");
                p.ExpandButton = Child(p.gameObject, "ExpandButton").AddComponent<UIButton>();
            });
            // A slot sits on the Dialogs layer with a SendLifeButton at its picture's corner.
            Prefab<LeaderboardSlot>("LeaderboardSlot", s =>
            {
                s.ProfilePicContainer = Child(s.gameObject, "ProfilePic");
                s.ProfilePicContainer.AddComponent<SimpleSprite>();
                s.DefaultFBPic = Child(s.gameObject, "DefaultFBPic");
                s.LeaderboardPosition = Text(s.gameObject, "Position").gameObject;
                s.PlayerName = Text(s.gameObject, "PlayerName").gameObject;
                s.PlayerScoreText = Text(s.gameObject, "Score").gameObject;
                s.SendLifeButton = SendLifeButton(s.gameObject);
                SceneUtils.SetLayerRecursively(s.transform, "Dialogs");
            });
            // Unlike a slot, a row keeps a new object's default layer and adds a frame, a row
            // button, a star-total symbol and a RowBg toggle.
            Prefab<LeaderboardRow>("LeaderboardRow", r =>
            {
                r.ProfilePicContainer = Child(r.gameObject, "ProfilePic");
                r.ProfilePicContainer.AddComponent<SimpleSprite>();
                r.DefaultFBPic = Child(r.gameObject, "DefaultFBPic");
                r.PictureFrame = Child(r.gameObject, "PictureFrame");
                r.LeaderboardPosition = Text(r.gameObject, "Position").gameObject;
                r.PlayerName = Text(r.gameObject, "PlayerName").gameObject;
                r.PlayerScoreText = Text(r.gameObject, "Score").gameObject;
                r.SendLifeButton = SendLifeButton(r.gameObject);
                r.RowButton = Child(r.gameObject, "RowButton").AddComponent<UIButton>();
                r.StarTotalSymbol = Child(r.gameObject, "StarTotalSymbol");
                r.RowBg = Child(r.gameObject, "RowBg").AddComponent<UIStateToggleBtn>();
            });
            Prefab<PackedSprite>("Quests/GlobalLeaderboardTray");
        }

        // A booster's panel in the level info dialog at x in its row: its button, count and icons.
        static GameObject Booster(GameObject parent, string name, BoosterType type, float x)
        {
            // The panel's booster type and x are set before its button and icons are made. The x
            // values come from the level info dialog: -220, 0 and 220.
            BoosterPanel panel = Child(parent, name).AddComponent<BoosterPanel>();
            panel.BoosterType = type;
            panel.transform.localPosition = new Vector3(x, 0f, 0f);
            // The button is 200x80 at the panel's centre and has no handler here.
            panel.Button = Button(panel.gameObject, "Button", null, null, 0f, 0f);
            panel.CountText = Text(panel.gameObject, "CountText");
            panel.SelectedIcon = Child(panel.gameObject, "SelectedIcon");
            panel.BuyIcon = Child(panel.gameObject, "BuyIcon");
            panel.LockIcon = Child(panel.gameObject, "LockIcon");
            return panel.gameObject;
        }

        // A friend's heart, at the bottom right of the friend's picture: a tap sends the friend a life.
        static UIButton SendLifeButton(GameObject parent)
        {
            // 80x80, placed 80 right of and 80 below the parent's origin, at z -1 in front of it.
            UIButton button = Child(parent, "SendLifeButton").AddComponent<UIButton>();
            button.SetSize(80f, 80f);
            button.transform.localPosition = new Vector3(80f, -80f, -1f);
            return button;
        }

        // A friend's row: its checkbox (Checked, Unchecked), picture, name and the button that checks it.
        static void FriendRow(GameObject row, GameObject container, out GameObject checkbox, out GameObject defaultPic, out GameObject pic,
            out GameObject frame, out UIButton button, out GameObject bg, out SpriteText name)
        {
            // The checkbox starts Unchecked. The field receives its GameObject, not the toggle.
            checkbox = Checkbox(container, "Checkbox").gameObject;
            defaultPic = Child(container, "DefaultFBPic");
            pic = Child(container, "ProfilePic");
            pic.AddComponent<SimpleSprite>();
            frame = Child(container, "PictureFrame");
            // The 500x100 row button gives each row the 100-unit height that the list heights of
            // 300 and 400 hold three or four of.
            button = Child(container, "RowButton").AddComponent<UIButton>();
            button.SetSize(500f, 100f);
            // RowBg is a child of the row, not of Container, so moving Container leaves the
            // background in place.
            bg = Child(row, "RowBg");
            bg.AddComponent<PackedSprite>();
            name = Text(container, "PlayerName");
        }

        // A scroll list whose viewable area, 600 wide and the given height, is centred at y: its rows start at the area's top.
        static UIScrollList ScrollList(GameObject parent, float y, float height)
        {
            // y is the list's centre. For example, y -150 with height 300 gives an area from -300
            // to 0, 600 wide.
            UIScrollList list = Child(parent, "List").AddComponent<UIScrollList>();
            list.transform.localPosition = new Vector3(0f, y, 0f);
            list.viewableArea = new Vector2(600f, height);
            return list;
        }

        // A dialog that DialogManager opens: the prefab at "Dialogs/" + its class name.
        static void Dialog<T>(Action<T> set) where T : Component { Asset("Dialogs/" + typeof(T).Name, set); }

        /// <summary>
        /// A two-state toggle whose states are Checked then Unchecked, set to Unchecked before it
        /// is returned.
        /// </summary>
        static UIStateToggleBtn Checkbox(GameObject parent, string name)
        {
            UIStateToggleBtn box = Child(parent, name).AddComponent<UIStateToggleBtn>();
            box.states = new[] { "Checked", "Unchecked" };
            box.SetToggleState("Unchecked");
            return box;
        }

        /// <summary>
        /// Looks the level up and runs its builder. An unknown name returns false with nothing
        /// built or logged. A known name logs "player: level &lt;name&gt;" first and returns true
        /// even when its builder makes nothing, as Transition's does.
        /// </summary>
        public static bool Build(string level)
        {
            if (!s_levels.TryGetValue(level, out Action build)) return false;
            Console.WriteLine("player: level " + level);
            build();
            return true;
        }

        // The player's "choose LABEL" line: presses the debug menu's button of that label.
        public static void Choose(string label)
        {
            // Press returns false when no debug menu button has that label, and only then is the
            // message logged.
            if (!ChaosUnity.ProtoUI.ProtoUIManager.Press(label)) Console.WriteLine("player: no debug menu button \"" + label + "\"");
        }

        /// <summary>
        /// An active root: a component added to it wakes inside AddComponent, before any field
        /// assigned on a later line.
        /// </summary>
        static GameObject Root(string name) { return new GameObject(name); }

        // A root object as a scene holds it: its components and fields are set before it wakes.
        static GameObject Scene(string name, Action<GameObject> build)
        {
            // Deactivating the root before build keeps every component and child made inside build
            // asleep. SetActive(true) then wakes them with their fields already set. Without this,
            // Awake would run inside each AddComponent while the fields are still empty.
            var root = new GameObject(name);
            root.SetActive(false);
            build(root);
            root.SetActive(true);
            return root;
        }

        // A camera tagged MainCamera that shows one world unit a screen pixel, the screen's centre at the origin, from
        // in front of the level's objects.
        static GameObject MainCamera(GameObject parent)
        {
            // z -1000 places the camera 1000 in front of objects at z 0. orthographicSize is half
            // the view's height, so Screen.height / 2 gives one unit a pixel: 480 on a 960-high
            // screen, spanning y -480 to 480.
            GameObject camera = Child(parent, "Camera");
            camera.tag = "MainCamera";
            camera.transform.localPosition = new Vector3(0f, 0f, -1000f);
            camera.AddComponent<Camera>().orthographicSize = Screen.height / 2f;
            return camera;
        }

        /// <summary>
        /// A SpriteText on a new child with the given name.
        /// </summary>
        static SpriteText Text(GameObject parent, string name) { return Child(parent, name).AddComponent<SpriteText>(); }

        // A 200x80 button at (x, y) in world units that invokes method on script when tapped.
        static UIButton Button(GameObject parent, string name, MonoBehaviour script, string method, float x, float y)
        {
            // Buttons passed null for script and method get no handler here. Every button made
            // here is 200x80 at z 0.
            UIButton button = Child(parent, name).AddComponent<UIButton>();
            button.SetSize(200f, 80f);
            // The position is local to parent and set after parenting, so it replaces whatever
            // offset Child left.
            button.transform.localPosition = new Vector3(x, y, 0f);
            button.scriptWithMethodToInvoke = script;
            button.methodToInvoke = method;
            return button;
        }

        // The map's and the board's menu, its icon at screen (70, 880): open, its buttons drop down at screen x 70, 114 pixels
        // apart: Help at y 681, Sound, Music, Back, Admin (Achievements above Help when connected, the rest 66 lower). A press
        // on the dimmed background closes it.
        static void Menu(GameObject camera, GameController game, Vector3 at)
        {
            GameObject go = Child(camera, "Menu");   // at the world's origin while its children are made, then placed
            go.AddComponent<UIButton>().SetSize(100f, 100f);
            // Game is null on the map's menu and is the board's GameController on the board's
            // menu.
            MenuDropdownController menu = go.AddComponent<MenuDropdownController>();
            menu.Game = game;
            menu.YShowOffset = -400f;
            menu.Ribbon = Child(go, "Ribbon");
            menu.Blocker = Child(go, "Blocker");
            menu.ButtonHolder = Child(menu.Ribbon, "ButtonHolder");
            // All six buttons are made at (0, 0) in ButtonHolder with no handlers.
            menu.AchievementButton = Button(menu.ButtonHolder, "AchievementButton", null, null, 0f, 0f);
            menu.HelpButton = Button(menu.ButtonHolder, "HelpButton", null, null, 0f, 0f);
            // Sound and Music are 200x80 toggles with two states each, listed on then off.
            menu.SoundButton = Child(menu.ButtonHolder, "SoundButton").AddComponent<UIStateToggleBtn>();
            menu.MusicButton = Child(menu.ButtonHolder, "MusicButton").AddComponent<UIStateToggleBtn>();
            menu.SoundButton.SetSize(200f, 80f);
            menu.MusicButton.SetSize(200f, 80f);
            menu.SoundButton.states = new[] { "SoundOn", "SoundOff" };
            menu.MusicButton.states = new[] { "MusicOn", "MusicOff" };
            menu.BackButton = Button(menu.ButtonHolder, "BackButton", null, null, 0f, 0f);
            menu.AdminButton = Button(menu.ButtonHolder, "AdminButton", null, null, 0f, 0f);
            // Buttons holds the six GameObjects in the same order as the drop-down in the menu's
            // comment.
            menu.Buttons = new AutoSpriteControlBase[] { menu.AchievementButton, menu.HelpButton, menu.SoundButton, menu.MusicButton, menu.BackButton, menu.AdminButton }.Select(b => b.gameObject).ToArray();
            menu.CenteredTitleText = Text(go, "CenteredTitleText");
            menu.CenteredSubtitleText = Text(go, "CenteredSubtitleText");
            menu.TitleFlourish = Child(go, "TitleFlourish");
            menu.UpArrow = Child(go, "UpArrow");
            menu.DimBackground = Child(go, "DimBackground");
            menu.DimBackground.AddComponent<MeshRenderer>();
            menu.DimBackground.AddComponent<UIButton>().SetSize(674f, 1011f);   // the whole screen, behind the buttons
            // On the map's menu at (-250, 400) under the one-unit camera, the dim centre lands 13
            // right of and 21 below the screen's centre. At 674x1011 it spans x -324 to 350 and y
            // -526 to 485, past a 640x960 screen's edges. z 10 keeps it behind the buttons.
            menu.DimBackground.transform.localPosition = new Vector3(263f, -421f, 10f);
            go.transform.localPosition = at;
        }

        static GameObject Child(GameObject parent, string name)
        {
            // A new GameObject starts at the world origin, and assigning transform.parent keeps
            // its world position. Its local position is therefore the origin as seen from the
            // parent, and callers that need a placement set localPosition afterwards.
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        // The board (Game level): GameController with its grid, UI and the objects their fields name; a camera that
        // shows two world units a screen pixel, the board's centre at the screen's centre (a 7x7 board's cell (x, y)
        // is at screen (320 + 70(x-3), 480 + 70(y-3))).
        static void Game(GameObject root)
        {
            GameController game = root.AddComponent<GameController>();
            // The event manager shares the root with the controller and goes straight into its
            // field.
            game.GameEventManager = root.AddComponent<GameEventManager>();
            // This camera stays at the root's origin. orthographicSize Screen.height gives two
            // units a pixel, so a 960-high screen spans y -960 to 960.
            GameObject camera = Child(root, "Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>().orthographicSize = Screen.height;
            // At (-500, 800) in two-unit space, the menu icon lands at screen (70, 880) on a
            // 640x960 screen, with a local z of -100.
            Menu(camera, game, new Vector3(-500f, 800f, -100f));
            // Two pools: BoardObjects holds the cell and four grid sprites, and BoardEffects holds
            // the egg explosion and the shared effect.
            Pool(root, "BoardObjects", "Grid/GridCell", "Grid/CellBackground", "Grid/DisabledCell", "Grid/GooSprite", "Grid/GooSpriteDesaturated");
            Pool(root, "BoardEffects", "Effects/effect_egg_splosion", "Effects/Effect");
            GameObject familiars = Child(root, "AnimatedFamiliarManager");
            // The board's registry has the 21 dragon familiars only, without the four Wobblins
            // that the Quests level adds.
            familiars.AddComponent<PrefabRegistry>().Prefabs = s_familiars.Select(name => P("Dragons/Familiars/" + name)).ToArray();
            familiars.AddComponent<AnimatedFamiliarManager>().VirtualAnimatedFamiliarPrefab = P("Dragons/VirtualAnimatedFamiliar");

            // The grid and the controller point at each other. game.Grid is set in the same
            // statement that makes the grid, then grid.Game is set.
            Grid grid = game.Grid = Child(root, "Grid").AddComponent<Grid>();
            grid.Game = game;
            // Each tile field loads Tiles/<name>, which Tile<T> registered together with that
            // tile's TileType.
            grid.GridCellPrefab = P("Grid/GridCell");
            grid.BasicTilePrefab = P("Tiles/BasicTile");
            grid.BlockTilePrefab = P("Tiles/BlockTile");
            grid.FactionBombTilePrefab = P("Tiles/FactionBombTile");
            grid.AreaBombTilePrefab = P("Tiles/AreaBombTile");
            grid.HorizontalBombTilePrefab = P("Tiles/HorizontalBombTile");
            grid.VerticalBombTilePrefab = P("Tiles/VerticalBombTile");
            grid.CharmTilePrefab = P("Tiles/CharmTile");
            grid.GiftTilePrefab = P("Tiles/GiftTile");
            grid.TimeBombTilePrefab = P("Tiles/TimeBombTile");
            grid.LockTilePrefab = P("Tiles/LockTile");
            grid.KeyTilePrefab = P("Tiles/KeyTile");
            // Effects() runs once, and the chained assignment gives all three fields that same
            // array object, holding six references to the shared effect.
            grid.Match4EffectPrefabs = grid.Match5EffectPrefabs = grid.MatchTEffectPrefabs = Effects();
            // Every line and swap-combo effect here loads the one Effects/Effect prefab.
            grid.LineEffectPrefab = grid.SwapFBombFBombComboPrefab = grid.SwapFBombSpecialComboPrefab = grid.SwapFBombBasicComboPrefab = P("Effects/Effect");
            grid.SwapABombABombComboPrefab = grid.SwapABombHBombComboPrefab = grid.SwapABombVBombComboPrefab = P("Effects/Effect");
            grid.SwapHBombHBombComboPrefab = grid.SwapVBombVBombComboPrefab = grid.SwapVBombHBombComboPrefab = grid.SwapLockKeyComboPrefab = P("Effects/Effect");

            game.Frame = Child(root, "Frame").transform;
            // The dragon, at the screen's bottom left (120, 90): a tap uses its power once the power bar is full.
            UIButton dragon = Button(root, "DragonContainer", game, "OnDragonPower", -400f, -780f);
            // 200x160 world units on this camera is 100x80 pixels, centred at screen (120, 90) on
            // a 640x960 screen.
            dragon.SetSize(200f, 160f);
            game.DragonContainer = dragon.gameObject;
            game.DragonGlow = Child(root, "DragonGlow").AddComponent<DragonGlowEffect>();
            // Two nested particle systems: Glow under DragonGlow, and GlowChild under Glow.
            game.DragonGlow.glow = Child(game.DragonGlow.gameObject, "Glow").AddComponent<ParticleSystem>();
            game.DragonGlow.glowChild = Child(game.DragonGlow.glow.gameObject, "GlowChild").AddComponent<ParticleSystem>();
            game.DragonGuideArrow = Child(root, "DragonGuideArrow");
            game.BottomUIDimmer = Child(root, "BottomUIDimmer");
            game.DragonExitEffectPosition = Child(root, "DragonExitEffectPosition").transform;
            // The swap arrows and the win, lose and time-bomb effects all load the shared effect
            // prefab.
            game.SwapArrowsPrefab = game.GameWinEffect = game.GameLoseEffect = game.TimeBombExplosionPrefab = P("Effects/Effect");
            game.LevelInfoDialogPrefab = P("LevelInfoDialog");   // RETRY after a lost game
            game.DragonSelectDialogPrefab = P("Dialogs/DragonSelectDialog");

            // The UI root holds the texts, the score bar, the star rows and the boosters, and gets
            // a back-reference to the game.
            GameUIController ui = game.UI = Child(root, "UI").AddComponent<GameUIController>();
            GameObject uiRoot = ui.gameObject;
            ui.Game = game;
            ui.Score = Text(uiRoot, "Score");
            ui.Target = Text(uiRoot, "Target");
            ui.TargetHeader = Text(uiRoot, "TargetHeader");
            ui.CounterLabel = Text(uiRoot, "CounterLabel");
            ui.CounterValue = Text(uiRoot, "CounterValue");
            ui.DragonName = Text(uiRoot, "DragonName");
            ui.DragonRune = Child(uiRoot, "DragonRune").AddComponent<PackedSprite>();
            ui.ScoreboardCheckmark = Child(uiRoot, "ScoreboardCheckmark");
            ui.TargetScoreCheckmark = Child(uiRoot, "TargetScoreCheckmark");
            ui.ScoreBar = Child(uiRoot, "ScoreBar").AddComponent<UIProgressBar>();
            // Three each: TargetStar0-2, TargetMarker0-2 and MarkerStar0-2.
            ui.TargetStars = Sprites(uiRoot, "TargetStar");
            ui.TargetMarkers = Sprites(uiRoot, "TargetMarker");
            ui.MarkerStars = Sprites(uiRoot, "MarkerStar");
            ui.CounterBackground = Child(uiRoot, "CounterBackground").AddComponent<UIStateToggleBtn>();
            // The board's, the perch's and the progress bar's art, which another campaign's downloaded art replaces.
            ui.DefaultGameboard = Child(uiRoot, "DefaultGameboard").AddComponent<SimpleSprite>();
            ui.DefaultPerch = Child(uiRoot, "DefaultPerch").AddComponent<SimpleSprite>();
            ui.DefaultProgress = Child(uiRoot, "DefaultProgress").AddComponent<SimpleSprite>();
            // The boosters in a row along the screen's bottom (GameUIController puts their y on the row's): the hammer at
            // (420, 90), the wand at (520, 90).
            GameObject boosters = Child(uiRoot, "Boosters");
            // The row at y -780 is the dragon button's height, screen y 90.
            boosters.transform.localPosition = new Vector3(0f, -780f, 0f);
            // x 200 and 400 in two-unit space are 100 and 200 pixels right of centre, screen x 420
            // and 520.
            ui.HammerBoosterButton = BoosterButton(boosters, "HammerBooster", game, "OnHammerBooster", 200f);
            ui.WandBoosterButton = BoosterButton(boosters, "WandBooster", game, "OnWandBooster", 400f);
            // Two objective panels, each starting inactive with its own cloned ObjectiveSprite.
            ui.ObjectiveProgressPanels = new[] { ObjectiveProgressPanel(uiRoot, "Objective1"), ObjectiveProgressPanel(uiRoot, "Objective2") };
            MovesCounterController moves = ui.MovesCounter = Child(uiRoot, "MovesCounter").AddComponent<MovesCounterController>();
            moves.CounterContainer = Child(moves.gameObject, "CounterContainer");
            // The moves counter's label and value are plain children of its CounterContainer, so
            // they move together.
            moves.CounterLabel = Child(moves.CounterContainer, "Label");
            moves.CounterValue = Child(moves.CounterContainer, "Value");
            moves.MovesOpenDoors = Child(moves.gameObject, "MovesOpenDoors");
            moves.WobblinSpringHolder = Child(moves.gameObject, "WobblinSpringHolder");
            moves.WobblinOnSpring = Child(moves.WobblinSpringHolder, "WobblinOnSpring");
            // The bat and eel effects both load the shared effect prefab.
            moves.BatPrefab = moves.EelPrefab = P("Effects/Effect");
            ui.GameResultDialogPrefab = P("Dialogs/GameResultDialog");
            // Both objective guide fields load the one ObjectiveGuideDialog prefab.
            ui.ObjectiveGuideDialogPrefab = ui.ObjectivesGuideDialogPrefab = P("Dialogs/ObjectiveGuideDialog");
            ui.BonusMessagePrefab = P("FloatingText");
            // Four banner and flair fields all load the Effects/Banner prefab.
            ui.ExtraCreditBannerPrefab = ui.EggstraCreditBannerPrefab = ui.BonusMessageFlairPrefab = ui.ExtraCreditFlairPrefab = P("Effects/Banner");

            BoardGuideManager guide = Child(root, "BoardGuideManager").AddComponent<BoardGuideManager>();
            guide.Game = game;
            guide.UI = ui;
            // Uses Host.LoadPrefab because Dialog<T> registered this without the Prefabs/ prefix
            // that P adds. The combo dialog below was registered through Prefab, so P finds it.
            guide.GuideBasicDialogPrefab = Host.LoadPrefab("Dialogs/GuideBasicDialog");
            guide.GuideComboDialogPrefab = P("Dialogs/ObjectiveComboDialog");
        }

        // The dragons of DragonConfig's prefab paths by colour, and the familiars they name (DragonController.FamiliarName)
        // by age, as AnimatedFamiliarManager makes them.
        static readonly Dictionary<string, Type> s_dragons = new Dictionary<string, Type>
        {
            { "red", typeof(RedDragonController) }, { "gold", typeof(GoldDragonController) }, { "green", typeof(GreenDragonController) },
            { "blue", typeof(BlueDragonController) }, { "purple", typeof(PurpleDragonController) }, { "bone", typeof(BoneDragonController) },
            { "white", typeof(WhiteDragonController) },
        };
        /// <summary>
        /// Seven colours times baby, teen and adult give 21 names, such as red_teen or bone_adult.
        /// Static fields initialise in textual order, so this line has to stay below s_dragons or
        /// it would read a null dictionary.
        /// </summary>
        static readonly string[] s_familiars = s_dragons.Keys.SelectMany(c => new[] { c + "_baby", c + "_teen", c + "_adult" }).ToArray();
        // The quests' Wobblins (Quest.WoblinType).
        static readonly string[] s_wobblins = { WoblinTypes.GREEN_ARMORED, WoblinTypes.YELLOW, WoblinTypes.GREY_NINJA, WoblinTypes.RED_SHAMAN };

        // The prefabs Grid, GridCell, GameController and GameUIController instantiate, under "Prefabs/".
        static void RegisterBoard()
        {
            // The plain PackedSprite that many fields reuse for cages, walls, portals, icons and
            // bubbles.
            Prefab<PackedSprite>("Sprite");
            // One object with ParticleSystemAutoDestroy and a ParticleSystem. Most effect fields
            // in this class load this path, or Effects() holding six of it.
            Prefab<ParticleSystemAutoDestroy>("Effects/Effect", e => e.gameObject.AddComponent<ParticleSystem>());
            Prefab<PackedSprite>("Effects/Banner");
            Prefab<PackedSprite>("Boosters/BoosterEffects");   // a hammer's or wand's blow on its cell
            Prefab<PackedSprite>("Grid/DisabledCell");
            Prefab<Sprite>("Grid/Glow");
            Prefab<IngredientArrow>("Grid/CharmArrow", a => a.gameObject.AddComponent<PackedSprite>());
            Prefab<PackedSprite>("Grid/GooSprite");
            Prefab<PackedSprite>("Grid/GooSpriteDesaturated");
            // The creep's two looks, by its level: vines, and the vine root (a factory) that grows them.
            Prefab<PackedSprite>("Grid/CreepSprite", s => s.animations = new[] { new UVAnimation { name = "Creep", frameCount = 1 }, new UVAnimation { name = "Factory", frameCount = 1 } });
            // Sprites with a count of four makes Quadrant0 to Quadrant3.
            Prefab<GridCellBackground>("Grid/CellBackground", b => b.Quadrants = Sprites(b.gameObject, "Quadrant", 4));
            // A cell loads its background, disabled, glow, creep, charm arrow and goo prefabs,
            // plus the plain Sprite for its cage, wall, inactive and portal looks.
            Prefab<GridCell>("Grid/GridCell", c =>
            {
                c.BackgroundSpritePrefab = P("Grid/CellBackground");
                c.DisabledBackgroundSpritePrefab = P("Grid/DisabledCell");
                c.GlowPrefab = P("Grid/Glow");
                c.InactiveBackgroundSpritePrefab = c.CageSpritePrefab = c.WallSpritePrefab = P("Sprite");
                c.CreepSpritePrefab = P("Grid/CreepSprite");
                c.PortalEntrySpritePrefab = c.PortalExitSpritePrefab = c.PortalEntryPopPrefab = c.PortalExitPopPrefab = P("Sprite");
                c.CharmArrowSpritePrefab = P("Grid/CharmArrow");
                // The top goo uses the desaturated sprite and the bottom goo the normal one.
                c.GooTopSpritePrefab = P("Grid/GooSpriteDesaturated");
                c.GooBottomSpritePrefab = P("Grid/GooSprite");
                // One array of three death effects, shared as the same object by both fields. Here
                // P is called three times.
                c.WallDeathPrefabs = c.GooDeathPrefabs = new[] { P("Effects/Effect"), P("Effects/Effect"), P("Effects/Effect") };
            });
            // A treat has its own PackedSprite and six pop effects.
            Prefab<Treat>("Tiles/Treat", t => { t.Sprite = t.gameObject.AddComponent<PackedSprite>(); t.PopPrefabs = Effects(); });
            // The per-tile setter runs after Tile<T>'s common setup, so a basic tile's
            // ConstraintBonus text is added last.
            Tile<BasicTile>("BasicTile", TileType.BASIC, t => t.ConstraintBonusLabel = Text(t.gameObject, "ConstraintBonus"));
            Tile<BlockTile>("BlockTile", TileType.BLOCK);
            Tile<FactionBombTile>("FactionBombTile", TileType.FBOMB);
            Tile<AreaBombTile>("AreaBombTile", TileType.ABOMB);
            Tile<HorizontalBombTile>("HorizontalBombTile", TileType.HBOMB);
            Tile<VerticalBombTile>("VerticalBombTile", TileType.VBOMB);
            Tile<CharmTile>("CharmTile", TileType.CHARM);
            Tile<GiftTile>("GiftTile", TileType.GIFT);
            Tile<TimeBombTile>("TimeBombTile", TileType.TIMEBOMB, t => t.CounterText = Text(t.gameObject, "Counter"));
            Tile<LockTile>("LockTile", TileType.LOCK);
            Tile<KeyTile>("KeyTile", TileType.KEY);
            // A particle system on the root, glow and glitter particle children, and a trail
            // renderer.
            Prefab<EggsplosionEffect>("Effects/effect_egg_splosion", e =>
            {
                e.gameObject.AddComponent<ParticleSystem>();
                e.glow = Child(e.gameObject, "Glow").AddComponent<ParticleSystem>();
                e.glitter = Child(e.gameObject, "Glitter").AddComponent<ParticleSystem>();
                e.trail = Child(e.gameObject, "Trail").AddComponent<TrailRenderer>();
            });
            Prefab<FloatingText>("FloatingText", f => f.Text = Text(f.gameObject, "Text"));
            Prefab<FloatingText_NoShadow>("FloatingText_NoShadow", f => f.Text = Text(f.gameObject, "Text"));
            foreach (string name in s_familiars)
            {
                // Splits at the first underscore, so purple_adult gives purple, which maps to
                // PurpleDragonController. Every s_familiars name has an underscore, so IndexOf
                // never returns -1 here.
                Type type = s_dragons[name.Substring(0, name.IndexOf('_'))];
                // Registers a raw factory rather than going through Asset, because the component
                // type is known only as a Type at run time. For example,
                // Prefabs/Dragons/DragonControllers/purple_adult_dragon builds a
                // PurpleDragonController named purple_adult_dragon.
                Host.Prefabs["Prefabs/Dragons/DragonControllers/" + name + "_dragon"] = () =>
                {
                    // name and type are per-iteration variables, so each factory, run later, keeps
                    // its own pair.
                    var dragon = (DragonController)new GameObject(name + "_dragon").AddComponent(type);
                    dragon.FamiliarName = name;
                    dragon.MouthOffset = Child(dragon.gameObject, "Mouth").transform;
                    dragon.PowerEffects = Effects();
                    return dragon.gameObject;
                };
                // The same name also gets its familiar prefab at Prefabs/Dragons/Familiars/<name>,
                // which both levels' PrefabRegistry loads.
                Familiar("Dragons/Familiars/" + name);
            }
            Prefab<VirtualAnimatedFamiliar>("Dragons/VirtualAnimatedFamiliar", v => v.FamiliarRenderer = v.gameObject.AddComponent<MeshRenderer>());
            // One score sprite, fifteen tile sprites and five cell-feature sprites, all the plain
            // Sprite prefab. Each array repeats a single reference.
            Prefab<ObjectiveSpriteController>("ObjectiveSprite", o =>
            {
                o.ScorePrefab = P("Sprite");
                o.TilePrefabs = Enumerable.Repeat(P("Sprite"), 15).ToArray();
                o.CellFeaturePrefabs = Enumerable.Repeat(P("Sprite"), 5).ToArray();
            });
            // Each panel clones an ObjectiveSprite into itself when its factory runs, so
            // ObjectiveSprite has to be registered by then.
            Prefab<ObjectivePanelController>("ObjectivePanel", o =>
            {
                o.ObjectiveSprite = Instantiate("ObjectiveSprite", o.gameObject).GetComponent<ObjectiveSpriteController>();
                o.Background = Child(o.gameObject, "Background").AddComponent<PackedSprite>();
                o.ObjectiveText = Text(o.gameObject, "ObjectiveText");
                o.ProgressText = Text(o.gameObject, "ProgressText");
            });
            // The combo guide: a frame, objective modules, the tap-anywhere text and the
            // Headmaster.
            Prefab<ObjectiveComboDialog>("Dialogs/ObjectiveComboDialog", d =>
            {
                d.Frame = Child(d.gameObject, "Frame");
                d.ObjectiveModulePrefab = P("ObjectiveModule");
                d.AnywhereClosesText = Text(d.gameObject, "AnywhereClosesText");
                d.Headmaster = Child(d.gameObject, "Headmaster");
            });
            // The objective guide lays its ObjectivePanel prefabs under Objectives.
            Prefab<ObjectiveGuideDialog>("Dialogs/ObjectiveGuideDialog", d =>
            {
                d.Frame = Child(d.gameObject, "Frame");
                d.Objectives = Child(d.gameObject, "Objectives");
                d.ObjectivePanelPrefab = P("ObjectivePanel");
                d.Headmaster = Child(d.gameObject, "Headmaster");
                d.AnywhereClosesText = Text(d.gameObject, "AnywhereClosesText");
            });
            // Everything sits in Frame, even the Headmaster. Play On is at -150 above End Game at
            // -300, and neither is wired here.
            Dialog<OutOfMovesDialog>(d =>
            {
                d.Frame = Child(d.gameObject, "Frame");
                d.Headmaster = Child(d.Frame, "Headmaster");
                d.Title = Text(d.Frame, "Title");
                d.PlayOnButton = Button(d.Frame, "PlayOnButton", null, null, 0f, -150f);
                d.EndGameButton = Button(d.Frame, "EndGameButton", null, null, 0f, -300f);
                d.NoBonusContainer = Child(d.Frame, "NoBonusContainer");
                d.BonusContainer = Child(d.Frame, "BonusContainer");
                d.ProductIconContainer = Child(d.BonusContainer, "ProductIconContainer");
                d.BonusText = Text(d.BonusContainer, "BonusText");
                d.ProductIconPrefab = P("Sprite");
                d.IconToggle = Child(d.Frame, "IconToggle").AddComponent<UIStateToggleBtn>();
            });
            Prefab<GameResultDialog>("Dialogs/GameResultDialog", d =>
            {
                GameObject go = d.gameObject;
                d.Frame = Child(go, "Frame");
                d.Background = Child(d.Frame, "Background");
                d.Perch = Child(d.Frame, "Perch");
                d.StarsHolder = Child(d.Frame, "StarsHolder");
                // Star0 to Star2 under StarsHolder.
                d.AchievedStars = Sprites(d.StarsHolder, "Star");
                d.ResultContainer = Child(d.Frame, "ResultContainer");
                d.ResultLabel = Text(d.ResultContainer, "ResultLabel");
                d.Score = Text(d.ResultContainer, "Score");
                d.WinBanner = Child(d.Frame, "WinBanner").AddComponent<PackedSprite>();
                // Three Letter children under WinBanner, stored as GameObjects.
                d.WinLetters = Sprites(d.WinBanner.gameObject, "Letter").Select(l => l.gameObject).ToArray();
                d.LossBanner = Child(d.Frame, "LossBanner").AddComponent<PackedSprite>();
                d.DragonContainer = Child(d.Frame, "DragonContainer");
                d.DragonName = Text(d.DragonContainer, "DragonName");
                d.DragonLevel = Text(d.DragonContainer, "DragonLevel");
                d.ProgressBarHolder = Child(d.DragonContainer, "ProgressBarHolder");
                // Six progress bars here, against seven in the level info and dragon select
                // dialogs.
                d.ProgressBarPrefabs = Enumerable.Repeat(P("ProgressBar"), 6).ToArray();
                d.ButtonContainer = Child(d.Frame, "ButtonContainer");
                // Continue is a hand-made 200x80 toggle wired to OnContinueClick. End and WinRetry
                // below share the spot (0, -200).
                d.ContinueButton = Child(d.ButtonContainer, "ContinueButton").AddComponent<UIStateToggleBtn>();
                d.ContinueButton.SetSize(200f, 80f);
                d.ContinueButton.scriptWithMethodToInvoke = d;
                d.ContinueButton.methodToInvoke = "OnContinueClick";
                d.ContinueText = Text(d.ContinueButton.gameObject, "ContinueText");
                d.EndButton = Button(d.ButtonContainer, "EndButton", d, "OnEndClick", 0f, -200f);
                d.WinRetry = Button(d.ButtonContainer, "WinRetry", d, "OnWinRetryClick", 0f, -200f);
                d.ReplayText = Text(d.WinRetry.gameObject, "ReplayText");
                d.ObjectivePanelPrefab = P("ObjectivePanel");
                d.LevelEffectPrefab = d.EvolveEffectPrefab = P("Effects/Effect");
                d.LeaderboardsPrefab = P("LevelLeaderboards");
            });
            Prefab<LeaderboardModule>("LeaderboardModule", l =>
            {
                // The title, send-all and invite parts are plain children. The list below is
                // centred at the module's origin and spans y -420 to 420.
                l.TitlePlaque = Child(l.gameObject, "TitlePlaque");
                l.TitleText = Text(l.gameObject, "Title");
                l.SendAllLives = Child(l.gameObject, "SendAllLives");
                l.InviteButton = Child(l.gameObject, "InviteButton");
                l.List = ScrollList(l.gameObject, 0f, 840f);   // the module places it, its top 60 below the title
                l.LeaderboardRow = P("LeaderboardRow");
                l.ScrollArrowTop = Child(l.gameObject, "ScrollArrowTop");
                l.ScrollArrowTop.AddComponent<UIButton>();
                l.ScrollArrowBottom = Child(l.gameObject, "ScrollArrowBottom");
                l.ScrollArrowBottom.AddComponent<UIButton>();
                l.CampaignName = Text(l.gameObject, "CampaignName");
                l.SendAllUIContainer = Child(l.SendAllLives, "SendAllUIContainer");
                // SendAllButton sits two levels down, under SendAllLives/SendAllUIContainer.
                l.SendAllButton = Child(l.SendAllUIContainer, "SendAllButton").AddComponent<UIButton>();
                InviteFBFriendController invite = l.InviteButton.AddComponent<InviteFBFriendController>();   // an app-less friend to invite
                invite.DefaultFBPic = Child(l.InviteButton, "DefaultFBPic");
                invite.ProfilePicContainer = Child(l.InviteButton, "ProfilePic");
                invite.ProfilePicContainer.AddComponent<SimpleSprite>();
                invite.PictureFrame = Child(l.InviteButton, "PictureFrame");
                invite.FriendName = Text(l.InviteButton, "FriendName");
                // The invite control's tap target is its own Button child.
                invite.InviteButton = Child(l.InviteButton, "Button").AddComponent<UIButton>();
            });
        }

        static void Tile<T>(string name, TileType type, Action<T> set = null) where T : Tile
        {
            // Every tile gets its TileType, a MeshRenderer and PackedSprite on its own object, the
            // Treat prefab, a default pop, six pop effects and six dragon-power sprites. The
            // optional setter runs last and can override any of these.
            Prefab<T>("Tiles/" + name, t =>
            {
                t.Type = type;
                t.gameObject.AddComponent<MeshRenderer>();
                t.Sprite = t.gameObject.AddComponent<PackedSprite>();
                t.TreatPrefab = P("Tiles/Treat");
                t.DefaultPopPrefab = P("Effects/Effect");
                t.PopPrefabs = Effects();
                t.DragonPowerEffectPrefabs = Enumerable.Repeat(P("Sprite"), 6).ToArray();
                set?.Invoke(t);
            });
        }

        // An animated familiar (a dragon's or a Wobblin's), drawn by its own camera.
        static void Familiar(string path)
        {
            Prefab<AnimatedFamiliar>(path, f =>
            {
                // Each familiar has its own RenderCamera child and a GroundAnchor transform.
                f.RenderCamera = Child(f.gameObject, "RenderCamera").AddComponent<Camera>();
                f.GroundAnchor = Child(f.gameObject, "GroundAnchor").transform;
                // Every build creates a fresh outline settings object, so familiars don't share
                // one.
                f.OutlineSettings = new AnimatedFamiliar.SpriteOutlineSettings();
                f.gameObject.AddComponent<Animation>();
            });
        }

        // A prefab at "Prefabs/" + path: an object with the component T, set up by set.
        static void Prefab<T>(string path, Action<T> set = null) where T : Component { Asset("Prefabs/" + path, set); }

        // The prefab at a Resources path: an object with a T that set fills in.
        static void Asset<T>(string path, Action<T> set) where T : Component
        {
            // Stores a factory, not an object. Each time the factory runs, it builds a new
            // GameObject.
            Host.Prefabs[path] = () =>
            {
                // Names the object after the path's last segment: Prefabs/Dialogs/MFSDialog gives
                // MFSDialog. A path without '/' makes LastIndexOf return -1, so the object takes
                // the whole path as its name.
                T component = new GameObject(path.Substring(path.LastIndexOf('/') + 1)).AddComponent<T>();
                // set may be null, which is Prefab's default.
                set?.Invoke(component);
                return component.gameObject;
            };
        }

        /// <summary>
        /// P always adds the Prefabs/ prefix, so it cannot reach Dialog&lt;T&gt; registrations,
        /// which live under Dialogs/ alone.
        /// </summary>
        static GameObject P(string path) { return Host.LoadPrefab("Prefabs/" + path); }

        // An effect by faction (GameFaction's six).
        static GameObject[] Effects() { return Enumerable.Repeat(P("Effects/Effect"), 6).ToArray(); }

        static GameObject Instantiate(string path, GameObject parent)
        {
            // Clones the loaded prefab and parents the clone. The parenting keeps the clone's
            // world position.
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(P(path));
            go.transform.parent = parent.transform;
            return go;
        }

        // A named pool of the prefabs at the paths, as ObjectPool.GetInstance(name) finds it.
        static void Pool(GameObject parent, string name, params string[] paths)
        {
            // The pool's Name and its object's name are both name. Each path is loaded through P
            // when the pool is made.
            ObjectPool pool = Child(parent, name).AddComponent<ObjectPool>();
            pool.Name = name;
            pool.Prefabs = paths.Select(P).ToArray();
        }

        static PackedSprite[] Sprites(GameObject parent, string name, int count = 3)
        {
            // Names children name0, name1 and so on: Sprites(frame, "Star") makes Star0, Star1 and
            // Star2.
            return Enumerable.Range(0, count).Select(i => Child(parent, name + i).AddComponent<PackedSprite>()).ToArray();
        }

        // A booster's button at x in its row, 70 pixels square on the board, that invokes method on the game when tapped.
        static BoosterButtonController BoosterButton(GameObject parent, string name, GameController game, string method, float x)
        {
            GameObject go = Child(parent, name);
            // 140x140 world units, 70 pixels on the board's two-unit camera, wired to the given
            // method on the game.
            UIActionBtn tap = go.AddComponent<UIActionBtn>();
            tap.SetSize(140f, 140f);
            tap.transform.localPosition = new Vector3(x, 0f, 0f);
            tap.scriptWithMethodToInvoke = game;
            tap.methodToInvoke = method;
            // The controller shares the object with the tap button and holds the count, status and
            // glow children.
            BoosterButtonController button = go.AddComponent<BoosterButtonController>();
            button.CountIcon = Child(go, "CountIcon").AddComponent<PackedSprite>();
            button.CountLabel = Text(go, "Count");
            button.StatusIcon = Child(go, "StatusIcon").AddComponent<PackedSprite>();
            button.GlowObject = Child(go, "Glow");
            // The glow object gets a PulseAnimator.
            button.GlowObject.AddComponent<PulseAnimator>();
            return button;
        }

        static ObjectiveProgressPanelController ObjectiveProgressPanel(GameObject parent, string name)
        {
            ObjectiveProgressPanelController panel = Child(parent, name).AddComponent<ObjectiveProgressPanelController>();
            // Clones an ObjectiveSprite into the panel and keeps its controller.
            panel.ObjectiveSprite = Instantiate("ObjectiveSprite", panel.gameObject).GetComponent<ObjectiveSpriteController>();
            panel.ObjectiveText = Text(panel.gameObject, "Progress");
            panel.CheckMark = Child(panel.gameObject, "CheckMark");
            // The panel starts inactive and stays hidden until something activates it.
            panel.gameObject.SetActive(false);
            return panel;
        }
    }
}
