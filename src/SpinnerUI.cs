/*
 * Spins the spinner transform about Z at speed degrees per second, wrapping the accumulated angle
 * back below 360.
 */
using UnityEngine;

public class SpinnerUI : MonoBehaviour {
	/* UI Pieces */
	public RectTransform spinner;
	public float speed;

	/* Tracking */
	private float _degrees;

	/* Unity */
	void Update() {
		_degrees += Time.deltaTime * speed;
		if (_degrees > 360)
			_degrees -= 360;
		spinner.rotation = Quaternion.Euler(0, 0, _degrees);
	}
	void Awake() {
		_degrees = 0;
	}
}
