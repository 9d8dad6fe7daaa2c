// The scenes the editor would hold, built in code: scene 0 (boot and the persistent managers) and
// scene 1 (the menus); scene 2 (the match) is in MatchScene.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using FirestormIDSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // As many decks as the deck-selection screen shows.
    public const int DeckCount = 3;

    /// <summary>
    /// Maps each scene index to the method that builds it.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene(0, BuildBoot);
        Engine.RegisterScene(1, BuildMenus);
        Engine.RegisterScene(2, BuildMatch);
    }

    #region Helpers
    // A UI-capable object under parent (a root when parent is null).
    static GameObject Obj(string name, Transform parent, bool active = true)
    {
        // Every object gets a RectTransform so it can hold UI components.
        GameObject go = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the new object's local position, rotation and scale at their
        // defaults under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        // Activation is set after parenting, and an active child under an inactive root still
        // stays inactive until the root wakes.
        go.SetActive(active);
        return go;
    }

    // A root built inactive, so every reference is set before Awake and OnEnable run, as a loaded
    // scene's are; Wake activates it.
    static Transform Root(string name) => Obj(name, null, false).transform;

    static void Wake(Transform root) => root.gameObject.SetActive(true);

    /// <summary>
    /// Each manager gets a root of its own. setup runs while the root is inactive, and the root is
    /// woken before the next manager is created, so earlier managers' Awake and OnEnable have
    /// already run when later ones are added.
    /// </summary>
    static void Manager<T>(string name, Action<T> setup = null) where T : Component
    {
        Transform root = Root(name);
        T c = root.gameObject.AddComponent<T>();
        setup?.Invoke(c);
        Wake(root);
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        // The text defaults to the empty string, which Show treats as nothing to print.
        TextMeshProUGUI t = Obj(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    // The label is the button's first child, where the game's code looks for it.
    static Button Button(string name, Transform parent, string label, UnityAction action)
    {
        // The Image is added before the Button, so the button has a graphic on its own object.
        GameObject go = Obj(name, parent);
        go.AddComponent<Image>();
        Button b = go.AddComponent<Button>();
        // The label is the button's only child when it is created, so it is child 0.
        Text(name + "Label", go.transform, label);
        // The listener is added after the label exists, and it runs on onClick.Invoke, which is
        // what the click command calls.
        b.onClick.AddListener(action);
        return b;
    }

    /// <summary>
    /// An input field with no child text objects. Commands reads and writes only its text property.
    /// </summary>
    static TMP_InputField Field(string name, Transform parent) => Obj(name, parent).AddComponent<TMP_InputField>();

    static Image Picture(string name, Transform parent, Sprite sprite = null)
    {
        Image i = Obj(name, parent).AddComponent<Image>();
        i.sprite = sprite;
        return i;
    }

    /// <summary>
    /// A sprite carrying only a name, which Show and Describe print as the picture.
    /// </summary>
    static Sprite Sprite(string name) => new Sprite { name = name };

    // Prefab roots are assets: never woken or updated, copied by Instantiate.
    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject go = Engine.Prefab(name);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }
    #endregion

    #region Scene 0: boot
    static void BuildBoot()
    {
        // The deck bank is filled with DeckCount empty decks, so indexes 0 to 2 exist before any
        // deck is built.
        Manager<DataFactoryManager>("DataFactoryManager", d =>
        {
            d.dataBank = new DataBank();
            d.currencyData = new CurrencyDataBank { key = "currencyData" };
            d.loginData = new LoginDataBank { key = "loginData" };
            d.deckData = new DeckDataBank { key = "deckData" };
            for (int i = 0; i < DeckCount; i++) d.deckData.decks.Add(new Deck());
            // Stack caps are set for Poison (3), Burned (3) and Exhausted (2) only.
            d.statusStackSettings.Add(new StatusStackInfo { status = CardStatus.Poison, maxStacks = 3 });
            d.statusStackSettings.Add(new StatusStackInfo { status = CardStatus.Burned, maxStacks = 3 });
            d.statusStackSettings.Add(new StatusStackInfo { status = CardStatus.Exhausted, maxStacks = 2 });
        });
        Manager<WorldManager>("WorldManager", w =>
        {
            // One design per currency value, each with an icon named after that currency.
            foreach (CurrencyName c in Enum.GetValues<CurrencyName>())
                w.currencyDesigns.Add(new WorldManager.CurrencyDesign { type = c, icon = Sprite(c.ToString()) });
        });
        Manager<PlayfabManager>("PlayfabManager", p => p.titleID = "GAME");
        Manager<WooCommerceAPI>("WooCommerceAPI");
        Manager<PhotonNetworkManager>("PhotonNetworkManager");
        Manager<ServerTimeManager>("ServerTimeManager");
        Manager<SoundManager>("SoundManager", s =>
        {
            // One sound per tag, each with a clip named after the tag and a maxVolume of 1.
            foreach (SoundManager.SoundTag tag in Enum.GetValues<SoundManager.SoundTag>())
                s.allSounds.Add(new SoundManager.SoundClass { tag = tag, clip = new AudioClip { name = tag.ToString() }, maxVolume = 1 });
            // Four AudioSources are added on the manager's own object.
            for (int i = 0; i < 4; i++) s.soundSources.Add(s.gameObject.AddComponent<AudioSource>());
        });
        Manager<MusicManager>("MusicManager", m =>
        {
            foreach (MusicManager.MusicID id in Enum.GetValues<MusicManager.MusicID>())
            {
                // Each music ID gets a child source that loops at volume 0 with a maxVolume of
                // 0.5.
                AudioSource a = Obj(id.ToString(), m.transform).AddComponent<AudioSource>();
                a.clip = new AudioClip { name = id.ToString() };
                a.loop = true;
                a.volume = 0;
                m.musicSources.Add(new MusicManager.MusicSource { ID = id, source = a, maxVolume = 0.5f });
            }
        });
        Manager<MessengerControl>("MessengerControl", m => m.multiplayer = true);
        Manager<GameEvents>("GameEvents");
        // The editor imports the cards before a build; here the boot does.
        Manager<CardCreateManager>("CardCreateManager", c => c.ImportCards());
        // This is the last manager built, so every other boot manager has already been created and
        // woken when it wakes.
        Manager<InitialSceneManager>("InitialSceneManager");
    }
    #endregion

    #region Scene 1: menus
    static void BuildMenus()
    {
        Transform root = Root("Menus");

        // Shop account menus (MainMenuManager); "MainMenu" is the name PlayfabManager looks for.
        Transform mm = Obj("MainMenu", root).transform;
        MainMenuManager menu = mm.gameObject.AddComponent<MainMenuManager>();
        DeckBuildingManager deck = Obj("DeckBuilder", root).AddComponent<DeckBuildingManager>();
        SettingsManager settings = Obj("Settings", root).AddComponent<SettingsManager>();
        // The deck builder is a separate object, and the menu reaches it through this field.
        menu.deckBuildManager = deck;
        // Creates a titled screen under MainMenu and registers it under its enum value.
        Transform Screen(MainMenuManager.MainMenuScreen n, string title)
        {
            Transform s = Obj(n.ToString(), mm).transform;
            Text(n + "Title", s, title);
            menu.allScreens.Add(new MainMenuManager.Screen { name = n, mainUI = s.gameObject });
            return s;
        }

        Transform main = Screen(MainMenuManager.MainMenuScreen.MainScreen, "Main Menu");
        menu.startBattleButton = Button("BattleButton", main, "Battle", menu.StartMatchmaking);
        menu.noActiveDeckWarning = Text("NoActiveDeckWarning", main, "No active deck: build one and set it active").gameObject;
        Button("DecksButton", main, "Decks", menu.OpenDeckSelectionMenu);
        Button("SettingsButton", main, "Settings", menu.OpenSettingsScreen);

        Transform set = Screen(MainMenuManager.MainMenuScreen.SettingsScreen, "Settings");
        // The on and off sprites are stored in that order, so index 0 is on. Both state images
        // start showing on.
        Sprite on = Sprite("On"), off = Sprite("Off");
        settings.audioToggleStateSprites.AddRange(new[] { on, off });
        Button("MusicToggleButton", set, "Music", settings.ToggleMusic);
        settings.musicStateImage = Picture("MusicState", set, on);
        Button("SoundToggleButton", set, "Sound", settings.ToggleSound);
        settings.soundStateImage = Picture("SoundState", set, on);
        Button("SettingsBackButton", set, "Back", menu.OpenMainScreen);

        Transform sel = Screen(MainMenuManager.MainMenuScreen.DeckSelectionScreen, "Decks");
        for (int i = 0; i < DeckCount; i++)
        {
            // A copy of i for each lambda, so each deck button passes its own index.
            int index = i;
            Button($"Deck{i + 1}Button", sel, $"Deck {i + 1}", () => menu.SelectDeckIndex(index));
            // Status texts are added in deck order, so entry i belongs to deck i.
            menu.activeDeckStatusTexts.Add(Text($"Deck{i + 1}Status", sel));
        }
        Button("DecksBackButton", sel, "Back", menu.OpenMainScreen);

        Transform build = Screen(MainMenuManager.MainMenuScreen.DeckBuildScreen, "Deck Builder");
        deck.deckIndexText = Text("DeckIndexText", build);
        // The sets follow the order the card types first appear in the loaded cards.
        List<CardType> types = Resources.LoadAll<CardID>("Cards").Select(c => c.type).Distinct().ToList();
        // There are always four set buttons. With only two card types loaded, buttons 3 and 4 are
        // labelled "Set 3" and "Set 4".
        for (int i = 0; i < 4; i++)
        {
            int index = i;
            deck.cardSetSelectionButtons.Add(Button($"CardSet{i + 1}Button", build, i < types.Count ? types[i].ToString() : $"Set {i + 1}", () => deck.SelectCardSet(index)));
        }
        // Two colours are stored, gray first and then white.
        deck.cardSetSelectButtonColors.AddRange(new[] { Color.gray, Color.white });
        deck.cardMainImageViewer = Picture("CardImage", build);
        deck.cardIndexText = Text("CardIndexText", build);
        deck.currentCardStatusText = Text("CardStatusText", build);
        Button("PrevCardButton", build, "<", deck.ShowPrevCard);
        Button("NextCardButton", build, ">", deck.ShowNextCard);
        deck.addToDeckButton = Button("AddToDeckButton", build, "Add", deck.AddToDeck);
        deck.removeFromDeckButton = Button("RemoveFromDeckButton", build, "Remove", deck.RemoveFromDeck);
        deck.saveDeckButton = Button("SaveDeckButton", build, "Save Deck", deck.SaveDeck);
        deck.setActiveDeckButton = Button("SetActiveDeckButton", build, "Set Active", deck.SetAsActiveDeck);
        deck.defaultImageForDeckCard = Sprite("EmptyCard");
        Transform view = Obj("DeckView", build).transform;
        // The deck view has 25 slots, and every one starts with the EmptyCard sprite.
        for (int i = 0; i < 25; i++) deck.deckCardImages.Add(Picture($"DeckCard{i + 1}", view, deck.defaultImageForDeckCard));
        (CardRarity r, int combined, int perType, int duplicate)[] limits =
        {
            (CardRarity.Common, 100, 6, 3), (CardRarity.Uncommon, 100, 4, 2), (CardRarity.Rare, 6, 3, 1),
            (CardRarity.Epic, 3, 2, 1), (CardRarity.Legend, 1, 1, 1)
        };
        // Each tuple becomes one limit. For example, Rare allows maxCombined 6, maxPerType 3 and
        // maxDuplicate 1.
        foreach (var l in limits)
            deck.rarityCardLimits.Add(new DeckBuildingManager.RarityCardLimit { rarity = l.r, maxCombined = l.combined, maxPerType = l.perType, maxDuplicate = l.duplicate });
        Button("DeckBuildBackButton", build, "Back", menu.OpenDeckSelectionMenu);

        Transform match = Screen(MainMenuManager.MainMenuScreen.MatchmakingScreen, "Matchmaking");
        menu.matchmakingRoomStatusText = Text("MatchmakingStatus", match);
        menu.matchStartTimerText = Text("MatchStartTimer", match);
        menu.cancelMatchmakingButton = Button("CancelMatchmakingButton", match, "Cancel", menu.CancelMatchmaking).gameObject;

        Transform login = Screen(MainMenuManager.MainMenuScreen.LoginScreen, "Shop Login");
        menu.IF_Login_Email = Field("LoginEmail", login);
        menu.IF_Login_Pass = Field("LoginPassword", login);
        menu.loginErrorText = Text("LoginError", login);
        menu.loginButton = Button("LoginButton", login, "Login", menu.LoginAction);
        Button("ToRegisterButton", login, "Create Account", menu.OpenRegisterScreen);
        menu.testEmails.Add("test@shop.example");
        menu.testPasswords.Add("test1234");
        Button("TestEmailButton", login, "Fill Test Account", () => menu.SetTestEmail(0));

        Transform reg = Screen(MainMenuManager.MainMenuScreen.RegisterScreen, "Create Shop Account");
        menu.IF_Register_UserName = Field("RegisterUserName", reg);
        menu.IF_Register_Email = Field("RegisterEmail", reg);
        menu.IF_Register_Password = Field("RegisterPassword", reg);
        menu.registerErrorText = Text("RegisterError", reg);
        menu.registerButton = Button("RegisterButton", reg, "Register", menu.RegisterAction);
        Button("ToLoginButton", reg, "Back to Login", menu.OpenLoginScreen);

        // The daily reward is built first because PlayfabUI needs its reference.
        BuildPlayfabUI(root, BuildDailyReward(root));
        Wake(root);
    }

    static DailyRewardManager BuildDailyReward(Transform root)
    {
        DailyRewardManager d = Obj("DailyReward", root).AddComponent<DailyRewardManager>();
        // The reward panel starts inactive.
        d.mainUI = Obj("DailyRewardPanel", d.transform, false);
        Text("DailyRewardTitle", d.mainUI.transform, "Daily Reward");
        // There are seven days, with amounts rising from 100 to 500.
        int[] amounts = { 100, 150, 200, 250, 300, 400, 500 };
        for (int i = 0; i < amounts.Length; i++)
        {
            // Every day's reward is paid in DZPoint.
            d.dailyRewards.Add(new DailyRewardManager.DailyRewardAmount { currency = CurrencyName.DZPoint, amount = amounts[i] });
            // Child 1 is the amount and child 2 the claim button, where DailyRewardManager reads them.
            Transform cell = Obj($"Day{i + 1}", d.mainUI.transform).transform;
            Text($"Day{i + 1}Label", cell, $"Day {i + 1}");
            Text($"Day{i + 1}Amount", cell);
            // Every claim button starts not interactable.
            Button($"Day{i + 1}ClaimButton", cell, "Claim", d.ClaimDailyReward).interactable = false;
            d.rewardUI.Add(cell.gameObject);
        }
        // Claimed, available, not yet.
        d.claimButtonColors.AddRange(new[] { Color.gray, Color.green, Color.black });
        // Close only deactivates the panel.
        Button("DailyRewardCloseButton", d.mainUI.transform, "Close", () => d.mainUI.SetActive(false));
        return d;
    }

    static void BuildPlayfabUI(Transform root, DailyRewardManager daily)
    {
        Transform pr = Obj("PlayfabMenu", root).transform;
        PlayfabUI ui = pr.gameObject.AddComponent<PlayfabUI>();
        ui.dailyReward = daily;
        // Creates a titled screen under PlayfabMenu and appends it to allScreens. The order of
        // these calls sets each screen's index.
        Transform Screen(string name, string title)
        {
            Transform s = Obj(name, pr).transform;
            Text(name + "Title", s, title);
            ui.allScreens.Add(s.gameObject);
            return s;
        }

        // Screens in the index order PlayfabUI.OpenScreen uses: 0 account, 1 register, 2 login,
        // 3 reset, 4 welcome, 5 room.
        Transform acc = Screen("AccountScreen", "PlayFab Account");
        ui.mainScreen = acc.gameObject;
        Transform guest = Obj("GuestPanel", acc).transform;
        // The guest panel sits inside the account screen and has a name field and a login button.
        ui.loginAsGuestUI = new PlayfabUI.LoginAsGuestUI
        {
            mainUIPanel = guest.gameObject,
            userNameIF = Field("GuestName", guest),
            loginBTN = Button("GuestLoginButton", guest, "Play as Guest", ui.LoginAsGuest)
        };
        // Indexes 1 and 2 open the register and login screens, following the order in which
        // screens are built here.
        Button("EmailRegisterScreenButton", acc, "Register with E-mail", () => ui.OpenScreen(1));
        Button("EmailLoginScreenButton", acc, "Login with E-mail", () => ui.OpenScreen(2));
        Button("QuitButton", acc, "Quit", ui.CloseGame);

        Transform reg = Screen("EmailRegisterScreen", "Register");
        ui.registerWithEmailScreen = reg.gameObject;
        ui.register_userNameIF = Field("PfRegisterUserName", reg);
        ui.register_emailIF = Field("PfRegisterEmail", reg);
        ui.register_passIF = Field("PfRegisterPassword", reg);
        ui.register_conPassIF = Field("PfRegisterConfirmPassword", reg);
        ui.registerButton = Button("PfRegisterButton", reg, "Register", ui.Register);
        ui.backFromRegisterMenuButton = Button("PfRegisterBackButton", reg, "Back", () => ui.OpenScreen(0));

        Transform login = Screen("EmailLoginScreen", "Login");
        ui.loginWithEmailScreen = login.gameObject;
        ui.login_emailIF = Field("PfLoginEmail", login);
        ui.login_passIF = Field("PfLoginPassword", login);
        ui.loginButton = Button("PfLoginButton", login, "Login", ui.Login);
        ui.backFromLoginMenuButton = Button("PfLoginBackButton", login, "Back", () => ui.OpenScreen(0));
        // Index 3 is the reset screen, and its Back button below returns to index 2, the login
        // screen.
        Button("ForgotPasswordButton", login, "Forgot Password", () => ui.OpenScreen(3));
        ui.autoLoginEmails.Add("player@mail.example");
        ui.autoLoginPasses.Add("player1234");
        Button("AutoLoginButton", login, "Fill Test Account", () => ui.FillUpLoginFields(0));

        Transform reset = Screen("ResetPasswordScreen", "Reset Password");
        ui.forgotPassScreen = reset.gameObject;
        ui.resetpassword_emailIF = Field("ResetEmail", reset);
        ui.resetpassword_notif = Text("ResetNotification", reset);
        ui.resetpassword_nextButton = Button("ResetPasswordButton", reset, "Send", ui.ResetPassword).gameObject;
        ui.resetpassword_backButton = Button("ResetBackButton", reset, "Back", () => ui.OpenScreen(2)).gameObject;

        Transform welcome = Screen("WelcomeScreen", "Online");
        ui.loggedInScreen = welcome.gameObject;
        ui.welcomePlayerUserNameText = Text("WelcomeText", welcome);
        ui.photonNickName = Text("PhotonNickName", welcome);
        ui.photonUserID = Text("PhotonUserId", welcome);
        ui.connectionStatusText = Text("ConnectionStatus", welcome);
        ui.joinRoomButton = Button("JoinRoomButton", welcome, "Join Room", ui.JoinRandomRoom).gameObject;
        Button("ShopButton", welcome, "Shop", ui.OpenShopCanvas);
        Button("PlayChallengeButton", welcome, "Challenge", ui.PlayChallenge);
        Button("PlaySoloButton", welcome, "Solo", ui.PlaySolo);

        Transform room = Screen("RoomScreen", "Room");
        ui.inRoomScreen = room.gameObject;
        ui.roomNameText = Text("RoomName", room);
        // Room entries are placed under RoomPlayers.
        ui.inRoomPlayerUIParent = Obj("RoomPlayers", room).transform;
        ui.startGameButton = Button("StartGameButton", room, "Start Game", ui.StartGame).gameObject;
        ui.waitingForMorePlayerNotif = Text("WaitingForPlayers", room, "Waiting for more players").gameObject;
        Button("InviteButton", room, "Invite Friends", ui.ShowInvitePanel);
        Button("LeaveRoomButton", room, "Leave Room", ui.LeaveRoom);
        // The invite panel is built active. Its Close button deactivates it.
        ui.invitePanel = Obj("InvitePanel", room);
        ui.inviteFriendsUIParent = Obj("InviteList", ui.invitePanel.transform).transform;
        Button("CloseInviteButton", ui.invitePanel.transform, "Close", () => ui.invitePanel.SetActive(false));

        ui.notificationMessage = Text("Notification", pr);
        ui.errorText = Text("ErrorText", pr);
        ui.friendRequestPanel = Obj("FriendRequestPanel", pr);
        ui.friendRequestMessageText = Text("FriendRequestText", ui.friendRequestPanel.transform);
        Button("AcceptFriendButton", ui.friendRequestPanel.transform, "Accept", () => ui.SendFriendRequestAnswer(true));
        Button("DeclineFriendButton", ui.friendRequestPanel.transform, "Decline", () => ui.SendFriendRequestAnswer(false));
        ui.invitationUIParent = Obj("Invitations", pr).transform;
        // The shop panel starts inactive.
        ui.shopCanvas = Obj("ShopPanel", pr, false);
        Text("ShopTitle", ui.shopCanvas.transform, "Shop");
        Button("CloseShopButton", ui.shopCanvas.transform, "Close", () => ui.shopCanvas.SetActive(false));

        // List entry prefabs; the room entry's buttons call its own InRoomPlayerUI.
        ui.inRoomPlayerUIPrefab = RoomEntry("RoomPlayer", true);
        ui.inRoomLocalPlayerUIPrefab = RoomEntry("RoomLocalPlayer", false);
        // The invite prefab's two texts become children 0 and 1, the name first and then the id.
        ui.inviteFriendsUIPrefab = Prefab("InviteFriendButton", typeof(Image), typeof(Button), typeof(InviteFriendUI));
        Text("FriendName", ui.inviteFriendsUIPrefab.transform);
        Text("FriendId", ui.inviteFriendsUIPrefab.transform);
        ui.invitationUIPrefab = Prefab("InvitationButton", typeof(Image), typeof(Button), typeof(InvitationUI));
        Text("InvitationText", ui.invitationUIPrefab.transform);
    }

    /// <summary>
    /// Builds a room list entry with nickname and user id texts. Only when other is true does it
    /// add the add-friend and kick buttons, each wired to the entry's own InRoomPlayerUI.
    /// </summary>
    static GameObject RoomEntry(string name, bool other)
    {
        GameObject p = Prefab(name);
        InRoomPlayerUI e = p.AddComponent<InRoomPlayerUI>();
        e.nickName = Text("PlayerNickName", p.transform);
        e.userID = Text("PlayerUserId", p.transform);
        if (other)
        {
            e.addFriendButton = Button("AddFriendButton", p.transform, "Add Friend", e.AddFriend).gameObject;
            e.kickPlayerButton = Button("KickButton", p.transform, "Kick", e.KickPlayer).gameObject;
        }
        return p;
    }
    #endregion
}
