/*
 * Makes one game-mode tile respond to both event-system selection and mouse hover. It switches
 * every visual between an unselected style (index 0) and a selected style (index 1), and can also
 * play a wobble and a sound. OnSelect and OnDeselect track real selection in _selected, while
 * pointer enter and exit only change the highlight when the tile is not selected. SetGameMode must
 * run before any restyle, because SetSelected reads the mode's preview sprites.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayUITile : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
    [Header("Components")]
    public Image cover;
    public Image titleFrame;
    public Image descriptionFrame;
    public Image playImage;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public Image[] borders;
    public Image shadow;
    [Header("Colors")]
    public Color[] colorTitleFrame;
    public Color[] colorDescriptionFrame;
    public Color[] colorCover;
    public Color[] colorBorder;
    public Color[] colorTitle;
    public Color[] colorDescription;
    public Color[] colorShadow;
    public Material[] materialTitle;
    [Header("Animation")]
    public float[] scale;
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
    private GameMode _mode;
    private bool _selected;

    public void SetGameMode(GameMode mode) {
        _mode = mode;
        titleText.text = mode.label;
        descriptionText.text = mode.description;
    }

    /// <summary>
    /// Does nothing without gamepad input. The sprite for the active controller and this tile's
    /// action replaces the current prompt sprite only when one is found.
    /// </summary>
    public void RefreshPrompt() {
        if (!Platform.HasGamepadInput)
            return;

        if (showPrompt == ButtonUIPrompt.Always)
            prompt.gameObject.SetActive(true);

        if (showPrompt != ButtonUIPrompt.Never) {
            Sprite image = SteamManager.GetPrompt(Platform.ActiveControllerType, action);

            if (image != null)
                prompt.sprite = image;
        }
    }

    public void OnSelect(BaseEventData data) {
        // Consumes the shared ShouldAnimate flag: after a caller clears it, the next selection is
        // silent and unanimated, and the flag is then set back for later selections.
        SetSelected(true, SelectionUtils.ShouldAnimate);
        SelectionUtils.ShouldAnimate = true;
        _selected = true;
    }

    public void OnDeselect(BaseEventData data) {
        SetSelected(false, false);
        _selected = false;
    }

    public void OnPointerEnter(PointerEventData data) {
        if (_selected)
            return;

        // Hovering clears any other selected object, so only this tile looks active; if this tile
        // is already selected, it keeps that selection.
        if (EventSystem.current.currentSelectedGameObject != gameObject)
            EventSystem.current.SetSelectedGameObject(null);

        SetSelected(true, true);
    }

    public void OnPointerExit(PointerEventData data) {
        if (!_selected) {
            SetSelected(false, false);
        }
    }

    private void SetSelected(bool selected, bool animated) {
        int index = selected ? 1 : 0;

        // Without selection input, tiles are always drawn in the selected style.
        if (!Platform.HasSelectionInput())
            index = 1;

        for (int i = 0; i < borders.Length; ++i)
            borders[i].color = colorBorder[index];

        titleFrame.color = colorTitleFrame[index];
        titleText.color = colorTitle[index];
        titleText.fontSharedMaterial = materialTitle[index];
        descriptionFrame.color = colorDescriptionFrame[index];
        descriptionText.color = colorDescription[index];
        cover.sprite = _mode.previews[index];
        cover.color = colorCover[index];
        shadow.color = colorShadow[index];
        playImage.gameObject.SetActive(index == 1);

        // The indicator, and a prompt in Indicator mode, appear only on a selected tile under
        // gamepad input.
        bool show = selected && Platform.HasGamepadInput;

        if (indicator != null)
            indicator.gameObject.SetActive(show);

        if (prompt != null) {
            if (showPrompt == ButtonUIPrompt.Indicator)
                prompt.gameObject.SetActive(show);

            RefreshPrompt();
        }

        if (animated) {
            // Stops any running wobble first, so two coroutines never rotate the same transform.
            if (_coroutine != null)
                StopCoroutine(_coroutine);

            _coroutine = StartCoroutine(SelectionUtils.AnimateAngles(_transform, animationAngles, animationTime));

            if (_source != null && _settings.Sound == SoundLevel.Full)
                _source.Play();
        }

        _transform.localScale = scale[index] * Vector3.one;
    }

    private void OnEnable() {
        // Matches the tile's look to the event system's current selection each time the tile is
        // enabled.
        _selected = EventSystem.current.currentSelectedGameObject == gameObject;

        if (_selected)
            SetSelected(true, false);
        else
            SetSelected(false, false);
    }

    private void Awake() {
        _source = GetComponent<AudioSource>();
        _transform = GetComponent<RectTransform>();
        _settings = Settings.Instance;
        _selected = true;
    }
}
