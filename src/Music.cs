/*
 * Plays the background music while the music setting is on and stops it when it is turned off.
 * World fades it out with SetVolumeScale while a scene changes, then calls Configure(true) so the
 * music of the next scene fades back in over fadeTime instead of starting at full volume.
 */
using UnityEngine;

public class Music : MonoBehaviour
{
    /// <summary>
    /// Carried across the scene change, since this object goes with the old scene.
    /// </summary>
    private static bool _FadeIn = false;

    private AudioSource _source;
    private Settings _settings;
    private float _volumeScale = 1.0f;
    private bool _fading = false;

    [Header("Volume")]
    public float volume = 0.5f;
    public float fadeTime = 1.0f;

    public float VolumeScale => _volumeScale;

    /// <summary>
    /// With true, the music of the next scene starts silent and fades in.
    /// </summary>
    public void Configure(bool fade_in)
    {
        _FadeIn = fade_in;
    }

    public void SetVolumeScale(float scale)
    {
        _volumeScale = Mathf.Clamp01(scale);
        _fading = false;
        _source.volume = volume * _volumeScale;
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
    }

    private void Start()
    {
        if (_FadeIn)
        {
            _FadeIn = false;
            _fading = true;
            _volumeScale = 0.0f;
        }
        _source.volume = volume * _volumeScale;
    }

    private void Update()
    {
        if (_fading)
        {
            _volumeScale = Mathf.Min(1.0f, _volumeScale + Time.deltaTime / fadeTime);
            _fading = _volumeScale < 1.0f;
            _source.volume = volume * _volumeScale;
        }

        if (_settings.SoundMusic && !_source.isPlaying)
            _source.Play();
        else if (!_settings.SoundMusic && _source.isPlaying)
            _source.Stop();
    }
}
