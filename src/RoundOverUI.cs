/*
 * Shows the end-of-round summary. SetRound writes the round number and the three cash figures.
 * Show either reveals every row at rest, or hides the rows and starts a coroutine that brings them
 * back one at a time. Rows whose index has a matching entry in animateValues play a coin sound,
 * pulse that value's scale through animationFrames, and then wait animateRowDelay. Later rows play
 * the general sound and tilt through animationTwitch. The AudioSource on this object and the
 * settings singleton are cached in Awake, and the sound level gates every clip.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class RoundOverUI : MonoBehaviour
{
    [Header("Components")]
    /// <summary>
    /// header text showing which round this screen represents
    /// </summary>
    public TextMeshProUGUI title;
    /// <summary>
    /// field showing the current value calculated from cash collected during the round
    /// </summary>
    public TextMeshProUGUI collectedText;
    /// <summary>
    /// field showing the current value calculated from the time bonus during the round
    /// </summary>
    public TextMeshProUGUI bonusText;
    /// <summary>
    /// field showing the sum of both previous values
    /// </summary>
    public TextMeshProUGUI totalText;

    [Header("Animation")]
    /// <summary>
    /// array of rows to animate with a bonus twitch when they finish tallying
    /// </summary>
    public RectTransform[] animateRows;
    /// <summary>
    /// array of row values to animate with a bonus pulse when tallying
    /// </summary>
    public RectTransform[] animateValues;
    /// <summary>
    /// keyframes for pulsing values when tallying
    /// </summary>
    public PulseFrame[] animationFrames;
    /// <summary>
    /// keyframes for twitching rows when they finish
    /// </summary>
    public PulseFrame[] animationTwitch;
    /// <summary>
    /// delay value to add after pulsing a value during animation and before starting on the next row
    /// </summary>
    public float animateRowDelay;

    [Header("Sounds")]
    /// <summary>
    /// one sound from this array will play when tallying each value
    /// </summary>
    public AudioClip[] coinSounds;
    /// <summary>
    /// sound that plays when rows finish tallying
    /// </summary>
    public AudioClip generalSound;

    // audio source for this screen
    private AudioSource _source;
    // local settings singleton
    private Settings _settings;

    /// <summary>
    /// set values for buttons and fields with information about the round
    /// </summary>
    /// <param name="round">round number to display in header</param>
    /// <param name="collected">cash value to display in cash field</param>
    /// <param name="bonus">cash bonus value to display in cash row</param>
    public void SetRound(int round, int collected, int bonus)
    {
        // The {0} placeholder formats the number into the text, so round 3 shows "Round 3".
        title.SetText("Round {0}", round);
        collectedText.SetText("${0}", collected);
        bonusText.SetText("${0}", bonus);
        // The total is computed here rather than passed in: collected 120 and bonus 30 display
        // "$150".
        totalText.SetText("${0}", collected + bonus);
    }

    /// <summary>
    /// show or hide the round summary screen and start tallying animation if needed
    /// </summary>
    /// <param name="show">whether the panel should be shown or hidden</param>
    /// <param name="animated">whether to animate value tallies or just show fixed values</param>
    public void Show(bool show, bool animated)
    {
        // The object is activated first because a coroutine can only start on an active object.
        // Hiding also stops any tally coroutine still running.
        gameObject.SetActive(show);
        if (show)
        {
            if (animated)
            {
                // Every row starts hidden so the coroutine can reveal them in order.
                for (int i = 0; i < animateRows.Length; ++i)
                {
                    animateRows[i].gameObject.SetActive(false);
                }
                StartCoroutine(AnimateRows());
            }
            else
            {
                // Without animation every row is shown at rest, with its tilt cleared and its
                // value scale reset. This undoes any pose left by a tally that was cut short by
                // hiding.
                for (int i = 0; i < animateRows.Length; ++i)
                {
                    animateRows[i].gameObject.SetActive(true);
                    animateRows[i].localEulerAngles = Vector3.zero;
                }
                for(int i = 0; i < animateValues.Length; ++i)
                {
                    animateValues[i].localScale = Vector3.one;
                }
            }
        }
    }

    // coroutine to animate row value tallies
    IEnumerator AnimateRows()
    {
        // Rows are handled strictly in sequence, and each yield waits one frame. Index i chooses
        // the effect: the first animateValues.Length rows pulse a value, and any rows after them
        // twitch.
        for (int i = 0; i < animateRows.Length; ++i)
        {
            animateRows[i].gameObject.SetActive(true);
            if (i < animateValues.Length)
            {
                if (_settings.Sound == SoundLevel.Full)
                {
                    // Random.Range with int arguments excludes the upper bound, so any clip from 0
                    // to Length-1 can be picked. Volume is fixed at 0.35.
                    _source.PlayOneShot(coinSounds[Random.Range(0, coinSounds.Length)], 0.35f);
                }
                // Each keyframe lerps from the previous target to its own over its time, starting
                // from 1. For example, frames (0.1s, 1.3) then (0.1s, 1.0) grow to 1.3 and shrink
                // back. A frame with time 0 never enters the loop, so there is no divide by zero.
                float last_scale = 1.0f;
                for(int j = 0; j < animationFrames.Length; ++j)
                {
                    float scale = animationFrames[j].scale;
                    float time = 0.0f;
                    while (time < animationFrames[j].time)
                    {
                        animateValues[i].localScale = Vector3.one * Mathf.Lerp(last_scale, scale, time / animationFrames[j].time);
                        time += Time.deltaTime;
                        yield return null;
                    }
                    last_scale = scale;
                }
                // The lerp loop stops short of t = 1, so the value is snapped back to full size
                // here.
                animateValues[i].localScale = Vector3.one;
                float delay = animateRowDelay;
                // This is a frame-by-frame countdown; a zero or negative delay moves straight on
                // to the next row.
                while(delay > 0.0f)
                {
                    delay -= Time.deltaTime;
                    yield return null;
                }
            }
            else
            {
                if (_settings.Sound == SoundLevel.Full)
                {
                    _source.PlayOneShot(generalSound, 0.35f);
                }
                // The tilt starts from 0 degrees around z. The keyframes' scale field is read as
                // an angle in degrees.
                Vector3 euler = Vector3.zero;
                float last_angle = 0.0f;
                for (int j = 0; j < animationTwitch.Length; ++j)
                {
                    float angle = animationTwitch[j].scale;
                    float time = 0.0f;
                    while (time < animationTwitch[j].time)
                    {
                        euler.z = Mathf.Lerp(last_angle, angle, time / animationTwitch[j].time);
                        animateRows[i].localEulerAngles = euler;
                        time += Time.deltaTime;
                        yield return null;
                    }
                    // Each keyframe ends by snapping to its exact angle, since the loop never
                    // reaches t = 1. The row is left at the last frame's angle.
                    euler.z = angle;
                    last_angle = angle;
                    animateRows[i].localEulerAngles = euler;
                }
            }
        }
    }

    private void Awake()
    {
        // The AudioSource is looked up on the same GameObject as this component.
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
    }
}
