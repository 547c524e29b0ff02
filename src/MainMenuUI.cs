/*
 * Drives the main menu screen: button handlers either switch between the title view and one of
 * several page panels or raise a modal dialog. Each switch disables the social, about and quit
 * buttons and moves the event system's selection, so gamepad focus stays on the visible layer.
 * _activePage, _activePageIndex and _activeModal are the shared state that OnMove, OnSubmit and
 * the input action handlers read to route input. Awake caches components and loads stats before
 * Start authenticates and picks a first modal. Update then watches the screen size for layout
 * changes and lifts the page panel above an on-screen keyboard.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// The main menu of the app
public class MainMenuUI : MonoBehaviour, IMoveHandler, ISubmitHandler {

	[Header("World")]
	public World world;

	[Header("Title")]
	public GameObject title;
	public TextMeshProUGUI version;
	public TextMeshProUGUI subTitleText;
	/// <summary>
	/// x is the title's vertical offset in landscape and y its offset in portrait, as used by
	/// UpdateScreenSize and ShowPage.
	/// </summary>
	public Vector2 titlePosition;

	[Header("Buttons")]
	public GameObject topButtons;
	public ButtonUI instagramButton;
	public ButtonUI blueskyButton;
	public ButtonUI webButton;
	public ButtonUI aboutButton;
	public ButtonUI quitButton;
	public ButtonUI playButton;
	/// <summary>
	/// Distance up from the bottom edge when the top buttons sit at the bottom, or down from the
	/// top edge otherwise.
	/// </summary>
	public float topButtonsPosition;
	/// <summary>
	/// Height-to-width ratio at or above which the top buttons move to the bottom; with 2, a 1080
	/// by 2340 screen gives 2.17 and moves them.
	/// </summary>
	public float bottomButtonAspect;

	[Header("Background")]
	public Sprite[] pageBackgrounds;
	public Vector2[] pageSizes;
	/// <summary>
	/// x is added to the landscape title height on the title view and y while a page is open.
	/// </summary>
	public Vector2 pageTitleOffset;
	public float pageTime;

	[Header("Pages")]
	public GameObject buttons;
	public Image pages;
	public MainMenuUIPage[] pageEntries;
	public Image fadeImage;

	[Header("Modals")]
	public GameObject[] modals;
	public GameObject[] modalSelections;
	public TextMeshProUGUI shareField;
	public Toggle nameShareToggle;
	public TMP_InputField nameField;
	public string[] shareDescriptions;

	[Header("Canvas")]
	public Canvas canvas;
	/// <summary>
	/// Gap in canvas units kept between a focused input and the keyboard top, and between the input
	/// and the screen top.
	/// </summary>
	public float inputPadding;

	[Header("Achievements")]
	public AchievementConfig achievements;

	/// <summary>
	/// Starts at zero, so the first Update always runs a layout pass.
	/// </summary>
	private Vector2 _lastSize;
	private bool _bottomButtons;
	private bool _laidOut;
	private bool _vertical;
	private AudioSource _audioSource;
	private Settings _settings;
	private Stats _stats;
	private EventSystem _eventSystem;
	/// <summary>
	/// Null means the title view is showing, and _activePageIndex is then -1.
	/// </summary>
	private PageUI _activePage;
	private int _activePageIndex;
	private MainMenuUIModal _activeModal;
	/// <summary>
	/// The selection from before a modal opened, restored for gamepads when it closes.
	/// </summary>
	private GameObject _lastSelection;
	private RectTransform _titleTransform;
	private RectTransform _topButtonsTransform;
	private RectTransform _pagesTransform;
	private Vector3[] _inputCorners;
	/// <summary>
	/// The current upward shift of the page panel, applied in Update.
	/// </summary>
	private Vector2 _inputOffset;
	/// <summary>
	/// Non-null while the title slide runs; UpdateScreenSize then leaves the title position to the
	/// slide.
	/// </summary>
	private Coroutine _animation;

	// Show the supplied modal view
	public void ShowModal(MainMenuUIModal modal) {
		_activeModal = modal;

		if (modal == MainMenuUIModal.None) {
			// Closing a modal re-enables the header buttons only when no page is open, matching
			// the state SetActivePage leaves.
			instagramButton.SetDisabled(_activePage != null);
			blueskyButton.SetDisabled(_activePage != null);
			webButton.SetDisabled(_activePage != null);
			aboutButton.SetDisabled(_activePage != null);
			if (Platform.CanQuit()) {
				quitButton.SetDisabled(_activePage != null);
			}
			for (int i = 0; i < modals.Length; i++) {
				modals[i].SetActive(false);
			}
			if (Platform.HasGamepadInput) {
				_eventSystem.SetSelectedGameObject(_lastSelection);
			} else {
				_eventSystem.SetSelectedGameObject(null);
			}
		} else {
			instagramButton.SetDisabled(true);
			blueskyButton.SetDisabled(true);
			webButton.SetDisabled(true);
			aboutButton.SetDisabled(true);
			if (Platform.CanQuit()) {
				quitButton.SetDisabled(true);
			}
			modals[(int)modal].SetActive(true);
			// Stored before the modal's own control is selected so that ShowModal(None) can return
			// focus here.
			_lastSelection = _eventSystem.currentSelectedGameObject;
			_eventSystem.SetSelectedGameObject(modalSelections[(int)modal]);
		}
	}

	// Show the updates page
	public void ButtonUpdates() {
		SetActivePage(3, 2);
	}

	// Show the credits page
	public void ButtonCredits() {
		SetActivePage(3, 0);
	}

	// Open the game Instagram
	public void ButtonInstagram() {
		Application.OpenURL("https://www.instagram.com/examplestudio/");
	}

	// Open the game Bluesky
	public void ButtonBluesky() {
		Application.OpenURL("https://bsky.app/profile/examplestudio.example");
	}

	// Open the game website
	public void ButtonWeb() {
		Application.OpenURL("https://www.nutgame.example");
	}

	// Show the game selection page or tutorial
	public void ButtonPlay() {
		// The first play goes straight to the tutorial scene behind a fade instead of opening page
		// 4.
		if (_settings.TutorialSeen) {
			SetActivePage(4, 0);
		} else {
			StartCoroutine(world.ChangeScene("Tutorial", fadeImage, GameModeType.Endless, RandomSeed.InvalidSeed, false));
		}
	}

	// Show the progress page
	public void ButtonProgress() {
		SetActivePage(0, 0);
	}

	// Show the settings page
	public void ButtonSettings() {
		SetActivePage(1, 0);
	}

	// Show the nutopedia page
	public void ButtonNutopedia() {
		SetActivePage(2, 0);
	}

	// Quit the game
	public void ButtonQuit() {
		Platform.Quit();
	}

	// Show quit confirmation
	public void ButtonQuitConfirmation() {
		if (!Platform.CanQuit()) {
			return;
		}
		// Mobile quits at once without a confirmation; platforms that cannot quit ignore the
		// request.
		if (Platform.IsMobilePlatform()) {
			Platform.Quit();
			return;
		}
		ShowModal(MainMenuUIModal.Quit);
	}

	// Back to the menu
	public void ButtonBack() {
		if (_settings.Sound == SoundLevel.Full) {
			_audioSource.Play();
		}
		buttons.SetActive(true);
		instagramButton.SetDisabled(false);
		blueskyButton.SetDisabled(false);
		webButton.SetDisabled(false);
		aboutButton.SetDisabled(false);
		if (Platform.CanQuit()) {
			quitButton.SetDisabled(false);
		}
		pages.gameObject.SetActive(false);
		// Stops any running slide so that two coroutines never write the title position;
		// ShowPage(true) slides the title back to its title-view height.
		if (_animation != null) {
			StopCoroutine(_animation);
		}
		_animation = StartCoroutine(ShowPage(true));
		if (Platform.HasGamepadInput) {
			// Uses _activePageIndex before it is reset to -1 below, so the order of these steps
			// matters.
			if (pageEntries[_activePageIndex].lastSelection != null) {
				SelectionUtils.ShouldAnimate = false;
				_eventSystem.SetSelectedGameObject(pageEntries[_activePageIndex].lastSelection);
			}
		} else {
			_eventSystem.SetSelectedGameObject(null);
		}
		_activePage = null;
		_activePageIndex = -1;
	}

	// Share scores yes
	public void ButtonShareYes() {
		_settings.ShareScores = true;
		// Both answers set consent, so the question counts as answered whichever way the player
		// chose.
		_settings.ShareScoresConsent = true;
		_settings.Save();
		ShowModal(MainMenuUIModal.None);
	}

	// Share scores no
	public void ButtonShareNo() {
		_settings.ShareScores = false;
		_settings.ShareScoresConsent = true;
		_settings.Save();
		ShowModal(MainMenuUIModal.None);
	}

	// Dismiss the info modal
	public void ButtonInfoOkay() {
		_settings.ClearInfo();
		ShowModal(MainMenuUIModal.None);
	}

	// Set the display name
	public void ButtonName() {
		_settings.ShareScores = nameShareToggle.isOn;
		_settings.ShareScoresConsent = true;
		_settings.Save();
		Platform.CurrentAccount().SetName(nameField.text);
		ShowModal(MainMenuUIModal.None);
	}

	// Reset player data
	public void ButtonReset() {
		Account account = Platform.CurrentAccount();
		// Remote scores are reset only for authenticated accounts; the modal closes at once
		// without waiting for the coroutine.
		if (account.Authenticated) {
			StartCoroutine(Scoreboard.ResetScores(account.ID));
		}
		ShowModal(MainMenuUIModal.None);
	}

	// Forget resetting player data
	public void ButtonNoReset() {
		ShowModal(MainMenuUIModal.None);
	}

	// Navigation on the main menu goes to
	// either the modal selection, the active page or the play button
	public void OnMove(AxisEventData event_data) {
		// While a modal is open, any move snaps focus back to that modal's control.
		if (_activeModal != MainMenuUIModal.None) {
			_eventSystem.SetSelectedGameObject(modalSelections[(int)_activeModal]);
		} else if (_activePage != null) {
			// When the page does not consume the move, focus returns to the page's initial
			// selection, but only if something was selected.
			if (!_activePage.Navigate(event_data.moveVector)) {
				if (_eventSystem.currentSelectedGameObject) {
					SelectionUtils.ShouldAnimate = false;
					_eventSystem.SetSelectedGameObject(pageEntries[_activePageIndex].initialSelection);
				}
			}
		} else {
			// On the title view, any move selects the play button.
			playButton.SelectAndClear(true);
		}
	}

	// Handle submit
	public void OnSubmit(BaseEventData event_data) {
		if (_activeModal != MainMenuUIModal.None) {
			_eventSystem.SetSelectedGameObject(modalSelections[(int)_activeModal]);
		} else if (_activePage != null) {
			_activePage.Submit();
		} else {
			playButton.SelectAndClear(true);
		}
	}

	// Handle pressing back
	public void OnBackAction() {
		// Back is ignored while a modal is open, so dialogs close only through their buttons;
		// otherwise a focused text field is released first, then the page closes, then quitting is
		// offered.
		if (_activeModal != MainMenuUIModal.None) {
			return;
		}
		TMP_InputField field = FocusedInput();
		if (field != null) {
			field.DeactivateInputField(false);
		} else if (_activePage != null) {
			ButtonBack();
		} else {
			ButtonQuitConfirmation();
		}
	}

	// Handle navigation
	public void OnNavigateAction(Vector2 direction) {
		if (_eventSystem.currentSelectedGameObject != null) {
			// If nothing is selected, this object takes the selection so that OnMove receives
			// later moves; with a selection, it does so only when the page reports root navigation
			// and no field is being typed in.
			if (!_activePage || !_activePage.RootNavigation() || FocusedInput() != null) {
				return;
			}
		}
		_eventSystem.SetSelectedGameObject(gameObject);
	}

	// Handle decrementing the page
	public void OnPageLeftAction() {
		// Page actions do nothing on the title view or while typing, so page buttons cannot flip
		// pages during text entry.
		if (!_activePage || FocusedInput() != null) {
			return;
		}
		_activePage.UpdatePage(-1, true);
	}

	// Handle incrementing the page
	public void OnPageRightAction() {
		if (!_activePage || FocusedInput() != null) {
			return;
		}
		_activePage.UpdatePage(1, true);
	}

	// Handle secondary page action
	public void OnMenuSecondaryAction() {
		if (!_activePage || FocusedInput() != null) {
			return;
		}
		_activePage.SecondaryAction();
	}

	// Handle tertiary page action
	public void OnMenuTertiaryAction() {
		if (!_activePage || FocusedInput() != null) {
			return;
		}
		_activePage.TertiaryAction();
	}

	// Return focused input if any
	private TMP_InputField FocusedInput() {
		GameObject game_object = _eventSystem.currentSelectedGameObject;
		if (game_object == null) {
			return null;
		}
		TMP_InputField input = game_object.GetComponent<TMP_InputField>();
		// A selected field counts only while it is focused for typing.
		if ((input != null) && input.isFocused) {
			return input;
		}
		return null;
	}

	// Enable active page object and subtitle
	private void SetActivePage(int index, int page) {
		// The title slides only when coming from the title view; moving from page to page keeps
		// the title in place.
		if (_activePage == null) {
			if (_animation != null) {
				StopCoroutine(_animation);
			}
			_animation = StartCoroutine(ShowPage(false));
		}
		for (int i = 0; i < pageEntries.Length; i++) {
			pageEntries[i].pageUI.gameObject.SetActive(i == index);
		}
		subTitleText.text = pageEntries[index].name;
		buttons.SetActive(false);
		instagramButton.SetDisabled(true);
		blueskyButton.SetDisabled(true);
		webButton.SetDisabled(true);
		aboutButton.SetDisabled(true);
		if (Platform.CanQuit()) {
			quitButton.SetDisabled(true);
		}
		pages.gameObject.SetActive(true);
		// Orientable pages take the landscape or portrait background and size; the rest always use
		// entry 0.
		if (pageEntries[index].orientable) {
			pages.sprite = pageBackgrounds[_vertical ? 2 : 1];
			_pagesTransform.sizeDelta = pageSizes[_vertical ? 2 : 1];
		} else {
			pages.sprite = pageBackgrounds[0];
			_pagesTransform.sizeDelta = pageSizes[0];
		}
		_activePage = pageEntries[index].pageUI;
		_activePageIndex = index;
		// SetPage runs before UpdateOrientation, and the selection is reset only when SetPage
		// returns true.
		bool reset = _activePage.SetPage(page, false);
		_activePage.UpdateOrientation(_vertical);
		if (reset) {
			if (pageEntries[index].initialSelection != null) {
				SelectionUtils.ShouldAnimate = false;
				_eventSystem.SetSelectedGameObject(pageEntries[index].initialSelection);
			} else {
				// With no initial selection, this object is selected so that OnMove still receives
				// gamepad moves.
				_eventSystem.SetSelectedGameObject(gameObject);
			}
		}
	}

	// Update ui anchors upon screen size change
	private void UpdateScreenSize() {
		_lastSize.x = Screen.width;
		_lastSize.y = Screen.height;
		// _lastSize holds floats, so the division is not integer division.
		bool bottom_buttons = _lastSize.y / _lastSize.x >= bottomButtonAspect;
		bool vertical = _lastSize.y > _lastSize.x;
		// Returns early when neither flag changed, so a resize within the same layout does
		// nothing; the first pass always lays out.
		if (_laidOut && (vertical == _vertical) && (bottom_buttons == _bottomButtons)) {
			return;
		}
		_laidOut = true;
		_vertical = vertical;
		_bottomButtons = bottom_buttons;
		Vector2 min = Vector2.zero;
		Vector2 max = Vector2.zero;
		Vector2 pivot = Vector2.zero;
		Vector2 position = Vector2.zero;
		// The button bar spans the full width, centred horizontally, and is anchored at the bottom
		// or, with pivot 1 and a negative offset, hangs down from the top.
		max.x = 1f;
		pivot.x = 0.5f;
		if (_vertical) {
			// While a slide runs, its final step places the title for the current orientation
			// instead.
			if (_animation == null) {
				Vector2 vertical_offset = Vector2.zero;
				vertical_offset.y = titlePosition.y;
				_titleTransform.anchoredPosition = vertical_offset;
			}
		} else if (_animation == null) {
			Vector2 offset = Vector2.zero;
			offset.y = titlePosition.x;
			if (_activePage != null) {
				offset.y += pageTitleOffset.y;
			} else {
				offset.y += pageTitleOffset.x;
			}
			_titleTransform.anchoredPosition = offset;
		}
		if (_bottomButtons) {
			position.y = topButtonsPosition;
		} else {
			min.y = 1f;
			max.y = 1f;
			pivot.y = 1f;
			position.y = -topButtonsPosition;
		}
		_topButtonsTransform.anchorMin = min;
		_topButtonsTransform.anchorMax = max;
		_topButtonsTransform.pivot = pivot;
		_topButtonsTransform.anchoredPosition = position;
		// The background is swapped only when the page reports that its orientation changed.
		if ((_activePage != null) && _activePage.UpdateOrientation(_vertical)) {
			pages.sprite = pageBackgrounds[_vertical ? 2 : 1];
			_pagesTransform.sizeDelta = pageSizes[_vertical ? 2 : 1];
		}
	}

	// Update between title screen to page
	private IEnumerator ShowPage(bool hide) {
		float t = 0f;
		Vector2 offset = Vector2.zero;
		while (t < pageTime) {
			// In portrait the loop ends at once and the title jumps to titlePosition.y.
			if (_vertical) {
				// Will be updated when the loop terminates
				break;
			}
			// With pageTime 0.5, t at 0.25 gives s 0.5, halfway between the two offsets; hiding
			// reverses s so that the slide runs back.
			float s = t / pageTime;
			if (hide) {
				s = 1f - s;
			}
			offset.y = titlePosition.x + Mathf.Lerp(pageTitleOffset.x, pageTitleOffset.y, s);
			_titleTransform.anchoredPosition = offset;
			t += Time.deltaTime;
			yield return null;
		}
		// The loop ends before s reaches 1, so the final position is set exactly here.
		if (_vertical) {
			offset.y = titlePosition.y;
		} else if (hide) {
			offset.y = titlePosition.x + pageTitleOffset.x;
		} else {
			offset.y = titlePosition.x + pageTitleOffset.y;
		}
		_titleTransform.anchoredPosition = offset;
		// Cleared so that UpdateScreenSize positions the title directly again.
		_animation = null;
	}

	// Game behavior loops
	private void Update() {
		if ((_lastSize.x != Screen.width) || (_lastSize.y != Screen.height)) {
			UpdateScreenSize();
		}

		// Touch input is switched on at the first touch and never switched off here.
		if (!Platform.HasTouchInput && (Touchscreen.current != null) && Touchscreen.current.primaryTouch.isInProgress) {
			Platform.HasTouchInput = true;
		}

		// Update virtual keyboard state
		TMP_InputField field = FocusedInput();
		// Receives null when no field is focused.
		SteamManager.UpdateKeyboard(field);

		// Determine if virtual keyboard overlaps the input and if so
		// adjust the page to show the input
		float height = (field != null) ? Platform.KeyboardHeight() : 0f;
		// Runs only for fields inside the page panel while a keyboard of nonzero height is shown.
		if ((field != null) && (height > 0f) && field.transform.IsChildOf(_pagesTransform)) {
			float scale = canvas.scaleFactor;
			field.GetComponent<RectTransform>().GetWorldCorners(_inputCorners);
			// The current offset is subtracted so the input is measured at its unshifted place;
			// otherwise the shift would feed back into itself from frame to frame.
			float bottom = (_inputCorners[0].y / scale) - _inputOffset.y;
			float top = (_inputCorners[1].y / scale) - _inputOffset.y;
			float keyboard_height = height / scale;
			float screen_height = Screen.height / scale;
			// Scale 2, keyboard 800 gives keyboard_height 400; an input bottom at 300 gives 150, so
			// with padding 20 clear_shift is 270. With a screen of 2000 and an input top at 400,
			// max_shift is 780, and the panel moves up 270.
			float clear_shift = Mathf.Max(0f, keyboard_height + inputPadding - bottom);
			float max_shift = Mathf.Max(0f, screen_height - inputPadding - top);
			// Taking the smaller shift keeps the input's top below the screen top less the
			// padding.
			_inputOffset.y = Mathf.Min(clear_shift, max_shift);
		} else {
			// The panel drops back whenever no field qualifies or the keyboard is hidden.
			_inputOffset.y = 0f;
		}
		_pagesTransform.anchoredPosition = _inputOffset;
	}

	// Cleanup
	private void OnDisable() {
		// Passing null releases the keyboard state when the menu is disabled.
		SteamManager.UpdateKeyboard(null);
	}

	// Set up orientation, authentication and modals
	private void Start() {
		// All four orientations are allowed, so layout changes arrive through the size check in
		// Update.
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.orientation = ScreenOrientation.AutoRotation;
		Platform.SetAchievements(achievements.achievements);
		AuthenticationResult authentication = Platform.Authenticate();
		// Gamepad players start with the play button selected.
		if (Platform.HasGamepadInput) {
			playButton.SelectAndClear(true);
		}
		// The name prompt takes priority over the share prompt, which takes priority over the info
		// modal; ClearInfo keeps info from showing after either prompt.
		if (authentication == AuthenticationResult.Name) {
			ShowModal(MainMenuUIModal.Name);
			_settings.ClearInfo();
		} else if (authentication == AuthenticationResult.ScoreSharing) {
			ShowModal(MainMenuUIModal.Share);
			_settings.ClearInfo();
			// shareDescriptions is indexed by the account type cast to int.
			shareField.text = shareDescriptions[(int)Platform.CurrentAccount().Type];
		} else if (_settings.ShowInfo) {
			ShowModal(MainMenuUIModal.Info);
		}
		UpdateScreenSize();
		if (Platform.CanQuit()) {
			quitButton.RefreshPrompt();
		}
		version.text = Platform.BuildString();
	}

	// Initialize frame rate, input, stats and cached components
	private void Awake() {
		if (Platform.IsMobilePlatform()) {
			// Mobile caps the frame rate at the display refresh rate; elsewhere -1 leaves it to
			// the platform default.
			Application.targetFrameRate = (int)Screen.currentResolution.refreshRateRatio.value;
		} else {
			Application.targetFrameRate = -1;
		}
		Platform.ConfigureGamepad();
		// The quit button is hidden where quitting is not supported, which is why other code
		// touches it only when CanQuit is true.
		quitButton.gameObject.SetActive(Platform.CanQuit());
		_audioSource = GetComponent<AudioSource>();
		_settings = Settings.Instance;
		_stats = Stats.Instance;
		_eventSystem = EventSystem.current;
		for (int i = 0; i < world.modes.Length; i++) {
			// The first mode is loaded with true and the rest with false.
			_stats.Load(world.modes[i].name, i == 0);
		}
		_activePage = null;
		_activePageIndex = -1;
		_lastSelection = null;
		_animation = null;
		_activeModal = MainMenuUIModal.None;
		_titleTransform = title.GetComponent<RectTransform>();
		_topButtonsTransform = topButtons.GetComponent<RectTransform>();
		_pagesTransform = pages.GetComponent<RectTransform>();
		_inputCorners = new Vector3[4];
	}
}
