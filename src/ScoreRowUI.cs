/*
 * Holds the fields of one scoreboard row and writes values into them. ClearScore puts "--" in the
 * rank, heading and score fields and hides the seed icon. SetScore fills all three fields and
 * shows the icon only for seeded scores. Both methods apply a single color and font style to every
 * text field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreRowUI : MonoBehaviour
{
    /// <summary>
    /// field showing the current rank vs other rows
    /// </summary>
    public TextMeshProUGUI rankText;
    /// <summary>
    /// field showing the player name or ranking validity
    /// </summary>
    public TextMeshProUGUI headingText;
    /// <summary>
    /// field showing the player's score
    /// </summary>
    public TextMeshProUGUI scoreText;
    /// <summary>
    /// image to show when the score is seeded
    /// </summary>
    public Image seedIcon;
    /// <summary>
    /// background image behind the row
    /// </summary>
    public Image background;
    /// <summary>
    /// transform that houses the previous fields
    /// </summary>
    public RectTransform rectTransform;

    /// <summary>
    /// clear the score row to show no values
    /// </summary>
    /// <param name="color">color to apply to word fields</param>
    /// <param name="style">UI font style to apply to word fields</param>
    public void ClearScore(Color color, FontStyles style)
    {
        rankText.text = "--";
        rankText.color = color;
        rankText.fontStyle = style;
        headingText.text = "--";
        headingText.color = color;
        headingText.fontStyle = style;
        scoreText.text = "--";
        scoreText.color = color;
        scoreText.fontStyle = style;
        // A cleared row hides the seed icon but leaves its color unchanged.
        seedIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// set the fields and values of the score row
    /// </summary>
    /// <param name="rank">player rank to show in the rank field</param>
    /// <param name="heading">player name or ranking validity to show in the heading fiend</param>
    /// <param name="score">score value to show in the score field</param>
    /// <param name="seeded">whether the icon field should be visible</param>
    /// <param name="color">color for text and icon fields</param>
    /// <param name="style">UI font style for the word fields</param>
    public void SetScore(int rank, string heading, int score, bool seeded, Color color, FontStyles style)
    {
        // Rank and score go through the {0} placeholder, so rank 4 shows "4".
        rankText.SetText("{0}", rank);
        rankText.color = color;
        rankText.fontStyle = style;
        headingText.text = heading;
        headingText.color = color;
        headingText.fontStyle = style;
        scoreText.SetText("{0}", score);
        scoreText.color = color;
        scoreText.fontStyle = style;
        seedIcon.gameObject.SetActive(seeded);
        // The icon takes the row color too, so a highlighted row tints its seed mark to match.
        seedIcon.color = color;
    }
}
