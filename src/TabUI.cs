/*
 * Tracks which tabs are enabled and highlights the current page among them. It shows left and
 * right controller prompts only when more than one tab is enabled and gamepad input is present.
 * Awake enables every tab, so SetEnabled must come after it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabUI : MonoBehaviour {
	/* Data */
	public ButtonUI[]  tabs;
	public Image       leftPrompt;
	public Image       rightPrompt;
	private bool[]     _enabled;

	public void SetEnabled(int page, bool enabled) {
		_enabled[page] = enabled;
		tabs[page].SetDisabled(!enabled);
	}

	public void SetPage(int page, bool navigation) {
		// Counts enabled tabs; disabled tabs keep their toggle state untouched.
		int counter = 0;
		for (int i = 0; i < tabs.Length; i++) {
			if (_enabled[i]) {
				counter += 1;
				tabs[i].SetToggled(i == page);
				if( navigation && i == page )
				{
					tabs[i].Animate(true, false);
				}
			}
		}

		var show = counter > 1 && Platform.HasGamepadInput;
		leftPrompt.gameObject.SetActive(show);
		rightPrompt.gameObject.SetActive(show);
		if( show )
		{
			Sprite prompt = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.MenuPageLeft, false);
			// A null prompt from SteamManager leaves the previous sprite in place.
			if (prompt != null)
				leftPrompt.sprite = prompt;
			prompt = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.MenuPageRight, false);
			if (prompt != null)
				rightPrompt.sprite = prompt;
		}
	}

	/* Unity */
	private void Awake() {
		_enabled = new bool[tabs.Length];
		for (int i = 0; i < _enabled.Length; i++) {
			 _enabled[i] = true;
		}
	}
}
