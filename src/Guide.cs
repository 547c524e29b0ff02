/*
 * Draws a predicted ballistic path as a line, with resolution points spaced evenly in time from
 * launch until the path reaches the target height.
 */
using UnityEngine;

public class Guide : MonoBehaviour
{
    [Header("Rendering")]
    public int resolution;
    public float depth;

    [Header("Physics")]
    public float gravity;
    public float target;

    private LineRenderer _line;
    private Vector3[]    _positions;
    private float        _divisor;

    public void SetPositions(float x0, float y0, float vx0, float vy0)
    {
        // Solves y0 + vy0 t + 0.5 gravity t² = target; multiplying this root by _divisor gives one
        // time step.
        float delta = Mathf.Sqrt(vy0 * vy0 - 2.0f * gravity * (y0 - target));

        float step = (-vy0 - delta) * _divisor;

        for (int i = 0; i < resolution; ++i)
        {
            float time = i * step;

            _positions[i].x = x0 + vx0 * time;
            _positions[i].y = y0 + vy0 * time + 0.5f * gravity * time * time;
            _positions[i].z = depth;
        }

        _line.SetPositions(_positions);
    }

    private void Awake()
    {
        _line = GetComponent<LineRenderer>();

        _line.positionCount = resolution;
        _positions = new Vector3[resolution];

        // Holds 1 / (gravity (resolution − 1)), e.g. resolution 11 gives ten equal time steps.
        _divisor = 1.0f / (gravity * (resolution - 1.0f));
    }
}
