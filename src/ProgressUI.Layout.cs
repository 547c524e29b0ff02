/*
 * ProgressUI's paging and layout: up and down page the global leaderboard, and UpdateSizes fits
 * the score frame and the mode dropdown to the tab shown and the orientation (index 0 landscape, 1
 * portrait).
 */
using UnityEngine;

public partial class ProgressUI {
    /// <summary>
    /// On the leaderboard tab, up pages back and down pages forward; other tabs leave the move to
    /// the menu.
    /// </summary>
    public override bool Navigate(Vector2 direction) {
        if (_page != 2)
            return false;

        if (direction.y > 0.0f)
            return scores.ScrollGlobalUp();
        else if (direction.y < 0.0f)
            return scores.ScrollGlobalDown();

        return false;
    }

    private void UpdateSizes() {
        int index = _vertical ? 1 : 0;
        bool global = (_page == 2);

        // The mode choice only applies to the two score tabs.
        modeFrame.gameObject.SetActive(_page != 0);
        modeLabel.SetActive(!Platform.HasGamepadInput);
        modePrompt.gameObject.SetActive(Platform.HasGamepadInput);

        scoreFrame.offsetMin = global ? globalSizeMin[index] : localSizeMin[index];
        scoreFrame.offsetMax = global ? globalSizeMax[index] : localSizeMax[index];
        modeFrame.anchoredPosition = global ? globalMode[index] : localMode[index];
        scores.UpdateOrientation(_vertical);
    }
}
