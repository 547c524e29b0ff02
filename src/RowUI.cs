/*
 * Drives one selectable menu row. The event system calls OnSelect and OnDeselect, which show or
 * hide the selection image, gamepad indicator and submit prompt, but only while gamepad input is
 * active. Whether selecting also tilts the selection image and plays the row's sound depends on
 * the shared SelectionUtils.ShouldAnimate flag. OnSelect reads that flag and then sets it true, so
 * a selection made while it was false stays still and later ones animate. The tilt is a
 * SelectionUtils.AnimateAngles coroutine, and a new tilt replaces one in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RowUI : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [Header("Components")]
    /// <summary>
    /// reference to the selection image
    /// </summary>
    public Image selection;
    /// <summary>
    /// reference to the gamepad indicator image
    /// </summary>
    public Image indicator;
    /// <summary>
    /// reference to the menu submit prompt image
    /// </summary>
    public Image prompt;

    /// <summary>
    /// array of angles to tilt to in a row selection animation
    /// </summary>
    public float[] animationAngles;
    /// <summary>
    /// duration for which to animate toward each any every keyframe angle
    /// </summary>
    public float animationTime;

    // audio source for this row
    private AudioSource _source;
    // transform for this row
    private RectTransform _transform;
    // coroutine reference for animating
    private Coroutine _coroutine = null;
    // local settings singelton
    private Settings _settings;
    // the selected boolean is used to manage icons
    private bool _selected = false;

    /// <summary>
    /// refresh the prompt based on the current player type
    /// </summary>
    public void RefreshPrompt()
    {
        // The sprite changes only when gamepad input is present and a prompt exists for the active
        // controller type; otherwise the current sprite stays.
        if (Platform.HasGamepadInput)
        {
            Sprite icon = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.MenuSelect, false);
            if (icon != null)
            {
                prompt.sprite = icon;
            }
        }
    }

    /// <summary>
    /// refresh icons and animate when selected
    /// </summary>
    /// <param name="data">unused</param>
    public void OnSelect(BaseEventData data)
    {
        // The flag is read before it is set, so code that cleared it suppresses the effect of the
        // next selection only.
        SetSelected(true, SelectionUtils.ShouldAnimate);
        SelectionUtils.ShouldAnimate = true;
    }

    /// <summary>
    /// refresh icons when deselected
    /// </summary>
    /// <param name="data">unused</param>
    public void OnDeselect(BaseEventData data)
    {
        SetSelected(false, false);
    }

    /// <summary>
    /// start the animation coroutine for this row and play the selection sound
    /// </summary>
    /// <param name="play_anim">whether to play the animation</param>
    /// <param name="play_sound">whether to play a selection sound</param>
    public void Animate(bool play_anim, bool play_sound)
    {
        if(play_anim)
        {
            // Stopping the old coroutine keeps two tilts from writing the same rotation. The new
            // run starts its lerp from 0 degrees, not from wherever the old one stopped.
            if(_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(SelectionUtils.AnimateAngles(_transform, animationAngles, animationTime));
        }
        // Sound plays only at full sound level and only when this row has an AudioSource.
        if(play_sound && _source != null && _settings.Sound == SoundLevel.Full)
        {
            _source.Play();
        }
    }

    // set selected and show/hide icons
    private void SetSelected(bool selected, bool animate)
    {
        _selected = selected;
        // With no gamepad input, no icons change and no animation runs, though _selected is still
        // updated.
        if(Platform.HasGamepadInput)
        {
            if(indicator != null) indicator.gameObject.SetActive(selected);
            if (prompt != null)
            {
                prompt.gameObject.SetActive(selected);
                // The prompt is refreshed whenever it is toggled, so the icon matches the
                // controller in use.
                RefreshPrompt();
            }
            if (selection != null) selection.gameObject.SetActive(selected);
            if (_selected == true && animate == true)
            {
                Animate(true, true);
            }
        }
    }

    private void OnEnable()
    {
        if (prompt != null) prompt.gameObject.SetActive(false);
        // Icons are re-synced to the current selection on enable, without animating. This reads
        // EventSystem.current, so an event system must exist.
        SetSelected(EventSystem.current.currentSelectedGameObject == gameObject, false);
    }

    private void Awake()
    {
        _coroutine = null;
        _source = GetComponent<AudioSource>();
        // The tilt targets the selection image's transform, not the row's, so selection must be
        // assigned.
        _transform = selection.GetComponent<RectTransform>();
        _settings = Settings.Instance;
        _selected = false;
    }
}
