/*
 * The menu scene's UI: MainMenuUI with its pages and modals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // The title view with its buttons, the page panel holding the five pages (indexed as
    // SetActivePage uses them) and the modals in MainMenuUIModal order, hidden until shown.
    static MainMenuUI BuildMenu(World world, Transform canvas)
    {
        // Builds the root under the canvas before anything else, because every element below hangs
        // off its transform t.
        GameObject root = Ui(canvas, "MainMenu");
        // The AudioSource is added ahead of MainMenuUI, so the menu object carries its own sound
        // source next to the component.
        root.AddComponent<AudioSource>();
        MainMenuUI menu = root.AddComponent<MainMenuUI>();
        Transform t = root.transform;
        menu.world = world;
        // MainMenuUI keeps the Canvas component itself, fetched from the transform passed in
        // rather than from the new root.
        menu.canvas = canvas.GetComponent<Canvas>();
        menu.inputPadding = 20f;
        // The achievement list lives on the menu root, so it is filled here once and shared for
        // the menu's lifetime.
        menu.achievements = root.AddComponent<AchievementConfig>();
        menu.achievements.achievements = MenuAchievements();

        // The title group keeps a fixed "Slingshot" name and a separate subtitle text. Only the
        // subtitle and the version text are stored for later updates.
        menu.title = Ui(t, "Title");
        Text(menu.title.transform, "Name", "Slingshot");
        menu.subTitleText = Text(menu.title.transform, "Subtitle");
        menu.version = Text(t, "Version");
        // Title placement and page timing are plain values stored on the menu; nothing in this
        // method reads them back.
        menu.titlePosition = new Vector2(-160f, -120f);
        menu.pageTitleOffset = new Vector2(0f, 100f);
        menu.pageTime = 0.3f;

        menu.topButtons = Ui(t, "TopButtons");
        Transform top = menu.topButtons.transform;
        // Each top button is wired straight to a MainMenuUI handler. About opens the credits, and
        // Quit asks for confirmation first: the real quit is bound to the QuitYes button of the
        // quit modal further down.
        menu.instagramButton = Button(top, "Instagram", menu.ButtonInstagram);
        menu.blueskyButton = Button(top, "Bluesky", menu.ButtonBluesky);
        menu.webButton = Button(top, "Web", menu.ButtonWeb);
        menu.aboutButton = Button(top, "About", menu.ButtonCredits);
        menu.quitButton = Button(top, "Quit", menu.ButtonQuitConfirmation);
        menu.topButtonsPosition = 40f;
        menu.bottomButtonAspect = 2f;

        menu.buttons = Ui(t, "Buttons");
        Transform buttons = menu.buttons.transform;
        menu.playButton = Button(buttons, "Play", menu.ButtonPlay);
        // Progress, Settings and Nutopedia are kept in locals only so their game objects can
        // become the lastSelection of their page entries. The Updates button is not kept at all.
        ButtonUI progress = Button(buttons, "Progress", menu.ButtonProgress);
        ButtonUI settings = Button(buttons, "Settings", menu.ButtonSettings);
        ButtonUI nutopedia = Button(buttons, "Nutopedia", menu.ButtonNutopedia);
        Button(buttons, "Updates", menu.ButtonUpdates);
        // The top row gets a horizontal step of (100, 0) and the main buttons a vertical one of
        // (0, -100). The whole button column is then moved 200 units below the root.
        Stack(top, 100f, 0f);
        Stack(buttons, 0f, -100f);
        buttons.localPosition = new Vector3(0f, -200f, 0f);

        // The fade image starts hidden. PlayUI is later handed this same Image, so both components
        // drive one overlay.
        menu.fadeImage = Img(t, "Fade");
        menu.fadeImage.gameObject.SetActive(false);

        // Pages: entry 0 is the square panel, 1 and 2 the landscape and portrait ones of the
        // orientable pages.
        menu.pages = Img(t, "Pages");
        Transform pages = menu.pages.transform;
        // Three backgrounds and three sizes pair up by index. The landscape panel is 1600 by 800
        // (2:1), and the portrait one is 900 by 1500.
        menu.pageBackgrounds = Many(3, i => new Sprite());
        menu.pageSizes = new[] { new Vector2(1400f, 800f), new Vector2(1600f, 800f), new Vector2(900f, 1500f) };
        // Back is a child of the shared pages panel, not of any page, so one button serves all
        // five pages.
        Button(pages, "Back", menu.ButtonBack).transform.localPosition = new Vector3(-600f, 400f, 0f);
        // Settings is built before the entry array because its entry needs settingsUI.theme as the
        // initial selection.
        SettingsUI settingsUI = MenuSettings(world, menu, pages);
        // The order here fixes the page index: Progress 0, Settings 1, Nutopedia 2, Credits 3,
        // Play 4. Only Progress and Settings are marked orientable, and each entry remembers the
        // menu button to reselect when the page closes.
        menu.pageEntries = new[]
        {
            new MainMenuUIPage { name = "Progress", pageUI = MenuProgress(world, pages), lastSelection = progress.gameObject, orientable = true },
            new MainMenuUIPage { name = "Settings", pageUI = settingsUI, initialSelection = settingsUI.theme.gameObject, lastSelection = settings.gameObject, orientable = true },
            new MainMenuUIPage { name = "Nutopedia", pageUI = MenuNutopedia(world, pages), lastSelection = nutopedia.gameObject },
            new MainMenuUIPage { name = "Credits", pageUI = MenuCredits(pages), lastSelection = menu.aboutButton.gameObject },
            new MainMenuUIPage { name = "Play", pageUI = MenuPlay(world, menu, pages), lastSelection = menu.playButton.gameObject },
        };
        // Every page object and then the panel itself are switched off, so the menu opens on the
        // title view with no page showing.
        foreach (MainMenuUIPage entry in menu.pageEntries)
            entry.pageUI.gameObject.SetActive(false);
        menu.pages.gameObject.SetActive(false);

        // Both arrays have five slots. modals is filled by each modal's enum value, while
        // modalSelections uses the literals 0 to 4 in the order the modals are built below.
        menu.modals = new GameObject[5];
        menu.modalSelections = new GameObject[5];
        // Makes a hidden Image named after the enum value plus "Modal", for example
        // MainMenuUIModal.Quit gives "QuitModal". It adds the message text, files the object under
        // (int)modal and returns its transform for the caller to add controls.
        Transform Modal(MainMenuUIModal modal, string text)
        {
            GameObject go = Img(t, modal + "Modal").gameObject;
            Text(go.transform, "Message", text);
            go.SetActive(false);
            menu.modals[(int)modal] = go;
            return go.transform;
        }
        Transform name = Modal(MainMenuUIModal.Name, "Choose the name shown with your scores.");
        // The name input and the share toggle are built with null handlers. The modal's values are
        // read through the stored fields when NameOkay runs ButtonName.
        menu.nameField = Input(name, "NameInput", null);
        menu.nameShareToggle = Toggle(name, "NameShare", null);
        // Sharing starts ticked, so a player who just presses Okay keeps score sharing on.
        menu.nameShareToggle.isOn = true;
        Text(name, "NameShareLabel", "Share my scores on the online scoreboard");
        Button(name, "NameOkay", menu.ButtonName, "Okay");
        // The text field, not the Okay button, is what gets selected first when the name modal
        // opens.
        menu.modalSelections[0] = menu.nameField.gameObject;
        Transform share = Modal(MainMenuUIModal.Share, "Share your scores?");
        menu.shareField = Text(share, "Description");
        // Yes is the share modal's first selection, while No is created without being stored.
        menu.modalSelections[1] = Button(share, "ShareYes", menu.ButtonShareYes, "Yes").gameObject;
        Button(share, "ShareNo", menu.ButtonShareNo, "No");
        // Four description variants are kept for the share modal. Which one fills shareField is
        // decided outside this method.
        menu.shareDescriptions = new[]
        {
            "Your best scores go to the online scoreboard under your name.",
            "Your best scores go to the online scoreboard and to your Play Games leaderboards.",
            "Your best scores go to the online scoreboard and to your Game Center leaderboards.",
            "Your best scores go to the online scoreboard under your Steam name.",
        };
        Transform reset = Modal(MainMenuUIModal.Reset, "Scores are no longer shared. Remove your scores from the online scoreboard too?");
        Button(reset, "ResetYes", menu.ButtonReset, "Remove");
        // For the remove-scores question, the first selection is Keep, the choice that changes
        // nothing.
        menu.modalSelections[2] = Button(reset, "ResetNo", menu.ButtonNoReset, "Keep").gameObject;
        Transform info = Modal(MainMenuUIModal.Info, "The game has been updated: see Updates for what is new.");
        menu.modalSelections[3] = Button(info, "InfoOkay", menu.ButtonInfoOkay, "Okay").gameObject;
        Transform quit = Modal(MainMenuUIModal.Quit, "Quit the game?");
        Button(quit, "QuitYes", menu.ButtonQuit, "Quit");
        // In the quit modal, Stay is the first selection, so confirming without moving focus does
        // not quit.
        menu.modalSelections[4] = Button(quit, "QuitNo", menu.ButtonNoReset, "Stay").gameObject;
        // This loop touches every slot, so it relies on each of the five Modal calls above having
        // filled its own index. It then moves each modal to x = 2000 and gives its children the
        // same (0, -100) step as the main buttons.
        foreach (GameObject modal in menu.modals)
        {
            modal.transform.localPosition = new Vector3(2000f, 0f, 0f);
            Stack(modal.transform, 0f, -100f);
        }

        return menu;
    }

    // One definition per AchievementType, in its order; the counted ones follow Steam's stats.
    static AchievementDefinition[] MenuAchievements()
    {
        // increments defaults to 1 and stat to null, so a one-shot achievement needs only a title
        // and description. Counted ones pass both: "Slinger" completes at 100 under the "nuts"
        // stat, which "Nutty" shares with a goal of 1,000.
        AchievementDefinition A(string title, string description, int increments = 1, string stat = null)
        {
            return new AchievementDefinition { title = title, description = description, increments = increments, steamStat = stat, color = Color.white };
        }
        // There are sixteen entries, whose order must stay aligned with AchievementType. Inserting
        // one in the middle shifts every later achievement onto the wrong type.
        return new[]
        {
            A("That's Nuts", "Finish a game."),
            A("Slinger", "Fire 100 nuts.", 100, "nuts"),
            A("Nutty", "Fire 1,000 nuts.", 1000, "nuts"),
            A("Sharp Shooter", "Hit 10 parachuting critters.", 10, "parachutes"),
            A("Anti-Air", "Hit 100 parachuting critters.", 100, "parachutes"),
            A("Century", "Score 100 points in a game."),
            A("Double Century", "Score 200 points in a game."),
            A("High Roller", "Score 500 points in a game."),
            A("Hot Potato", "Knock out 6 critters with one nut."),
            A("Big Boom", "Catch 5 critters in one explosion."),
            A("Sluggish", "Keep a critter in puddles for 15 seconds."),
            A("Chicken Sandwich", "Catch a critter between two walls."),
            A("Overkill", "Hit a critter that is already knocked out."),
            A("Robust", "Hold 6 lives at once."),
            A("Timelord", "Stop time for 30 seconds in one game."),
            A("Stylist", "Finish a game in a theme other than the park."),
        };
    }

    // A tabs bar whose buttons call the page's handlers; tab i shows page i.
    static TabUI MenuTabs(Transform parent, string[] names, string[] labels, params UnityAction[] actions)
    {
        TabUI tabs = Add<TabUI>(parent, "Tabs");
        // The tab count comes from names.Length, and labels and actions are read at the same
        // index. Each caller therefore passes equal lengths; a shorter actions array would throw
        // here.
        tabs.tabs = Many(names.Length, i => Button(tabs.transform, names[i], actions[i], labels[i]));
        foreach (ButtonUI tab in tabs.tabs)
            tab.toggled = Img(tab.transform, "On");
        tabs.leftPrompt = Img(tabs.transform, "PromptLeft");
        tabs.rightPrompt = Img(tabs.transform, "PromptRight");
        return tabs;
    }

    // A page object with its click sound.
    static T MenuPage<T>(Transform parent, string name) where T : Component
    {
        // Every page gets its own AudioSource next to the page component T, which is the value
        // returned.
        GameObject go = Ui(parent, name);
        go.AddComponent<AudioSource>();
        return go.AddComponent<T>();
    }

    // Achievements (0), local scores with stats (1) and the online leaderboard (2) per mode.
    static ProgressUI MenuProgress(World world, Transform parent)
    {
        ProgressUI page = MenuPage<ProgressUI>(parent, "ProgressPage");
        Transform t = page.transform;
        page.world = world;
        // The tab order (Achievements, Stats, Leaderboard) matches the tab indices 0 to 2 named
        // above the method.
        page.tabs = MenuTabs(t, new[] { "Achievements", "Stats", "Leaderboard" }, new[] { "Achievements", "Stats", "Leaderboard" },
            page.ButtonAchievements, page.ButtonStats, page.ButtonLeaderboard);

        // The mode dropdown, its label and its prompt all sit inside one frame, so one
        // RectTransform can be moved for both layouts.
        page.modeFrame = Ui(t, "ModeFrame").GetComponent<RectTransform>();
        page.modeLabel = Text(page.modeFrame, "ModeLabel", "Mode").gameObject;
        page.modePrompt = Img(page.modeFrame, "ModePrompt");
        page.mode = Dropdown(page.modeFrame, "Mode", page.MenuMode);
        // localMode and globalMode each hold two layout positions. They are equal here, so the
        // frame lands in the same spot whether local or global scores show.
        page.localMode = new[] { new Vector2(-450f, 280f), new Vector2(0f, 600f) };
        page.globalMode = new[] { new Vector2(-450f, 280f), new Vector2(0f, 600f) };

        AchievementUI achievements = Add<AchievementUI>(t, "AchievementList");
        achievements.content = Ui(achievements.transform, "Content").GetComponent<RectTransform>();
        achievements.colorIncomplete = new Color(1f, 1f, 1f, 0.4f);
        // The achievement row is created with a null parent, so it sits outside the canvas.
        // MakePrefab turns it into the template assigned to rowPrefab.
        GameObject row = Ui(null, "Achievement");
        Text(row.transform, "Title");
        Text(row.transform, "Description");
        Img(row.transform, "Icon");
        Engine.MakePrefab(row);
        achievements.rowPrefab = row;
        page.achievements = achievements;

        ScoreUI scores = Scores(t);
        page.scoreFrame = scores.GetComponent<RectTransform>();
        // These are size offsets for the score frame, two per list. In the first layout the local
        // list gives up 600 units of width against the global list's 100. In the second layout the
        // local list also starts 300 higher at the bottom edge.
        page.localSizeMin = new[] { new Vector2(0f, 0f), new Vector2(0f, 300f) };
        page.localSizeMax = new[] { new Vector2(-600f, -80f), new Vector2(0f, -80f) };
        page.globalSizeMin = new[] { new Vector2(0f, 0f), new Vector2(0f, 0f) };
        page.globalSizeMax = new[] { new Vector2(-100f, -80f), new Vector2(0f, -80f) };
        page.scores = scores;

        StatsUI stats = Add<StatsUI>(t, "StatsPanel");
        Text(stats.transform, "StatsLabelsLeft", "Games\nLongest game");
        Text(stats.transform, "StatsLabelsRight", "Nuts\nHits\nBounces");
        // There are two stats texts, one beside each label column: the left answers "Games" and
        // "Longest game", the right "Nuts", "Hits" and "Bounces".
        stats.statsText = new[] { Text(stats.transform, "StatsLeft"), Text(stats.transform, "StatsRight") };
        page.stats = stats;
        return page;
    }

    // A scoreboard: the scroll frames, the loading spinner and failure text, and the row prefab.
    static ScoreUI Scores(Transform parent)
    {
        ScoreUI scores = Add<ScoreUI>(parent, "Scores");
        Transform s = scores.transform;
        GameObject frame = Ui(s, "ScrollFrame");
        GameObject framePortrait = Ui(s, "ScrollFramePortrait");
        // The two scroll frames form a pair of layouts. Each frame has its own Up and Down
        // buttons, but both call the same global scroll handlers, so either layout scrolls the
        // same list.
        scores.scrollFrame = new[] { frame, framePortrait };
        scores.scrollUp = new[]
        {
            Button(frame.transform, "ScrollUp", scores.ButtonScrollGlobalUp, "Up"),
            Button(framePortrait.transform, "ScrollUpPortrait", scores.ButtonScrollGlobalUp, "Up"),
        };
        scores.scrollDown = new[]
        {
            Button(frame.transform, "ScrollDown", scores.ButtonScrollGlobalDown, "Down"),
            Button(framePortrait.transform, "ScrollDownPortrait", scores.ButtonScrollGlobalDown, "Down"),
        };
        // Both frames, the spinner and the failure text start hidden, leaving the scoreboard blank
        // until its code shows one of them.
        frame.SetActive(false);
        framePortrait.SetActive(false);
        scores.loadingSpinner = Ui(s, "Loading");
        SpinnerUI spinner = scores.loadingSpinner.AddComponent<SpinnerUI>();
        spinner.spinner = Img(scores.loadingSpinner.transform, "Spinner").GetComponent<RectTransform>();
        spinner.speed = 360f;
        Text(scores.loadingSpinner.transform, "LoadingText", "Loading scores...");
        scores.loadingSpinner.SetActive(false);
        scores.loadingFailed = Text(s, "LoadingFailed", "The scores could not be loaded.").gameObject;
        scores.loadingFailed.SetActive(false);
        scores.rowRoot = Ui(s, "Rows").transform;
        // There is one row per score on a scoreboard page, so rowCount times the 48-unit row
        // height is the height the rows take.
        scores.rowCount = Scoreboard.PageSize;
        scores.rowHeight = 48f;
        // The score row template is built with a null parent and holds its own Image background
        // and RectTransform for recoloring and placing copies.
        GameObject scoreRow = Ui(null, "ScoreRow");
        ScoreRowUI rowUI = scoreRow.AddComponent<ScoreRowUI>();
        rowUI.background = scoreRow.AddComponent<Image>();
        rowUI.rectTransform = scoreRow.GetComponent<RectTransform>();
        rowUI.rankText = Text(scoreRow.transform, "Rank");
        rowUI.headingText = Text(scoreRow.transform, "Heading");
        rowUI.scoreText = Text(scoreRow.transform, "Score");
        rowUI.seedIcon = Img(scoreRow.transform, "Seeded");
        Engine.MakePrefab(scoreRow);
        scores.rowPrefab = scoreRow;
        // Odd and even row colors alternate, and rowCurrent marks a highlighted row. scoreEmpty is
        // scoreNormal at 0.4 alpha, a faded version of the same brown.
        scores.rowOdd = new Color(0.9f, 0.85f, 0.75f);
        scores.rowEven = new Color(0.95f, 0.9f, 0.8f);
        scores.rowCurrent = new Color(1f, 0.95f, 0.6f);
        scores.scoreTop = new Color(0.85f, 0.55f, 0.1f);
        scores.scoreCurrent = new Color(0.6f, 0.3f, 0.1f);
        scores.scoreNormal = new Color(0.3f, 0.25f, 0.2f);
        scores.scoreEmpty = new Color(0.3f, 0.25f, 0.2f, 0.4f);
        return scores;
    }

    // Theme, quality, weather and fullscreen on the left; sound, music and sharing on the right;
    // the player's name above them.
    static SettingsUI MenuSettings(World world, MainMenuUI menu, Transform parent)
    {
        SettingsUI page = MenuPage<SettingsUI>(parent, "SettingsPage");
        Transform t = page.transform;
        page.world = world;
        page.mainMenu = menu;
        page.settingsName = Ui(t, "NameRow").GetComponent<RectTransform>();
        page.settingsLeft = Ui(t, "LeftColumn").GetComponent<RectTransform>();
        page.settingsRight = Ui(t, "RightColumn").GetComponent<RectTransform>();
        page.verticalSeparator = Img(t, "Separator").GetComponent<RectTransform>();
        // Each position and size array holds two layouts for the name row and the two columns. In
        // the second layout the columns share x = 0 and stack vertically (left at y 200, right at
        // y -280) instead of standing side by side at x = -320 and 320.
        page.namePositions = new[] { new Vector2(0f, 280f), new Vector2(0f, 560f) };
        page.nameSizes = new[] { new Vector2(1200f, 80f), new Vector2(760f, 80f) };
        page.leftPositions = new[] { new Vector2(-320f, -40f), new Vector2(0f, 200f) };
        page.leftSizes = new[] { new Vector2(560f, 480f), new Vector2(760f, 480f) };
        page.rightPositions = new[] { new Vector2(320f, -40f), new Vector2(0f, -280f) };
        page.rightSizes = new[] { new Vector2(560f, 480f), new Vector2(760f, 360f) };
        page.rowHeight = 90f;
        page.mobileOffset = 40f;
        page.labelEnabled = Color.white;
        // Disabled labels use white at 0.4 alpha, the same value the achievement list uses for
        // incomplete entries.
        page.labelDisabled = new Color(1f, 1f, 1f, 0.4f);

        Transform name = page.settingsName;
        Text(name, "NameLabel", "Name");
        // The name row has both an editable name field and a separate account name text with an
        // icon. Four platform icons are prepared for that icon.
        page.nameEdit = Input(name, "PlayerName", page.InputName);
        page.nameText = Text(name, "AccountName");
        page.nameIcon = Img(name, "AccountIcon");
        page.platformIcons = Many(4, i => new Sprite());

        Transform left = page.settingsLeft;
        page.theme = Dropdown(left, "Theme", page.MenuTheme);
        page.quality = Dropdown(left, "Quality", page.MenuQuality);
        // The quality options are set after the dropdown is built, so index 0 is Low, 1 Medium and
        // 2 High as MenuQuality receives them.
        page.quality.options = new List<TMP_Dropdown.OptionData>
        {
            new TMP_Dropdown.OptionData("Low"), new TMP_Dropdown.OptionData("Medium"), new TMP_Dropdown.OptionData("High"),
        };
        page.weatherLabel = Text(left, "WeatherLabel", "Weather");
        page.weather = Toggle(left, "Weather", page.ToggleWeather);
        // Fullscreen sits in its own row object, so the whole row can be shown or hidden apart
        // from the toggle.
        page.fullscreenRow = Ui(left, "FullscreenRow");
        page.fullscreen = Toggle(page.fullscreenRow.transform, "Fullscreen", page.ToggleFullscreen);

        Transform right = page.settingsRight;
        page.sound = Dropdown(right, "Sound", page.MenuSound);
        // Sound indices run 0 Off, 1 Minimal, 2 Full. Music is a separate toggle.
        page.sound.options = new List<TMP_Dropdown.OptionData>
        {
            new TMP_Dropdown.OptionData("Off"), new TMP_Dropdown.OptionData("Minimal"), new TMP_Dropdown.OptionData("Full"),
        };
        page.soundMusic = Toggle(right, "Music", page.ToggleMusic);
        page.shareScores = Toggle(right, "ShareScores", page.ToggleSharing);
        // Both columns get the same (0, -100) step as the main buttons, applied after all their
        // children exist.
        Stack(left, 0f, -100f);
        Stack(right, 0f, -100f);
        return page;
    }

    // Nuts, critters and powerups as entries with thumbnails, upgrades as cards.
    static NutopediaUI MenuNutopedia(World world, Transform parent)
    {
        NutopediaUI page = MenuPage<NutopediaUI>(parent, "NutopediaPage");
        Transform t = page.transform;
        page.world = world;
        page.tabs = MenuTabs(t, new[] { "Nuts", "Critters", "Powerups", "Upgrades" }, new[] { "Nuts", "Critters", "Powerups", "Upgrades" },
            page.ButtonNuts, page.ButtonCritters, page.ButtonPowerups, page.ButtonUpgrades);
        // Previous and Next step through entries within the current tab, which MenuTabs selects.
        page.left = Button(t, "Previous", page.ButtonPrev, "<");
        page.right = Button(t, "Next", page.ButtonNext, ">");

        page.entryImage = Img(t, "EntryImage");
        page.entryName = Text(t, "EntryName");
        page.entryDescription = Text(t, "EntryDescription");
        page.entryPoints = Text(t, "EntryPoints");
        // The points color is a white-to-gold gradient with full alpha at both ends.
        // Gradient.Evaluate(0) gives white, Evaluate(1) gold, and Evaluate(0.5) a color halfway
        // between.
        page.entryPointsColor = new Gradient();
        page.entryPointsColor.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(1f, 0.75f, 0.1f), 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });

        // The card shows upgrades. rarity holds three colors, and borders holds two images.
        CardUI card = Add<CardUI>(t, "EntryCard");
        card.coverBackground = Img(card.transform, "CoverBackground");
        card.cover = Img(card.transform, "Cover");
        card.borders = Many(2, i => Img(card.transform, "Border" + i));
        card.title = Text(card.transform, "CardTitle");
        card.description = Text(card.transform, "CardDescription");
        card.rarity = new[] { new Color(0.85f, 0.85f, 0.85f), new Color(0.3f, 0.7f, 1f), new Color(1f, 0.6f, 0.1f) };
        page.entryCard = card;
        page.entryPage = Text(t, "EntryPage");
        page.entryCost = Text(t, "EntryCost");
        page.entryHeartFrame = Ui(t, "EntryHearts").GetComponent<RectTransform>();
        // Three heart images display a heart cost, and two category images display an upgrade's
        // categories. categories has one sprite per UpgradeCategory value below Count.
        page.entryHeartCost = Many(3, i => Img(page.entryHeartFrame, "Heart" + i));
        page.entryCategory = Many(2, i => Img(t, "Category" + i));
        page.categories = Many((int)UpgradeCategory.Count, i => new Sprite());

        // points defaults to 0, which is what the nuts and powerups keep. Only the critters pass a
        // value.
        NutopediaEntry E(string name, string description, int points = 0)
        {
            return new NutopediaEntry { name = name, description = description, points = points };
        }
        page.nuts = new[]
        {
            E("Acorn", "The everyday nut: it bounces three times before it breaks."),
            E("Coconut", "Bounces twice. With a wall upgrade it leaves a wall where it breaks."),
            E("Walnut", "Bounces three times. With a puddle upgrade it leaves a puddle that slows critters."),
            E("Pistachio", "Breaks on its first landing and explodes, knocking out the critters close by."),
        };
        // Critter points run from 1 (Hamster, Chicken) up to 6 (Mangolin).
        page.critters = new[]
        {
            E("Hamster", "Slow and steady.", 1),
            E("Squirrel", "Quick on its feet.", 2),
            E("Goose", "Waddles in, and sometimes drops in by parachute.", 2),
            E("Chicken", "Clucks along at its own pace.", 1),
            E("Dog", "The fastest walker, and hard to slow down in puddles.", 3),
            E("Grasshopper", "A bonus critter that leaps over walls.", 5),
            E("Hawk", "A bonus critter that flies over the field.", 5),
            E("Mangolin", "A rare bonus critter that rolls by at speed.", 6),
        };
        page.powerups = new[]
        {
            E("Life", "Gives back a life."),
            E("Skull", "Knocks out every critter on the field."),
            E("Clock", "Stops time for a few seconds."),
            E("Coin", "Money for the shop in Scavenger."),
        };

        page.previewFrame = Ui(t, "Previews").GetComponent<RectTransform>();
        // Eight preview thumbnails and eight indicators match the longest list here, the eight
        // critters; nuts and powerups use four each.
        page.previews = Many(8, i => Img(page.previewFrame, "Preview" + i));
        page.selections = Many(8, i => Img(page.previewFrame, "Indicator" + i));
        page.unselected = new Color(1f, 1f, 1f, 0.6f);
        page.selected = Color.white;
        page.previewSize = new Vector3(64f, 96f, 88f);
        page.previewOffset = new Vector2(-24f, -320f);
        page.indicatorUnselected = new Color(1f, 1f, 1f, 0.3f);
        page.indicatorSelected = Color.white;
        return page;
    }

    // The team, the testers and the release notes read from notes.json.
    static CreditsUI MenuCredits(Transform parent)
    {
        CreditsUI page = MenuPage<CreditsUI>(parent, "CreditsPage");
        Transform t = page.transform;
        page.tabs = MenuTabs(t, new[] { "Team", "Testers", "ReleaseNotes" }, new[] { "Team", "Testers", "Updates" },
            page.ButtonTeam, page.ButtonTesters, page.ButtonUpdates);
        GameObject team = Ui(t, "TeamPage");
        Text(team.transform, "TeamText", "Design, code, art and sound\nThe studio team\n\nDesktop build\nThe engineering team");
        GameObject testers = Ui(t, "TestersPage");
        Text(testers.transform, "TestersText", "Thanks to everyone who played the early builds and told us what they found.");

        UpdatesUI updates = Add<UpdatesUI>(t, "UpdatesPage");
        // notes.json is read from the application base directory while the menu is built, and
        // File.ReadAllText throws if it is absent. The text is wrapped in a TextAsset for
        // UpdatesUI to read.
        updates.notesAsset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "notes.json")));
        // The ScrollRect sits on the updates page itself, with a Viewport child holding the
        // Contents object that scrolls.
        updates.scrollRect = updates.gameObject.AddComponent<ScrollRect>();
        updates.scrollRect.viewport = Ui(updates.transform, "Viewport").GetComponent<RectTransform>();
        updates.scrollContents = Ui(updates.scrollRect.viewport, "Contents");
        // The top and bottom gradient images share one color, and gradientFade gives their extent
        // in units.
        updates.gradientTop = Img(updates.transform, "GradientTop");
        updates.gradientBottom = Img(updates.transform, "GradientBottom");
        updates.gradientColor = new Color(0.95f, 0.9f, 0.8f);
        updates.gradientFade = 50f;
        updates.scrollStep = 60f;
        updates.bulletIndent = 1.5f;
        updates.colorRelease = new Color(0.2f, 0.6f, 0.2f);
        updates.colorBeta = new Color(0.2f, 0.4f, 0.8f);
        updates.colorAlpha = new Color(0.8f, 0.3f, 0.2f);
        updates.colorDate = new Color(0.5f, 0.45f, 0.4f);
        updates.colorFeature = new Color(0.85f, 0.5f, 0.1f);
        updates.colorSection = new Color(0.3f, 0.25f, 0.2f);
        updates.colorAdd = new Color(0.2f, 0.6f, 0.2f);
        updates.colorChange = new Color(0.2f, 0.4f, 0.8f);
        updates.colorFix = new Color(0.8f, 0.3f, 0.2f);
        updates.colorBold = new Color(0.3f, 0.25f, 0.2f);
        // The release row template has a header, a body and a separator. It is parented to nothing
        // and made a prefab, like the other row templates.
        GameObject row = Ui(null, "Release");
        UpdatesRowUI rowUI = row.AddComponent<UpdatesRowUI>();
        rowUI.header = Text(row.transform, "Header");
        rowUI.body = Text(row.transform, "Body");
        rowUI.separator = Img(row.transform, "Separator");
        Engine.MakePrefab(row);
        updates.rowPrefab = row;

        // Page objects follow the tab order Team, Testers, Updates. The third tab is named
        // "ReleaseNotes" but labeled "Updates".
        page.pages = new[] { team, testers, updates.gameObject };
        page.updates = updates;
        return page;
    }

    // Resume the saved run (0), a tile per game mode (1), or a typed or pasted seed (2).
    static PlayUI MenuPlay(World world, MainMenuUI menu, Transform parent)
    {
        PlayUI page = MenuPage<PlayUI>(parent, "PlayPage");
        Transform t = page.transform;
        page.world = world;
        page.mainMenu = menu;
        // The shared fade image from BuildMenu is reused here rather than a new one.
        page.fadeImage = menu.fadeImage;
        page.tabs = MenuTabs(t, new[] { "Resume", "NewGame", "Seeded" }, new[] { "Resume", "New Game", "Seed" },
            page.ButtonResume, page.ButtonNewGame, page.ButtonSeeded);
        page.seedSound = new AudioClip();
        // The angle sequence starts and ends at 0, so the wiggle leaves the element upright.
        // seedAnimationTime is the value stored alongside it.
        page.seedAnimationAngles = new[] { 0f, 8f, -8f, 0f };
        page.seedAnimationTime = 0.1f;

        page.resume = Ui(t, "ResumeFrame");
        Transform r = page.resume.transform;
        page.resumeCover = Img(r, "ResumeCover");
        page.resumeMode = Text(r, "ResumeMode");
        Text(r, "ScoreLabel", "Score");
        page.resumeScore = Text(r, "ResumeScore");
        Text(r, "LivesLabel", "Lives");
        page.resumeLives = Text(r, "ResumeLives");
        page.resumeCoinsIcon = Img(r, "CoinsIcon");
        page.resumeCoins = Text(r, "ResumeCoins");
        Text(r, "SeedLabel", "Seed");
        page.resumeSeed = Text(r, "ResumeSeed");
        // The resume frame shows mode, score, lives, coins and seed for the saved run. It has Copy
        // for the seed and Continue to resume.
        page.seedCopyButton = Button(r, "CopySeed", page.ButtonCopySeed, "Copy");
        page.resumeButton = Button(r, "Continue", page.ButtonPlayResume);

        page.newGame = Ui(t, "NewGameFrame");
        // plays holds one handler per mode, Endless then Scavenger. world.modes must list at most
        // two modes in that order, or plays[i] throws.
        UnityAction[] plays = { page.ButtonPlayEndless, page.ButtonPlayScavenger };
        page.tiles = Many(world.modes.Length, i => MenuTile(page.newGame.transform, world.modes[i].label, plays[i]));

        page.seeded = Ui(t, "SeededFrame");
        Transform s = page.seeded.transform;
        // The seed field takes two handlers: InputSeedEndEdit when editing ends and
        // InputSeedChanged on each change.
        page.seedField = Input(s, "Seed", page.InputSeedEndEdit, page.InputSeedChanged);
        page.seedPasteButton = Button(s, "PasteSeed", page.ButtonPasteSeed, "Paste");
        page.seededCover = Img(s, "SeededCover");
        page.seededMode = Text(s, "SeededMode");
        page.seededButton = Button(s, "PlaySeed", page.ButtonPlaySeeded, "Play");
        page.seededPlay = Img(page.seededButton.transform, "PlayIcon");
        page.seededSprite = new Sprite();
        // The resume and seed frames stack vertically at (0, -100), while the mode tiles sit side
        // by side 400 units apart.
        Stack(r, 0f, -100f);
        Stack(page.newGame.transform, 400f, 0f);
        Stack(s, 0f, -100f);
        return page;
    }

    // A game mode tile: pressing it plays the mode; index 0 is its idle look, 1 its selected look.
    static PlayUITile MenuTile(Transform parent, string name, UnityAction play)
    {
        GameObject go = Ui(parent, name);
        go.AddComponent<Image>();
        // The tile's own Button calls the play action directly, so clicking a tile starts its mode
        // with no extra confirm step.
        go.AddComponent<Button>().onClick.AddListener(play);
        PlayUITile tile = go.AddComponent<PlayUITile>();
        tile.cover = Img(go.transform, "Cover");
        tile.shadow = Img(go.transform, "Shadow");
        tile.borders = Many(2, i => Img(go.transform, "Border" + i));
        tile.titleFrame = Img(go.transform, "TitleFrame");
        tile.titleText = Text(tile.titleFrame.transform, "Title");
        tile.descriptionFrame = Img(go.transform, "DescriptionFrame");
        tile.descriptionText = Text(tile.descriptionFrame.transform, "Description");
        tile.playImage = Img(go.transform, "PlayIcon");
        // Every two-entry array below is read as [idle, selected]. The frames and cover dim to 0.7
        // grey when idle, borders turn gold when selected, and the shadow darkens from 0.2 to 0.4
        // alpha.
        Color dim = new Color(0.7f, 0.7f, 0.7f);
        tile.colorTitleFrame = new[] { dim, Color.white };
        tile.colorDescriptionFrame = new[] { dim, Color.white };
        tile.colorCover = new[] { dim, Color.white };
        tile.colorBorder = new[] { new Color(0.5f, 0.4f, 0.3f), new Color(1f, 0.8f, 0.3f) };
        tile.colorTitle = new[] { new Color(0.3f, 0.25f, 0.2f), Color.black };
        tile.colorDescription = new[] { new Color(0.3f, 0.25f, 0.2f), Color.black };
        tile.colorShadow = new[] { new Color(0f, 0f, 0f, 0.2f), new Color(0f, 0f, 0f, 0.4f) };
        tile.materialTitle = new Material[2];
        // A selected tile is drawn 5% larger (1.05). Its wiggle of 3 degrees each way starts and
        // ends at 0.
        tile.scale = new[] { 1f, 1.05f };
        tile.animationAngles = new[] { 0f, 3f, -3f, 0f };
        tile.animationTime = 0.1f;
        tile.showPrompt = ButtonUIPrompt.Never;
        return tile;
    }
}
