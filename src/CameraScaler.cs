/*
 * Fits an orthographic camera to the screen so the visible width stays fixed and the bottom edge
 * sits at y 0, shifted by an offset that depends on the aspect ratio. Height is capped at maxSize,
 * and a UI element slides with the aspect ratio. Awake needs a Camera on the same object.
 * ConfigureCamera runs at Start, then from Update at most once per maxUpdateRate seconds and only
 * after the resolution changes.
 */
using UnityEngine;

public class CameraScaler : MonoBehaviour
{
    [Header("Size")]
    public RectTransform canvasTransform;
    public Vector2 targetScreenSize;
    public float targetSize;
    public float maxSize;

    [Header("Offset")]
    public Vector2 offsetRange;
    public Vector2 uiRange;
    public Vector2 aspectRange;
    public RectTransform uiTransform;

    [Header("Updates")]
    public float maxUpdateRate;


    private Camera _camera;
    private Vector3 _position;
    private Vector2 _lastSize;
    private float _lastChange;
    private float _scaleFactor;
    private float _aspectFactor;
    private float _inverseAspectSpan;

    private void Update()
    {
        if (Time.time - _lastChange < maxUpdateRate) return;
        _lastChange = Time.time;
        if (_lastSize.x == Screen.width && _lastSize.y == Screen.height) return;
        ConfigureCamera();
    }

    private void ConfigureCamera()
    {
        _lastSize.x = Screen.width;
        _lastSize.y = Screen.height;

        // Size
        float aspectRatio = _lastSize.y / _lastSize.x;
        // Half-height times W/H stays at _scaleFactor, so the half-width never changes. With a
        // 1920x1080 target and targetSize 5, _scaleFactor is about 8.89, and a 1080x1920 screen
        // gets a size of about 15.8.
        float orthographicSize = _scaleFactor * aspectRatio;

        // Offsets
        float offsetFactor = Mathf.Clamp(aspectRatio, aspectRange.x, aspectRange.y);
        // Maps the clamped aspect into 0..1: aspectRange (1.3, 2.2) with aspect 1.78 gives about
        // 0.53.
        offsetFactor = (offsetFactor - aspectRange.x) * _inverseAspectSpan;
        float offset = Mathf.Lerp(offsetRange.x, offsetRange.y, offsetFactor);

        // Only use this scaling size if constraints are enforced
        if (orthographicSize > maxSize && maxSize > 0f)
        {
            // With the height capped, the view narrows to a half-width of maxSize / aspectRatio,
            // and this shift keeps its left edge at -_scaleFactor.
            _position.x = -_scaleFactor + (maxSize / aspectRatio);
            orthographicSize = maxSize;
        }
        else
        {
            _position.x = 0f;
        }

        _camera.orthographicSize = orthographicSize;
        _position.y = orthographicSize;
        _position.y += canvasTransform.sizeDelta.y / targetScreenSize.y * offset;

        if (uiTransform != null)
        {
            Vector2 uiPosition = Vector2.zero;
            uiPosition.x = uiTransform.anchoredPosition.x;
            uiPosition.y = Mathf.Lerp(uiRange.x, uiRange.y, offsetFactor);
            uiTransform.anchoredPosition = uiPosition;
        }

        _camera.transform.position = _position;
    }

    private void Start()
    {
        ConfigureCamera();
    }

    private void Awake()
    {
        _camera = GetComponent<Camera>();
        _position = _camera.transform.position;
        _lastChange = Time.time;
        // aspectRange.x and aspectRange.y must differ.
        _inverseAspectSpan = 1f / (aspectRange.y - aspectRange.x);

        _aspectFactor = targetScreenSize.y / targetScreenSize.x;
        _scaleFactor = targetSize / _aspectFactor;
    }
}
