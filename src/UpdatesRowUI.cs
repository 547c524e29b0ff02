/*
 * One release-notes row holding a header and a body. Its separator is hidden for the last row, and
 * SetSeparator tolerates a missing separator image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpdatesRowUI : MonoBehaviour {
	/* UI Pieces */
	public TextMeshProUGUI header;
	public TextMeshProUGUI body;
	public Image           separator;

	/* Configuration */
	public void ConfigureRow(string header_text, string body_text, bool last) {
		header.text = header_text;
		body.text = body_text;
		SetSeparator(!last);
	}

	/* Configuration */
	public void SetSeparator(bool visible) {
		if (separator != null) {
			separator.gameObject.SetActive(visible);
		}
	}
}
