/*
 * Fills the two stats text blocks from Stats for a given mode: game count and longest game as
 * mm:ss, then nuts, hits and bounces with thousands separators.
 */
using UnityEngine;
using TMPro;

public class StatsUI : MonoBehaviour {
	/* UI Pieces */
	[Header("Components")]
	public RectTransform statsLeft;
	public RectTransform statsRight;

	public TextMeshProUGUI[] statsText;

	/* Sizes */
	[Header("Sizes")]
	public Vector2[] leftPositions;
	public Vector2[] rightPositions;

	/* Data */
	private Settings _settings;
	private Stats    _stats;

	/* Interface */
	public void FillStats(string mode) {
		var game_stats = _stats.StatsForMode(mode);
		// Splits longest seconds, e.g. 125 gives minutes 2 and seconds 125 - 120 = 5, shown as
		// "02:05".
		int minutes = game_stats.longest / 60;
		int seconds = game_stats.longest - 60 * minutes;
		statsText[0].text = string.Format("{0:N0}\n{1:D2}:{2:D2}", game_stats.games, minutes, seconds);
		statsText[1].text = string.Format("{0:N0}\n{1:N0}\n{2:N0}",
			game_stats.nuts, game_stats.hits, game_stats.bounces);
	}

	/* Unity */
	private void Awake() {
		_settings = Settings.Instance;
		_stats    = Stats.Instance;
	}
}
