/*
 * Shared coroutine helpers and a selection flag for UI effects. Each animation walks an array of
 * keyframes. It lerps from the previous keyframe's value to the current one over that keyframe's
 * duration, advancing by Time.deltaTime and yielding once per frame. A keyframe whose duration is
 * zero or less never enters its loop, so no division by zero occurs. The helpers differ in what
 * they drive (z rotation, uniform scale or image alpha) and in what they leave behind at the end.
 * Callers run them with StartCoroutine. Menu rows read and set ShouldAnimate to decide whether a
 * selection plays its effect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SelectionUtils
{
    /// <summary>
    /// use to prevent plying selection animations on every OnSelect function invocation
    /// </summary>
    public static bool ShouldAnimate = false;

    /// <summary>
    /// tilt twitch angles with a lerp between angles
    /// </summary>
    /// <param name="transform">the transform to lerp, should be a rect transform</param>
    /// <param name="angles">array of angles</param>
    /// <param name="time">time to lerp between each angle, will repeat for all angles in order</param>
    public static IEnumerator AnimateAngles(RectTransform transform, float[] angles, float time)
    {
        // Every run starts from 0 degrees, not the transform's current angle, so a restarted tilt
        // jumps to 0 first.
        Vector3 angle = Vector3.zero;
        float last = 0.0f;
        for (int i = 0; i < angles.Length; ++i)
        {
            float t = 0.0f;
            // Every angle in the array uses the same time, so n angles take about n × time
            // seconds.
            while (t < time)
            {
                angle.z = Mathf.Lerp(last, angles[i], t / time);
                transform.localEulerAngles = angle;
                t += Time.deltaTime;
                yield return null;
            }
            last = angles[i];
        }
        // The last angle is not held; the rotation always returns to 0.
        transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// tilt twitch angles with a lerp between angles
    /// </summary>
    /// <param name="transform">the transform to lerp, should be a rect transform</param>
    /// <param name="frames">array of angles and timings</param>
    public static IEnumerator AnimateTwitch(RectTransform transform, PulseFrame[] frames)
    {
        Vector3 euler = Vector3.zero;
        float last_angle = 0.0f;
        for (int i = 0; i < frames.Length; ++i)
        {
            // PulseFrame.scale holds a target angle in degrees here.
            float angle = frames[i].scale;
            float time = 0.0f;
            while (time < frames[i].time)
            {
                euler.z = Mathf.Lerp(last_angle, angle, time / frames[i].time);
                transform.localEulerAngles = euler;
                time += Time.deltaTime;
                yield return null;
            }
            euler.z = angle;
            last_angle = angle;
            // Nothing is reset afterward, so the transform ends at the last keyframe's angle and
            // stays tilted unless that angle is 0.
            transform.localEulerAngles = euler;
        }
    }

    /// <summary>
    /// coroutine to animate a pulse animation with scale keyframes
    /// </summary>
    /// <param name="transform">the transform to scale</param>
    /// <param name="frames">the keyframes themselves, each with a duration and scale value to ease to</param>
    public static IEnumerator AnimatePulse(RectTransform transform, PulseFrame[] frames)
    {
        // Scale starts at 1 and is reset to 1 after the last keyframe. For example, frames (0.1s,
        // 1.2) then (0.1s, 0.9) still finish at full size.
        float last_scale = 1.0f;
        for (int i = 0; i < frames.Length; ++i)
        {
            float scale = frames[i].scale;
            float time = 0.0f;
            while (time < frames[i].time)
            {
                transform.localScale = Vector3.one * Mathf.Lerp(last_scale, scale, time / frames[i].time);
                time += Time.deltaTime;
                yield return null;
            }
            last_scale = scale;
            transform.localScale = Vector3.one * last_scale;
        }
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// coroutine to animate a flash alpha animation with alpha value keyframes
    /// </summary>
    /// <param name="image">the image to fade flash</param>
    /// <param name="frames">the keyframes themselves, each with a duration and alpha value to ease to</param>
    public static IEnumerator AnimateAlpha(Image image, PulseFrame[] frames)
    {
        Color initial_color = image.color;
        Color color = initial_color;
        // Alpha starts at 0 whatever the image's current alpha is; the RGB values come from its
        // current color.
        float last_alpha = 0.0f;
        // The image is shown for the flash. At the end its original color is restored and it is
        // hidden again.
        image.gameObject.SetActive(true);
        for (int i = 0; i < frames.Length; ++i)
        {
            float alpha = frames[i].scale;
            float time = 0.0f;
            while (time < frames[i].time)
            {
                color.a = Mathf.Lerp(last_alpha, alpha, time / frames[i].time);
                image.color = color;
                time += Time.deltaTime;
                yield return null;
            }
            last_alpha = alpha;
            color.a = last_alpha;
            image.color = color;
        }
        image.color = initial_color;
        image.gameObject.SetActive(false);
    }
}
