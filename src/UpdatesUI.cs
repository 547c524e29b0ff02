/*
 * Builds a scrolling list of release-note rows from a JSON asset, keeping only releases at or
 * above the current release type and sections matching the current platform bits. Each row gets
 * TextMeshPro rich text with configured colors. Rows are built once, lazily, on the first
 * UpdateNotes. Every UpdateNotes then returns the list to the top. Top and bottom gradient
 * overlays fade in with the distance from each scroll end. That distance comes from MaxScrollY,
 * which depends on the rebuilt content layout.
 */
using System;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// JsonUtility needs a top-level object, so the release array sits in this wrapper field.
/// </summary>
[Serializable]
public class ReleaseNotes
{
	public ReleaseNote[] releases;
}

public class UpdatesUI : MonoBehaviour {
	/* UI Pieces */
	[Header("Components")]
	public TextAsset notesAsset;
	public ScrollRect scrollRect;
	public GameObject scrollContents;
	public GameObject rowPrefab;
	public UnityEngine.UI.Image gradientTop;
	public UnityEngine.UI.Image gradientBottom;

	/* Scrolling */
	[Header("Scrolling")]
	public Color gradientColor;
	public float gradientFade;
	public float scrollStep;

	/* Formatting */
	[Header("Formatting")]
	public float          bulletIndent;
	public PlatformType   previewPlatforms;
	public ReleaseType    previewRelease;

	/* Colors */
	[Header("Colors")]
	public Color colorRelease;
	public Color colorBeta;
	public Color colorAlpha;
	public Color colorDate;
	public Color colorFeature;
	public Color colorSection;
	public Color colorAdd;
	public Color colorChange;
	public Color colorFix;
	public Color colorBold;

	/* Data */
	private RectTransform _content;
	private Boolean       _configured;

	/* Interface */
	public void ScrollRegionChanged(Vector2 position) {
		UpdateGradients();
	}

	/// <summary>
	/// Positive direction lowers anchored y, toward the top; e.g. scrollStep 40, direction 1, y 100
	/// gives 60. The result is clamped to the range 0 to MaxScrollY.
	/// </summary>
	public void ScrollContents(float direction) {
		if (Mathf.Approximately(direction, 0f)) {
			return;
		}

		var max_y = MaxScrollY();
		var anchored = _content.anchoredPosition;
		anchored.y = Mathf.Clamp(anchored.y - scrollStep * direction, 0f, max_y);
		_content.anchoredPosition = anchored;
		UpdateGradients();
	}

	public void UpdateNotes() {
		if (!_configured) {
			ConfigureRows();
		}
		if (scrollRect != null) {
			scrollRect.velocity = Vector2.zero;
		}
		if (_content != null) {
			_content.anchoredPosition = Vector2.zero;
		}
		UpdateGradients();
	}

	/* Configuration */
	private void ConfigureRows() {
		// Set before the checks so a missing asset or unparsable JSON is not retried on later
		// calls.
		_configured = true;
		if (notesAsset == null || rowPrefab == null || scrollContents == null)
			return;

		var notes = JsonUtility.FromJson<ReleaseNotes>(notesAsset.text);
		if (notes == null || notes.releases == null)
			return;

		// Hex strings are computed once here instead of per entry.
		var release_hex = ColorUtility.ToHtmlStringRGB(colorRelease);
		var beta_hex = ColorUtility.ToHtmlStringRGB(colorBeta);
		var alpha_hex = ColorUtility.ToHtmlStringRGB(colorAlpha);
		var date_hex = ColorUtility.ToHtmlStringRGB(colorDate);
		var feature_hex = ColorUtility.ToHtmlStringRGB(colorFeature);
		var section_hex = ColorUtility.ToHtmlStringRGB(colorSection);

		var add_hex = ColorUtility.ToHtmlStringRGB(colorAdd);
		var change_hex = ColorUtility.ToHtmlStringRGB(colorChange);
		var fix_hex = ColorUtility.ToHtmlStringRGB(colorFix);

		var bold_hex = ColorUtility.ToHtmlStringRGB(colorBold);
		var bold_tag = $"<b><color=#{bold_hex}>";

		// Invariant culture keeps a '.' decimal separator; e.g. 1.5 gives "<indent=1.5>". Zero or
		// less means no indent tags.
		var indent_tag = bulletIndent > 0f
			? string.Format(CultureInfo.InvariantCulture, "<indent={0:0.##}>", bulletIndent)
			: null;

		var platform = Platform.CurrentPlatforms();
		var release = Platform.CurrentReleaseType();

		var header = new StringBuilder(128);
		var text = new StringBuilder(1024);
		UpdatesRowUI last = null;

		for (int i = 0, n = notes.releases.Length; i < n; ++i) {
			var note = notes.releases[i];
			// Skips notes whose type orders below the current release type.
			if (note.type < release)
				continue;

			text.Clear();
			var count = 0;
			if (note.sections != null) {
				for (int j = 0; j < note.sections.Length; ++j) {
					var section = note.sections[j];
					// section.platforms is a bitmask; a section shows when it shares any bit with
					// the current platforms.
					if ((section.platforms & (int)platform) == 0)
						continue;

					// Sections in one release are separated by a blank line; count also tells
					// whether anything matched.
					if (count > 0)
						text.Append("\n\n");
					count += 1;

					if (section.feature) {
						text.Append("<color=#");
						text.Append(feature_hex);
						text.Append("><b>New Feature:</b></color> <color=#");
						text.Append(section_hex);
						text.Append("><b>");
						text.Append(section.title);
						text.Append("</b></color>");
					} else {
						text.Append("<color=#");
						text.Append(section_hex);
						text.Append("><b>");
						text.Append(section.title);
						text.Append("</b></color>");
					}

					if (section.entries != null) {
						for (int k = 0; k < section.entries.Length; k++) {
							var entry = section.entries[k];
							text.Append("\n• ");
							if (indent_tag != null) {
								text.Append(indent_tag);
							}

							if (!string.IsNullOrEmpty(entry.verb)) {
								// Entry categories other than "add" or "fix" get the change color.
								var category_hex = change_hex;
								if (entry.category == "add") {
									category_hex = add_hex;
								} else if (entry.category == "fix") {
									category_hex = fix_hex;
								}
								text.Append("<color=#");
								text.Append(category_hex);
								text.Append("><b>");
								text.Append(entry.verb);
								text.Append("</b></color> ");
							}

							if (!string.IsNullOrEmpty(entry.text)) {
								// Inline bold gets the bold color too, and "</b>" closes the color
								// before the bold so the tags stay nested.
								if (entry.text.Contains("<b>")) {
									text.Append(
										entry.text.Replace("<b>", bold_tag)
											.Replace("</b>", "</color></b>")
									);
								} else {
									text.Append(entry.text);
								}
							}

							if (indent_tag != null) {
								text.Append("</indent>");
							}
						}
					}
				}
			}
			// A release with no matching sections produces no row.
			if (count == 0)
				 continue;

			header.Clear();
			header.Append(note.version);
			header.Append("  <size=65%>");
			// The Release/Beta/Alpha label is only added when the current release type orders
			// below ReleaseType.Published.
			if (release < ReleaseType.Published) {
				string type = "Release";
				string color = release_hex;
				if (note.type == ReleaseType.Beta) {
					type = "Beta";
					color = beta_hex;
				} else if (note.type == ReleaseType.Alpha) {
					type = "Alpha";
					color = alpha_hex;
				}
				header.Append("<color=#");
				header.Append(color);
				header.Append(">[");
				header.Append(type);
				header.Append("]</color>  ");
			}
			header.Append("<color=#");
			header.Append(date_hex);
			header.Append(">");
			header.Append(note.date);
			header.Append("</color></size>");

			var row = Instantiate(rowPrefab, scrollContents.transform, false).GetComponent<UpdatesRowUI>();
			// Every row starts with a separator because the final row is only known after
			// filtering ends.
			row.ConfigureRow(header.ToString(), text.ToString(), false);
			last = row;
		}

		if (last != null) {
			last.SetSeparator(false);
		}

		// Forces the layout so the content height is current before MaxScrollY reads it.
		Canvas.ForceUpdateCanvases();
		LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
	}

	private void UpdateGradients() {
		if (_content == null || scrollRect == null || scrollRect.viewport == null) {
			return;
		}

		var max_y = MaxScrollY();
		var current_y = _content.anchoredPosition.y;

		if (gradientTop != null) {
			// Alpha grows with the distance from the top; e.g. gradientFade 50 and y 25 give 0.5
			// times gradientColor's alpha. A zero fade switches it fully on or off.
			var alpha_top = gradientFade > 0f ? Mathf.Clamp01(current_y / gradientFade) : (current_y > 0f ? 1f : 0f);
			var color_top = gradientColor;
			color_top.a *= alpha_top;
			gradientTop.color = color_top;
		}

		if (gradientBottom != null) {
			var distance = max_y - current_y;
			var alpha_bottom = gradientFade > 0f ? Mathf.Clamp01(distance / gradientFade) : (distance > 0f ? 1f : 0f);
			var color_bottom = gradientColor;
			color_bottom.a *= alpha_bottom;
			gradientBottom.color = color_bottom;
		}
	}

	private float MaxScrollY() {
		// Content height minus viewport height, or 0 when the content fits.
		return Mathf.Max(0f, _content.rect.height - scrollRect.viewport.rect.height);
	}

	/* Unity */
	private void Start() {
		if (scrollRect == null) {
			return;
		}
		if (Platform.HasTouchInput) {
			scrollRect.movementType = ScrollRect.MovementType.Elastic;
		} else {
			scrollRect.movementType = ScrollRect.MovementType.Clamped;
		}
		if (Platform.IsWebPlatform()) {
			scrollRect.scrollSensitivity = 0.2f;
		}
	}

	private void Awake() {
		// ScrollContents, UpdateGradients and MaxScrollY all read this transform.
		_content = scrollContents.GetComponent<RectTransform>();
	}
}
