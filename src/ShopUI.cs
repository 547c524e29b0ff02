/*
 * Drives the between-rounds upgrade shop window: it shows purchasable cards with prices, the coin
 * and life counters, and the reroll cost, and forwards purchase, reroll and close clicks to World.
 * Configure must run before any other call, because it sizes the empty-slot table and resets the
 * last-emptied index. When a purchase empties a slot, that slot is swapped for its placeholder and
 * recorded. SelectAndClear then searches from that slot for the next filled card to select. Show
 * slides the window between two positions in a single tracked coroutine, and cards only become
 * interactable once the slide finishes.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ShopUI : MonoBehaviour {
	/* UI Pieces */
	[Header("Components")]
	public RectTransform window;
	public TextMeshProUGUI title;
	public TextMeshProUGUI money;
	public RectTransform moneyFrame;
	public TextMeshProUGUI lives;
	public RectTransform lifeFrame;
	public TextMeshProUGUI rerollText;
	public ButtonUI rerollButton;
	public UnityEngine.UI.Image backgroundImage;
	public RectTransform backgroundTransform;
	public RectTransform cardsFrame;
	public RectTransform statsFrame;
	public Vector2[] cardPositions;
	public Sprite[] backgroundSprites;

	/* Cards */
	[Header("Cards")]
	public CardUI[] cards;
	public UnityEngine.UI.Image[] empties;

	/* Animation */
	[Header("Animation")]
	public Vector2[] windowPositions;
	public float windowAnimation;
	public PulseFrame[] moneyPulse;
	public PulseFrame[] moneyTwitch;
	public PulseFrame[] lifePulse;
	public PulseFrame[] lifeTwitch;

	/* Data */
	private Settings     _settings;
	private World        _world;

	/* Tracking */
	private ShopType     _type;
	private RectTransform _moneyTransform;
	private RectTransform _lifeTransform;
	/// <summary>
	/// Parallel to cards and empties; true means the slot currently shows its placeholder instead
	/// of a card.
	/// </summary>
	private bool[]       _empty;
	/// <summary>
	/// Index of the most recently emptied slot, or -1 when none has been emptied since the window
	/// was shown.
	/// </summary>
	private int          _last;
	private Coroutine    _coroutineShow;

	public void Configure(World world) {
		_world = world;
		_empty = new bool[empties.Length];
		_last  = -1;
	}

	/// <summary>
	/// Clears SelectionUtils.ShouldAnimate and deselects every card, then walks from _last (or slot
	/// 0) in the given direction with wraparound until it finds a filled slot and selects it.
	/// Example with 3 cards, _last 1, slots 1 and 2 empty, moving right: 1 → 2 → 0, so card 0 is
	/// selected. The walk takes at most cards.Length steps, so nothing is selected when every slot
	/// is empty.
	/// </summary>
	public void SelectAndClear(bool left) {
		SelectionUtils.ShouldAnimate = false;
		for (int i = 0; i < cards.Length; i++) {
			cards[i].Deselect();
		}

		int index = _last;
		if (index < 0)
			index = 0;
		for (int i = 0; i < cards.Length; i++) {
			if (_empty[index]) {
				if (left) {
					if (index == 0)
						index = cards.Length - 1;
					else
						index -= 1;
				} else {
					if (index == cards.Length - 1)
						index = 0;
					else
						index += 1;
				}
			} else {
				cards[index].Select();
				return;
			}
		}
	}

	/* Callbacks */
	public void ButtonPurchase(int index) {
		var result = _world.PurchaseUpgrade(index);
		// A Success result empties the slot; a Coins or Lives result twitches the matching counter
		// frame instead.
		if (result == PurchaseResult.Success) {
			SetEmpty(index);
		} else if (result == PurchaseResult.Coins) {
			StartCoroutine(SelectionUtils.AnimateTwitch(moneyFrame, moneyTwitch));
		} else if (result == PurchaseResult.Lives) {
			StartCoroutine(SelectionUtils.AnimateTwitch(lifeFrame, lifeTwitch));
		}
	}

	public void ButtonReroll() {
		if (!_world.RerollShopUpgrades()) {
			StartCoroutine(SelectionUtils.AnimateTwitch(moneyFrame, moneyTwitch));
		}
	}
	public void ButtonClose() {
		_world.CloseShopUpgrades();
	}

	public void Show(bool show, bool animated) {
		// Stops any slide still running so two coroutines never fight over the window position.
		if (_coroutineShow != null)
			StopCoroutine(_coroutineShow);

		if (show) {
			gameObject.SetActive(true);
			_last = -1;
			if (animated) {
				window.localPosition = windowPositions[0];
				// Cards stay non-interactable during the slide; LerpWindowPosition enables them
				// and picks a selection when it ends.
				_coroutineShow = StartCoroutine(LerpWindowPosition(windowAnimation, windowPositions[0], windowPositions[1], true));
				for (int i = 0; i < cards.Length; i++) {
					cards[i].SetInteractable(false);
				}
			} else {
				window.localPosition = windowPositions[1];
				for (int i = 0; i < cards.Length; i++) {
					cards[i].SetInteractable(true);
				}
			}
		} else {
			if (animated) {
				window.localPosition = windowPositions[1];
				// Hiding slides at 65% of the show duration, and the object stays active until the
				// coroutine deactivates it.
				_coroutineShow = StartCoroutine(LerpWindowPosition(windowAnimation * 0.65f, windowPositions[1], windowPositions[0], false));
			} else {
				gameObject.SetActive(false);
			}
			for (int i = 0; i < cards.Length; i++) {
				cards[i].SetInteractable(false);
			}
		}
	}

	public void ConfigureShop(int round, ShopType type) {
		_type = type;
		// The start shop uses index 0 of cardPositions and backgroundSprites and hides the stats
		// frame; every other type uses index 1.
		if (type == ShopType.Starter) {
			title.text = "Choose One!";
			statsFrame.gameObject.SetActive(false);
			cardsFrame.gameObject.SetActive(true);
			cardsFrame.localPosition = cardPositions[0];
			backgroundImage.sprite = backgroundSprites[0];
		} else {
			title.SetText("Round {0}", round);
			statsFrame.gameObject.SetActive(true);
			cardsFrame.gameObject.SetActive(true);
			cardsFrame.localPosition = cardPositions[1];
			backgroundImage.sprite = backgroundSprites[1];
		}
	}

	public void SetMoney(int num_coins, bool animate) {
		money.SetText("{0}", num_coins);
		if( animate )
		{
			StartCoroutine(SelectionUtils.AnimatePulse(_moneyTransform, moneyPulse));
		}
	}

	public void SetLives(int num_lives, bool animate) {
		lives.SetText("{0}", num_lives);
		if( animate )
		{
			StartCoroutine(SelectionUtils.AnimatePulse(_lifeTransform, lifePulse));
		}
	}

	public void SetReroll(int coins) {
		// A reroll cost of zero is shown as FREE instead of a price.
		if (coins == 0)
			rerollText.SetText("Reroll\n<size=43>FREE!</size>");
		else
			rerollText.SetText("Reroll\n$<size=43>{0}</size>", coins);
	}

	public void SetCard(int index, Upgrade upgrade, Sprite cover, UpgradePrice upgrade_price, bool reroll) {
		cards[index].gameObject.SetActive(true);
		cards[index].SetCard(upgrade, cover, upgrade_price);
		empties[index].gameObject.SetActive(false);
		_empty[index] = false;
		if (reroll) {
			cards[index].Deselect();
			cards[index].RerollTwitch();
			// After a reroll, no card is left selected.
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	public void SetCardPrice(int index, UpgradePrice price) {
		cards[index].SetPrice(price);
	}

	public void SetEmpty(int index) {
		cards[index].gameObject.SetActive(false);
		empties[index].gameObject.SetActive(true);
		_empty[index] = true;
		// Recording the slot makes SelectAndClear start its search here, so a gamepad moves to the
		// next filled card on the right.
		_last = index;
		if( Platform.HasGamepadInput )
		{
			SelectAndClear(false);
		}
		else
		{
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	/* Animation */
	IEnumerator LerpWindowPosition(float time, Vector2 start, Vector2 end, bool active) {
		var elapsed = 0f;
		while (elapsed < time) {
			elapsed += Time.deltaTime;
			// elapsed/time can pass 1 on the last frame; Vector2.Lerp clamps t, and the position
			// is snapped to end afterwards anyway. With a time of zero the loop is skipped.
			window.localPosition = Vector2.Lerp(start, end, elapsed / time);
			yield return null;
		}

		window.localPosition = end;
		gameObject.SetActive(active);
		for (int i = 0; i < cards.Length; i++) {
			cards[i].SetInteractable(active);
		}
		if (active) {
			SelectAndClear(false);
		}
		_coroutineShow = null;
	}

	/* Unity */
	private void Awake() {
		// Pulse animations scale the text transforms, while twitches use the frames.
		_moneyTransform = money.GetComponent<RectTransform>();
		_lifeTransform  = lives.GetComponent<RectTransform>();
		_settings = Settings.Instance;
		_coroutineShow = null;
	}
}
