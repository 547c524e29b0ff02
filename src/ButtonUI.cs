/*
 * Drives one menu button: its look when disabled or toggled, its tilt animation and sound, and the
 * controller prompt for its action. The press itself is the Button's onClick, which the owning UI
 * wires to its handler. OnSelect and OnDeselect show the gamepad indicator and, per showPrompt, the
 * prompt, but only while gamepad input is active. Selecting animates when the shared
 * SelectionUtils.ShouldAnimate flag is set, as for RowUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonUI : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [Header("Components")]
    public Button button;
    public Image image;
    /// <summary>
    /// Shown while the button is toggled on, for tabs and switches.
    /// </summary>
    public Image toggled;
    [Header("Colors")]
    public Color colorNormal = Color.white;
    public Color colorDisabled = new Color(1.0f, 1.0f, 1.0f, 0.5f);
    [Header("Animation")]
    public float[] animationAngles;
    public float animationTime;
    [Header("Navigation")]
    public ActionType action;
    public Image indicator;
    public Image prompt;
    public ButtonUIPrompt showPrompt;

    private AudioSource _source;
    private Coroutine _coroutine;
    private RectTransform _transform;
    private Settings _settings;
    private bool _selected;

    /// <summary>
    /// Does nothing without gamepad input. The prompt is shown always or only while selected, per
    /// showPrompt, with the sprite for the active controller when one is found.
    /// </summary>
    public void RefreshPrompt()
    {
        if (prompt == null || !Platform.HasGamepadInput)
            return;

        prompt.gameObject.SetActive(showPrompt == ButtonUIPrompt.Always ||
            (showPrompt == ButtonUIPrompt.Indicator && _selected));

        if (showPrompt != ButtonUIPrompt.Never)
        {
            Sprite sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, action);
            if (sprite != null)
                prompt.sprite = sprite;
        }
    }

    /// <summary>
    /// A disabled button takes no presses and is drawn faded.
    /// </summary>
    public void SetDisabled(bool disabled)
    {
        if (button != null)
            button.interactable = !disabled;
        if (image != null)
            image.color = disabled ? colorDisabled : colorNormal;
    }

    public void SetToggled(bool on)
    {
        if (toggled != null)
            toggled.gameObject.SetActive(on);
    }

    /// <summary>
    /// Selects this button, dropping the current selection first so the select events run again.
    /// </summary>
    public void SelectAndClear(bool animate)
    {
        EventSystem events = EventSystem.current;
        if (events == null)
            return;
        events.SetSelectedGameObject(null);
        SelectionUtils.ShouldAnimate = animate;
        events.SetSelectedGameObject(gameObject);
    }

    /// <summary>
    /// Tilts the button through animationAngles and plays its sound at full sound level.
    /// </summary>
    public void Animate(bool play_anim, bool play_sound = true)
    {
        if (play_anim && _transform != null && animationAngles != null && animationAngles.Length > 0)
        {
            if (_coroutine != null)
                StopCoroutine(_coroutine);
            _coroutine = StartCoroutine(SelectionUtils.AnimateAngles(_transform, animationAngles, animationTime));
        }
        if (play_sound && _source != null && _settings.Sound == SoundLevel.Full)
            _source.Play();
    }

    public void OnSelect(BaseEventData data)
    {
        SetSelected(true, SelectionUtils.ShouldAnimate);
        SelectionUtils.ShouldAnimate = true;
    }

    public void OnDeselect(BaseEventData data)
    {
        SetSelected(false, false);
    }

    private void SetSelected(bool selected, bool animate)
    {
        _selected = selected;
        if (!Platform.HasGamepadInput)
            return;
        if (indicator != null)
            indicator.gameObject.SetActive(selected);
        RefreshPrompt();
        if (selected && animate)
            Animate(true, true);
    }

    private void Awake()
    {
        if (button == null)
            button = GetComponent<Button>();
        _source = GetComponent<AudioSource>();
        _transform = GetComponent<RectTransform>();
        _settings = Settings.Instance;
    }
}
