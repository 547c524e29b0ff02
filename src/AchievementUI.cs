/*
 * Lists the achievements on the progress page: one row per achievement, made from rowPrefab under
 * content, showing its title, its description with the progress towards its increment count, and
 * the complete or incomplete image. The rows are made on the first update and refilled from
 * Platform's achievements on every update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementUI : MonoBehaviour
{
    [Header("Components")]
    public RectTransform content;
    /// <summary>
    /// A row holds two texts, title then description, and an image.
    /// </summary>
    public GameObject rowPrefab;
    [Header("Colors")]
    public Color colorIncomplete = Color.white;

    private GameObject[] _rows;

    public void UpdateAchievements()
    {
        Achievement[] achievements = Platform.AchievementsCopy();
        if (achievements == null)
            return;

        if (_rows == null || _rows.Length != achievements.Length)
        {
            if (_rows != null)
            {
                foreach (GameObject row in _rows)
                    Destroy(row);
            }
            _rows = new GameObject[achievements.Length];
            for (int i = 0; i < achievements.Length; i++)
                _rows[i] = Instantiate(rowPrefab, content, false);
        }

        for (int i = 0; i < achievements.Length; i++)
        {
            Achievement achievement = achievements[i];
            AchievementDefinition definition = achievement.Definition;
            TextMeshProUGUI[] texts = _rows[i].GetComponentsInChildren<TextMeshProUGUI>(true);
            texts[0].text = definition.title;
            if (achievement.IsCompleted)
                texts[1].text = definition.description + " (completed)";
            else if (definition.increments > 1)
                texts[1].text = string.Format("{0} ({1}/{2})", definition.description, achievement.Progress, definition.increments);
            else
                texts[1].text = definition.description;

            Image image = _rows[i].GetComponentInChildren<Image>(true);
            if (image != null)
            {
                image.sprite = achievement.IsCompleted ? definition.imageComplete : definition.imageIncomplete;
                image.color = achievement.IsCompleted ? definition.color : colorIncomplete;
            }
        }
    }
}
