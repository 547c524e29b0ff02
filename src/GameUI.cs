/*
 * Drives the game scene's screens. The heads-up display shows the score, money, lives, the nut on
 * the sling and the next one, the time-stop clock, the mode and round, the seed and the shop timer.
 * The pause screen holds resume, restart, upgrades, sound, music and quit-to-menu buttons; the
 * shop, the upgrade view, the round-over card and the game-over screen with its scoreboard are
 * switched on and off by World as its state changes. Configure must run first, because it hands
 * World to the shop and the upgrade view, sets the sound and music buttons from the settings and
 * registers the notice that shows a completed achievement's title for a few seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameUI : MonoBehaviour, IAchievementHandler
{
    [Header("Screens")]
    public GameObject gameFrame;
    public GameObject pauseFrame;
    public GameObject overFrame;
    public ShopUI shop;
    public UpgradeUI upgrade;
    public RoundOverUI roundOver;
    public ScoreUI overScoreUI;
    public Image fadeImage;

    [Header("Display")]
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI moneyText;
    public RectTransform moneyFrame;
    public TextMeshProUGUI livesText;
    public RectTransform livesFrame;
    public TextMeshProUGUI nutsText;
    public TextMeshProUGUI modeText;
    public TextMeshProUGUI seedText;
    public GameObject clock;
    public Image clockFill;
    /// <summary>
    /// Clock sprite per TimeStopType.
    /// </summary>
    public Sprite[] clockSprites;
    public Image shopTimer;
    public Image upgradeEffect;
    public PulseFrame[] pulseFrames;
    /// <summary>
    /// Notice of a completed achievement, hidden until one completes.
    /// </summary>
    public TextMeshProUGUI achievementText;
    public float achievementSeconds = 3f;

    [Header("Pause")]
    public GameObject disconnectText;
    public ButtonUI resumeButton;
    public ButtonUI soundButton;
    public ButtonUI musicButton;
    public TextMeshProUGUI soundText;

    [Header("Over")]
    public ButtonUI restartButton;
    public TextMeshProUGUI[] overStats;

    private World _world;
    private Settings _settings;

    public void Configure(World world)
    {
        _world = world;
        _settings = Settings.Instance;
        shop.Configure(world);
        upgrade.Configure(world);
        RefreshSound();
        Platform.SetAchievementHandler(this);
    }

    /// <summary>
    /// Shows the completed achievement's title for a few seconds.
    /// </summary>
    public void AchievementCompleted(Achievement achievement)
    {
        StartCoroutine(ShowAchievement(achievement.Title));
    }

    private IEnumerator ShowAchievement(string title)
    {
        achievementText.SetText(title);
        achievementText.gameObject.SetActive(true);
        yield return new WaitForSeconds(achievementSeconds);
        if (achievementText.text == title)
            achievementText.gameObject.SetActive(false);
    }

    public void UpdateScore(int score, bool pulse)
    {
        scoreText.SetText("{0}", score);
        if (pulse)
            StartCoroutine(SelectionUtils.AnimatePulse(scoreText.GetComponent<RectTransform>(), pulseFrames));
    }

    public void UpdateMoney(int money, bool pulse)
    {
        moneyText.SetText("${0}", money);
        if (pulse)
            StartCoroutine(SelectionUtils.AnimatePulse(moneyFrame, pulseFrames));
    }

    public void SetLives(int lives)
    {
        livesText.SetText("{0}", lives);
    }

    /// <summary>
    /// Shows the new count; a change pulses the lives frame, as the display is one count.
    /// </summary>
    public void UpdateLives(int lives_old, int lives, bool show, bool pulse)
    {
        SetLives(lives);
        if (pulse)
            PulseLife(Mathf.Max(0, Mathf.Min(lives_old, lives)));
    }

    public void PulseLife(int index)
    {
        StartCoroutine(SelectionUtils.AnimatePulse(livesFrame, pulseFrames));
    }

    public void PulseUpgrade(Sprite effect)
    {
        upgradeEffect.sprite = effect;
        upgradeEffect.gameObject.SetActive(true);
        StartCoroutine(SelectionUtils.AnimateAlpha(upgradeEffect, pulseFrames));
    }

    public void UpdateNuts(NutType current, NutType next, bool animate)
    {
        nutsText.SetText(current + " / " + next);
        if (animate)
            StartCoroutine(SelectionUtils.AnimatePulse(nutsText.GetComponent<RectTransform>(), pulseFrames));
    }

    public void ConfigureClock(TimeStopType type)
    {
        clockFill.sprite = clockSprites[(int)type];
    }

    public void UpdateClock(bool show, float fraction)
    {
        clock.SetActive(show);
        clockFill.fillAmount = fraction;
    }

    public void UpdateMode(GameMode mode, int round)
    {
        if (mode.enableRounds)
            modeText.SetText(mode.label + " - Round {0}", round);
        else
            modeText.SetText(mode.label);
    }

    public void UpdateSeed(uint seed, bool seeded)
    {
        seedText.SetText((seeded ? "Seeded " : "Seed ") + RandomSeed.IntToString(seed));
    }

    public void UpdateShopTimer(float fraction)
    {
        shopTimer.fillAmount = fraction;
    }

    public void SetGameStats(int score, int nuts, float time, uint seed, int rank)
    {
        int minutes = (int)(time / 60);
        int seconds = (int)time - 60 * minutes;
        overStats[0].SetText("{0}", score);
        overStats[1].SetText("{0}", nuts);
        overStats[2].SetText(string.Format("{0:D2}:{1:D2}", minutes, seconds));
        overStats[3].SetText(RandomSeed.IntToString(seed));
        // The scoreboard wakes with its frame, so the frame is shown before it is filled.
        overFrame.SetActive(true);
        overScoreUI.FillScoresLocal(_world.CurrentMode.name, rank);
    }

    public void ToggleGameUI(bool show)
    {
        gameFrame.SetActive(show);
    }

    public void TogglePauseUI(bool show, bool disconnect)
    {
        pauseFrame.SetActive(show);
        disconnectText.SetActive(show && disconnect);
        if (show)
        {
            RefreshSound();
            resumeButton.SelectAndClear(false);
        }
    }

    public void ToggleShopUI(bool show, bool animated)
    {
        shop.Show(show, animated);
    }

    public void ToggleUpgradeUI(bool show)
    {
        upgrade.gameObject.SetActive(show);
        pauseFrame.SetActive(!show);
        if (show)
            upgrade.Reset();
        else
            resumeButton.SelectAndClear(false);
    }

    public void ToggleRoundOverUI(bool show, bool animated)
    {
        roundOver.Show(show, animated);
    }

    public void ToggleOverUI(bool show)
    {
        overFrame.SetActive(show);
        if (show)
            restartButton.SelectAndClear(false);
    }

    /// <summary>
    /// Cycles the sound level: none, minimal, full.
    /// </summary>
    public void ButtonSound()
    {
        _settings.Sound = (SoundLevel)(((int)_settings.Sound + 1) % 3);
        _settings.Save();
        RefreshSound();
    }

    public void ButtonMusic()
    {
        _settings.SoundMusic = !_settings.SoundMusic;
        _settings.Save();
        RefreshSound();
    }

    public void ButtonPause()
    {
        if (_world.State == WorldState.Playing)
            _world.Pause(WorldState.Paused, false);
    }

    /// <summary>
    /// From the round-over card on to the shop.
    /// </summary>
    public void ButtonContinue()
    {
        _world.SetShopping();
        roundOver.Show(false, false);
        shop.Show(true, true);
    }

    public void ButtonQuit()
    {
        StartCoroutine(_world.ChangeScene("menu", fadeImage, GameModeType.Endless, RandomSeed.InvalidSeed, true));
    }

    /// <summary>
    /// Gives a screen without a selection its first button, so that moves have a start.
    /// </summary>
    public void OnNavigateAction(Vector2 direction)
    {
        if (_world.State == WorldState.Upgrade)
        {
            upgrade.Navigate(direction);
            return;
        }
        EventSystem events = EventSystem.current;
        if (events.currentSelectedGameObject != null && events.currentSelectedGameObject.activeInHierarchy)
            return;
        if (_world.State == WorldState.Shop)
            shop.SelectAndClear(false);
        else if (_world.State == WorldState.Paused)
            resumeButton.SelectAndClear(false);
        else if (_world.State == WorldState.Over)
            restartButton.SelectAndClear(false);
    }

    public void OnPageLeftAction()
    {
        if (_world.State == WorldState.Upgrade)
            upgrade.PageLeft();
    }

    public void OnPageRightAction()
    {
        if (_world.State == WorldState.Upgrade)
            upgrade.PageRight();
    }

    /// <summary>
    /// In the shop the secondary action rerolls the cards.
    /// </summary>
    public void OnMenuSecondaryAction()
    {
        if (_world.State == WorldState.Shop)
            shop.ButtonReroll();
    }

    /// <summary>
    /// In the shop the tertiary action closes it.
    /// </summary>
    public void OnMenuTertiaryAction()
    {
        if (_world.State == WorldState.Shop)
            shop.ButtonClose();
    }

    private void RefreshSound()
    {
        soundText.SetText("Sound: " + _settings.Sound);
        soundButton.SetToggled(_settings.Sound != SoundLevel.None);
        musicButton.SetToggled(_settings.SoundMusic);
    }
}
