/*
 * Pages through the player's active upgrades three cards at a time, with wrapping left/right
 * navigation and category counts that dim when zero. Reset must run after Configure: it reads the
 * upgrades from World, works out the last page, and shows page 0. The page label shows how many
 * upgrades are covered through the current page out of the total.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeUI : MonoBehaviour {
	/* UI Pieces */
	public CardUI[]         cards;
	public ButtonUI[]       navigation;
	public Image[]          categoryIcons;
	public TextMeshProUGUI[] categoryCounts;
	public TextMeshProUGUI  pageNumber;

	/* Colors */
	public Color            textColorEmpty;
	public Color            textColorFilled;
	public Color            imageColorEmpty;
	public Color            imageColorFilled;

	/* Data */
	private World           _world;
	private AudioSource     _source;
	private Settings        _settings;

	/* Tracking */
	private Upgrade[]       _upgrades;
	private int             _numActive;
	private int             _lastPage;
	private int             _page;

	/* Configuration */
	public void Configure(World world) {
		_world = world;
	}

	/// <summary>
	/// Pages hold 3 upgrades, so _lastPage is (n-1)/3; e.g. 7 upgrades give pages 0 to 2. With
	/// fewer than 4 there is one page, and both navigation buttons are disabled.
	/// </summary>
	public void Reset() {
		_upgrades = _world.ActiveUpgrades;
		_numActive = _world.NumActiveUpgrades;
		if( _numActive < 4 ) {
			pageNumber.SetText("{0}/{1}", _numActive, _numActive);
			_lastPage = 0;
		} else {
			pageNumber.SetText("{0}/{1}", 3, _numActive);
			_lastPage = (_numActive-1)/3;
		}

		var categories = _world.UpgradeCategories;
		for (int i = 0; i < categories.Length; i++) {
			// Categories with a zero count use the empty colors.
			if (categories[i] == 0) {
				categoryIcons[i].color = imageColorEmpty;
				categoryCounts[i].color = textColorEmpty;
			} else {
				categoryIcons[i].color = imageColorFilled;
				categoryCounts[i].color = textColorFilled;
			}
			categoryCounts[i].SetText("{0}", categories[i]);
		}

		navigation[0].SetDisabled(_lastPage == 0);
		navigation[1].SetDisabled(_lastPage == 0);
		_page = 0;
		SetPage(false);
	}

	/* Callbacks */
	public void PageLeft() {
		if( _lastPage == 0 )
			return;
		// Paging wraps at both ends and does nothing with a single page.
		if( _page == 0 )
			_page = _lastPage;
		else
			_page -= 1;
		SetPage(true);
	}

	public void PageRight() {
		if( _lastPage == 0 )
			return;
		if( _page == _lastPage )
			_page = 0;
		else
			_page += 1;
		SetPage(true);
	}

	public void Navigate(Vector2 direction) {
		if (direction.x < 0f) {
			PageLeft();
			navigation[0].Animate(true, false);
			return;
		}
		if (direction.x > 0f) {
			PageRight();
			navigation[1].Animate(true, false);
		}
	}

	/* Configuration */
	private void SetPage(bool play_sound) {
		// The page sound plays only for navigation and only at full sound level.
		if (play_sound && _settings.Sound == SoundLevel.Full) {
			_source.Play();
		}
		if( _numActive < 4 ) {
			pageNumber.SetText("{0}/{1}", _numActive, _numActive);
		} else {
			// For example, 7 upgrades on page 2 give min(9, 7), shown as "7/7".
			var count = (_page+1)*3;
			if (count > _numActive ) {
				count = _numActive;
			}
			pageNumber.SetText("{0}/{1}", count, _numActive);
		}
		for( int i=0; i<3; i++ ){
			// Reads _upgrades[_page*3+i], so the array needs at least (_lastPage+1)*3 entries;
			// null entries hide their card.
			var index = _page*3+i;
			if(_upgrades[index] == null) {
				cards[i].gameObject.SetActive(false);
			} else {
				cards[i].gameObject.SetActive(true);
				cards[i].SetCard(_upgrades[index], _world.CurrentTheme.Cover(), _upgrades[index].price);
			}
		}
	}

	/* Unity */
	private void Awake() {
		_settings = Settings.Instance;
		_source = GetComponent<AudioSource>();
	}
}
