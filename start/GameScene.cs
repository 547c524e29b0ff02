/*
 * The Game and Tutorial scenes' UI: GameUI with its display, pause, shop, upgrade, round-over and
 * game-over screens, and the tutorial guide.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the GameUI under the canvas and wires its buttons to the World and to GameUI's own
    /// handlers. The shop, upgrade view and round-over page are built after the pause and game-over
    /// screens, and the fade image is built last, so under Unity's sibling order the fade draws
    /// over everything else.
    /// </summary>
    static GameUI BuildGameUI(World world, Transform canvas)
    {
        GameUI ui = Add<GameUI>(canvas, "GameUI");
        Transform t = ui.transform;
        ui.pulseFrames = Pulse();

        ui.gameFrame = Ui(t, "Display");
        Transform d = ui.gameFrame.transform;
        ui.scoreText = Text(d, "Score", "0");
        ui.moneyFrame = Ui(d, "MoneyFrame").GetComponent<RectTransform>();
        ui.moneyText = Text(ui.moneyFrame, "Money", "$0");
        ui.livesFrame = Ui(d, "LivesFrame").GetComponent<RectTransform>();
        ui.livesText = Text(ui.livesFrame, "Lives", "0");
        ui.nutsText = Text(d, "Nuts");
        ui.modeText = Text(d, "Mode");
        ui.seedText = Text(d, "Seed");
        ui.clock = Ui(d, "Clock");
        ui.clockFill = Img(ui.clock.transform, "ClockFill");
        // Three sprite slots are sized here but left empty.
        ui.clockSprites = new Sprite[3];
        // The clock and upgrade effect start hidden.
        ui.clock.SetActive(false);
        ui.shopTimer = Img(d, "ShopTimer");
        ui.upgradeEffect = Img(d, "UpgradeEffect");
        ui.upgradeEffect.gameObject.SetActive(false);
        Button(d, "Pause", ui.ButtonPause);

        ui.pauseFrame = Ui(t, "PauseScreen");
        Transform p = ui.pauseFrame.transform;
        Text(p, "PauseTitle", "Paused");
        ui.disconnectText = Text(p, "Disconnected", "The controller was disconnected.").gameObject;
        ui.resumeButton = Button(p, "Resume", world.Resume);
        Button(p, "Restart", world.Restart);
        // Pairs with the upgrade view's Back button, which calls ToggleShopUpgrades(false).
        Button(p, "Upgrades", () => world.ToggleShopUpgrades(true));
        ui.soundButton = Button(p, "Sound", ui.ButtonSound);
        // The toggled image is a child of its own button, so the sound and music buttons each show
        // their own state.
        ui.soundButton.toggled = Img(ui.soundButton.transform, "On");
        ui.soundText = Text(p, "SoundLevel");
        ui.musicButton = Button(p, "Music", ui.ButtonMusic);
        ui.musicButton.toggled = Img(ui.musicButton.transform, "On");
        Button(p, "Quit", ui.ButtonQuit);
        // Stack runs once the screen's children exist, with the same arguments used for the
        // game-over screen and the shop window.
        Stack(p, 0f, -100f);
        // The pause and game-over screens start hidden.
        ui.pauseFrame.SetActive(false);

        ui.overFrame = Ui(t, "GameOver");
        Transform o = ui.overFrame.transform;
        Text(o, "OverTitle", "Game Over");
        // The names come from the array by index, so overStats keeps the order score, nuts, time,
        // seed.
        ui.overStats = Many(4, i => Text(o, new[] { "OverScore", "OverNuts", "OverTime", "OverSeed" }[i]));
        ui.overScoreUI = Scores(o);
        ui.restartButton = Button(o, "Restart", world.Restart, "Play Again");
        Button(o, "Quit", ui.ButtonQuit);
        Stack(o, 0f, -100f);
        ui.overFrame.SetActive(false);

        // Built after the game-over frame, so these pages are later siblings and draw over it.
        ui.shop = BuildShop(t);
        ui.upgrade = BuildUpgrade(world, t);
        // Takes the GameUI so the round-over Continue button can call GameUI.ButtonContinue.
        ui.roundOver = BuildRoundOver(ui, t);
        ui.achievementText = Text(t, "Achievement");
        ui.achievementText.gameObject.SetActive(false);
        ui.fadeImage = Img(t, "Fade");
        return ui;
    }

    // The shop window: three cards with their empty slots, the money and lives counters, reroll
    // and close.
    static ShopUI BuildShop(Transform parent)
    {
        ShopUI shop = MenuPage<ShopUI>(parent, "Shop");
        Transform t = shop.transform;
        // Every other shop element is parented under this window rather than the shop page itself.
        shop.window = Ui(t, "Window").GetComponent<RectTransform>();
        Transform w = shop.window;
        shop.title = Text(w, "ShopTitle");
        shop.backgroundImage = Img(w, "Background");
        shop.backgroundTransform = shop.backgroundImage.GetComponent<RectTransform>();
        shop.backgroundSprites = new Sprite[2];
        shop.statsFrame = Ui(w, "Stats").GetComponent<RectTransform>();
        shop.moneyFrame = Ui(shop.statsFrame, "ShopMoneyFrame").GetComponent<RectTransform>();
        shop.money = Text(shop.moneyFrame, "ShopMoney");
        shop.lifeFrame = Ui(shop.statsFrame, "ShopLivesFrame").GetComponent<RectTransform>();
        shop.lives = Text(shop.lifeFrame, "ShopLives");
        shop.rerollButton = Button(shop.statsFrame, "Reroll", shop.ButtonReroll);
        shop.rerollText = shop.rerollButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        Button(w, "Close", shop.ButtonClose, "Done");
        shop.cardsFrame = Ui(w, "Cards").GetComponent<RectTransform>();
        // Two card positions, 40 units apart vertically.
        shop.cardPositions = new[] { new Vector2(0f, -40f), new Vector2(0f, 0f) };
        // The inner lambda captures the index parameter of its own call, so each card purchases
        // its own slot: Card1 calls ButtonPurchase(0) and Card3 calls ButtonPurchase(2).
        shop.cards = Many(3, i => Card(shop.cardsFrame, "Card" + (i + 1), () => shop.ButtonPurchase(i)));
        shop.empties = Many(3, i => Img(shop.cardsFrame, "Empty" + (i + 1)));
        Stack(w, 0f, -100f);
        Stack(shop.statsFrame, 100f, 0f);
        Stack(shop.cardsFrame, 300f, 0f);
        // Two window positions, 1200 units apart vertically, with windowAnimation at 0.3 seconds.
        shop.windowPositions = new[] { new Vector2(0f, -1200f), new Vector2(0f, 0f) };
        shop.windowAnimation = 0.3f;
        // One Pulse call and one Twitch call feed both fields, so the money and life effects share
        // one array each and a change to one shows in the other.
        shop.moneyPulse = shop.lifePulse = Pulse();
        shop.moneyTwitch = shop.lifeTwitch = Twitch();
        shop.gameObject.SetActive(false);
        return shop;
    }

    // The active upgrades, three cards a page, with the counts per category.
    static UpgradeUI BuildUpgrade(World world, Transform parent)
    {
        UpgradeUI upgrade = MenuPage<UpgradeUI>(parent, "UpgradeView");
        Transform t = upgrade.transform;
        // Passing null leaves these cards without a click listener, so they only display upgrades.
        upgrade.cards = Many(3, i => Card(t, "Upgrade" + (i + 1), null));
        upgrade.navigation = new[] { Button(t, "PageLeft", upgrade.PageLeft, "<"), Button(t, "PageRight", upgrade.PageRight, ">") };
        int count = (int)UpgradeCategory.Count;
        // Sized by UpgradeCategory.Count, so every category below Count gets an icon named after
        // it plus "Icon" and a count text named after it.
        upgrade.categoryIcons = Many(count, i => Img(t, (UpgradeCategory)i + "Icon"));
        upgrade.categoryCounts = Many(count, i => Text(t, ((UpgradeCategory)i).ToString()));
        upgrade.pageNumber = Text(t, "Page");
        // Empty entries are white at 40% alpha, and filled entries are plain white.
        upgrade.textColorEmpty = upgrade.imageColorEmpty = new Color(1f, 1f, 1f, 0.4f);
        upgrade.textColorFilled = upgrade.imageColorFilled = Color.white;
        Button(t, "Back", () => world.ToggleShopUpgrades(false));
        upgrade.gameObject.SetActive(false);
        return upgrade;
    }

    static RoundOverUI BuildRoundOver(GameUI ui, Transform parent)
    {
        RoundOverUI round = MenuPage<RoundOverUI>(parent, "RoundOver");
        Transform t = round.transform;
        round.title = Text(t, "RoundTitle");
        string[] rows = { "Collected", "Bonus", "Total" };
        // Indices 0 to 2 become CollectedRow, BonusRow and TotalRow; index 3 is ContinueRow and
        // holds the Continue button.
        round.animateRows = Many(4, i => Ui(t, i < 3 ? rows[i] + "Row" : "ContinueRow").GetComponent<RectTransform>());
        // Each value text sits inside its own row, so values, animateValues and the first three
        // animateRows share one index order.
        TMPro.TextMeshProUGUI[] values = Many(3, i => Text(round.animateRows[i], rows[i]));
        round.collectedText = values[0];
        round.bonusText = values[1];
        round.totalText = values[2];
        round.animateValues = Many(3, i => values[i].GetComponent<RectTransform>());
        Button(round.animateRows[3], "Continue", ui.ButtonContinue);
        round.animationFrames = Pulse();
        round.animationTwitch = Twitch();
        round.animateRowDelay = 0.2f;
        round.coinSounds = new AudioClip[] { new AudioClip() };
        round.generalSound = new AudioClip();
        round.gameObject.SetActive(false);
        return round;
    }

    // An upgrade card: cover, title, description, rarity borders and a price tag in coins or hearts.
    static CardUI Card(Transform parent, string name, UnityAction onClick)
    {
        GameObject go = Ui(parent, name);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        // A null onClick leaves the button with no listener, which is the case for the upgrade
        // view.
        if (onClick != null)
            button.onClick.AddListener(onClick);
        go.AddComponent<AudioSource>();
        CardUI card = go.AddComponent<CardUI>();
        card.details = Ui(go.transform, "Details").GetComponent<RectTransform>();
        Transform d = card.details;
        card.title = Text(d, "Title");
        card.description = Text(d, "Description");
        card.coverBackground = Img(d, "CoverBackground");
        card.cover = Img(d, "Cover");
        // Border names count from zero (Border0, Border1), unlike card names, which count from
        // one.
        card.borders = Many(2, i => Img(d, "Border" + i));
        card.priceTag = Img(d, "PriceTag");
        card.price = Text(card.priceTag.transform, "Price");
        card.heartPrice = Ui(card.priceTag.transform, "Hearts").GetComponent<RectTransform>();
        card.hearts = Many(3, i => Img(card.heartPrice, "Heart" + i));
        // One size per heart count, each 40 high: index 0 gives 40 wide and index 2 gives 120
        // wide.
        card.heartSizes = Many(3, i => new Vector2(40f * (i + 1), 40f));
        card.rarity = new[] { Color.white, new Color(0.3f, 0.7f, 1f), new Color(1f, 0.6f, 0.1f) };
        // Select and reroll share one array.
        card.selectAudio = card.rerollAudio = new AudioClip[] { new AudioClip() };
        card.twitchFrames = Twitch();
        card.priceTagSprites = new Sprite[2];
        card.priceColors = new[] { Color.white, new Color(1f, 0.9f, 0.2f) };
        // The angles start and end at zero, so the tag swings to 8 and -8 degrees and comes back
        // level.
        card.priceAnimationAngles = new[] { 0f, 8f, -8f, 0f };
        card.priceAnimationTime = 0.2f;
        // Details are either at normal scale or 5% larger.
        card.detailScales = new[] { Vector3.one, Vector3.one * 1.05f };
        card.action = ActionType.MenuSelect;
        return card;
    }

    static PulseFrame[] Twitch()
    {
        // Goes to 6, then -6, then 0 over 0.05, 0.1 and 0.05 seconds, 0.2 seconds in all. Each
        // call returns a new array.
        return new PulseFrame[] { new PulseFrame { scale = 6f, time = 0.05f }, new PulseFrame { scale = -6f, time = 0.1f }, new PulseFrame { scale = 0f, time = 0.05f } };
    }

    // The hint box, one hint per TutorialState, with skip and decline.
    static Tutorial BuildTutorial(World world, Transform canvas)
    {
        Tutorial tutorial = Add<Tutorial>(canvas, "Tutorial");
        Transform t = tutorial.transform;
        tutorial.hintText = Text(t, "Hint");
        tutorial.fadeImage = Img(t, "TutorialFade");
        // Tutorial.SetState reads hints[(int)state], so these eleven entries must follow
        // TutorialState order. Done needs no entry because SetState ends the tutorial before
        // indexing. The three auto entries advance on their own after autoTime.
        tutorial.hints = new[]
        {
            new HintInfo { hint = "Hold to draw the slingshot, let go to fire a nut." },
            new HintInfo { hint = "Hit the critter before it gets across." },
            new HintInfo { hint = "Critters walk. Lead your shot." },
            new HintInfo { hint = "Some critters run. Lead it further." },
            new HintInfo { hint = "Acorns are plain nuts. Fire one." },
            new HintInfo { hint = "Coconuts are heavy. Fire one." },
            new HintInfo { hint = "Walnuts bounce. Fire one." },
            new HintInfo { hint = "Pistachios burst. Fire one." },
            new HintInfo { hint = "Hit pickups in the air for lives and time.", auto = true },
            new HintInfo { hint = "Coins buy upgrades in the shop between rounds.", auto = true },
            new HintInfo { hint = "In Scavenger, collect what you can before the round ends.", auto = true },
        };
        // Skip ends the tutorial and marks it seen; Decline ends it and leaves it unseen.
        Button(t, "Skip", tutorial.ButtonSkip);
        Button(t, "Decline", tutorial.ButtonDecline);
        return tutorial;
    }
}
