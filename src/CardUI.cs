/*
 * Fills an upgrade card with text, artwork and rarity-coloured borders, and shows its price as a
 * coin amount, a row of hearts or a free label. It also switches the card between an idle and a
 * selected look. Pointer and navigation events all feed into SetSelected, which swaps the look by
 * index 0 or 1, toggles gamepad prompts and, when animated, swings the price tag and plays a
 * random select sound. Awake caches the audio source, button and settings that the handlers use,
 * and a card whose button is missing or not interactable ignores selection events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class CardUI : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IPointerExitHandler, IDeselectHandler
{
    [Header("Components")]
    public RectTransform details;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public TextMeshProUGUI price;
    public Image[] borders;
    public Image coverBackground;
    public Image cover;
    public Image priceTag;
    /// <summary>
    /// Indexed by the upgrade's rarity cast to int, so it needs one colour per rarity value, in
    /// that order.
    /// </summary>
    public Color[] rarity;
    public RectTransform heartPrice;
    public Image[] hearts;
    /// <summary>
    /// Entry n-1 is the heart box size for a price of n hearts.
    /// </summary>
    public Vector2[] heartSizes;

    [Header("Selection")]
    public AudioClip[] selectAudio;
    public AudioClip[] rerollAudio;
    public PulseFrame[] twitchFrames;
    /// <summary>
    /// This array, priceColors and detailScales hold the idle look at index 0 and the selected look
    /// at index 1.
    /// </summary>
    public Sprite[] priceTagSprites;
    public Color[] priceColors;
    public float[] priceAnimationAngles;
    public float priceAnimationTime;
    public Vector3[] detailScales;

    [Header("Prompt")]
    public ActionType action;
    public Image indicator;
    public Image prompt;

    AudioSource _source;
    Button _button;
    Settings _settings;

    bool _selected;
    Coroutine _priceCoroutine;
    RectTransform _priceTransform;

    public void RefreshPrompt()
    {
        // If GetPrompt returns null, the previous sprite stays.
        if (!Platform.HasGamepadInput)
            return;
        Sprite prompt_sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, action, false);
        if (prompt_sprite != null)
            prompt.sprite = prompt_sprite;
    }

    public void Select() => _button.Select();
    /// <summary>
    /// Unlike OnDeselect, this skips the interactable check and always resets the look.
    /// </summary>
    public void Deselect() => SetSelected(false, false);

    public void SetInteractable(bool interactable)
    {
        if (_button != null)
            _button.interactable = interactable;
    }

    public void RerollTwitch()
    {
        StartCoroutine(SelectionUtils.AnimateTwitch(details, twitchFrames));
        if (_settings.Sound == SoundLevel.Full)
            _source.PlayOneShot(rerollAudio[Random.Range(0, rerollAudio.Length)], 0.5f);
    }

    public void SetCard(Upgrade upgrade, Sprite cover_image, UpgradePrice upgrade_price)
    {
        title.text = upgrade.name;
        description.text = upgrade.description;

        cover.sprite = upgrade.image;
        coverBackground.sprite = cover_image;

        // For example, a rarity value of 2 colours the borders and title with rarity[2].
        Color rarity_color = rarity[(int)upgrade.rarity];
        for (int i = 0; i < borders.Length; i++)
            borders[i].color = rarity_color;
        title.color = rarity_color;

        // Cards without a price tag skip the whole price display.
        if (priceTag != null)
            SetPrice(upgrade_price);
    }

    public void SetPrice(UpgradePrice upgrade_price)
    {
        // Coins take precedence, so a price with both coins and lifes shows only coins, e.g. 5
        // coins renders "$5".
        if (upgrade_price.coins > 0)
        {
            heartPrice.gameObject.SetActive(false);
            price.gameObject.SetActive(true);
            price.SetText("${0}", upgrade_price.coins);
        }
        else if (upgrade_price.lifes > 0)
        {
            heartPrice.gameObject.SetActive(true);
            // With 3 lifes, the box takes heartSizes[2] and only hearts[0] to hearts[2] stay
            // active, so heartSizes needs at least as many entries as the largest heart price.
            heartPrice.sizeDelta = heartSizes[upgrade_price.lifes-1];
            price.gameObject.SetActive(false);
            for (int i = 0; i < hearts.Length; i++)
                hearts[i].gameObject.SetActive(i < upgrade_price.lifes);
        }
        else
        {
            heartPrice.gameObject.SetActive(false);
            price.gameObject.SetActive(true);
            price.text = "Free!";
        }
    }

    public void OnSelect(BaseEventData data)
    {
        if (_button == null || !_button.interactable)
            return;

        // Only a fresh selection restyles the card. If the shared ShouldAnimate flag was cleared,
        // this selection stays still, and the flag is then set back so later selections animate.
        if (!_selected)
            SetSelected(true, SelectionUtils.ShouldAnimate);

        SelectionUtils.ShouldAnimate = true;
    }

    public void OnDeselect(BaseEventData data)
    {
        if (_button == null || !_button.interactable)
            return;

        SetSelected(false, false);
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (_button == null || _selected || !_button.interactable)
            return;

        // Clearing the EventSystem selection sends OnDeselect to whichever object held it, so a
        // hovered card and a navigation-selected card do not both look selected.
        if (EventSystem.current.currentSelectedGameObject != gameObject)
            EventSystem.current.SetSelectedGameObject(null);
        SetSelected(true, true);
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (_button == null || !_button.interactable)
            return;
        SetSelected(false, false);
    }

    void SetSelected(bool selected, bool animated)
    {
        _selected = selected;

        // Each state change cuts off any select sound still playing.
        if (_source != null)
            _source.Stop();

        int index = selected ? 1 : 0;
        // A card without a price tag has only its details to restyle.
        if (priceTag != null)
        {
            priceTag.sprite = priceTagSprites[index];
            price.color = priceColors[index];
        }
        
        details.localScale = detailScales[index];

        bool active = selected && Platform.HasGamepadInput;
        if (indicator != null)
            indicator.gameObject.SetActive(active);
        if (prompt != null)
        {
            prompt.gameObject.SetActive(active);
            RefreshPrompt();
        }

        if (animated)
        {
            if (_priceCoroutine != null)
                StopCoroutine(_priceCoroutine);
            // Stopping the earlier coroutine first keeps two animations from driving the tag's
            // rotation at once.
            if (_priceTransform != null)
                _priceCoroutine = StartCoroutine(SelectionUtils.AnimateAngles(_priceTransform, priceAnimationAngles, priceAnimationTime));
            
            if (_settings.Sound == SoundLevel.Full && _source != null)
            {
                // The clip is assigned and played rather than using PlayOneShot, so the Stop call
                // above can interrupt it.
                _source.clip = selectAudio[Random.Range(0, selectAudio.Length)];
                _source.Play();
            }
        }
    }

    void OnEnable()
    {
        if (_button == null || !_button.interactable)
            return;

        // Re-syncs the look with the EventSystem's current selection each time the card is
        // enabled, without animation or sound.
        _selected = (EventSystem.current.currentSelectedGameObject == gameObject);
        if (_selected)
            SetSelected(true, false);
        else
            SetSelected(false, false);
    }

    void Awake()
    {
        _source = GetComponent<AudioSource>();
        _button = GetComponent<Button>();
        _settings = Settings.Instance;

        if (priceTag != null)
            _priceTransform = priceTag.GetComponent<RectTransform>();
        else
            _priceTransform = null;
        // _priceTransform stays null when the card has no price tag.
        _priceCoroutine = null;

        _selected = false;
    }
}
