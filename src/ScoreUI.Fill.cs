/*
 * ScoreUI's rows: fetching pages of the shared board and writing score arrays into the rows.
 * FillScoresGlobal shows the loading spinner and starts the fetch for a position: Home asks for the
 * player's own page, Explicit for a numbered page, and Initial shows what the score post brought
 * back, waiting for it while the post is still in flight. SetHighScores fills the rows, colours the
 * top, highlighted and own scores, and sets the scroll buttons for the page shown.
 */
using UnityEngine;

public partial class ScoreUI
{
    /// <summary>
    /// interface function for when a scores fetch fails
    /// </summary>
    public void ScoreboardLoadFail()
    {
        _coroutine = null;
        ClearScores();
        loadingSpinner.SetActive(false);
        loadingFailed.SetActive(true);
        // Paging back stays possible so the player can try another page.
        for (int i = 0; i < scrollUp.Length; ++i)
        {
            scrollUp[i].SetDisabled(_globalPage == 0);
        }
        for (int i = 0; i < scrollDown.Length; ++i)
        {
            scrollDown[i].SetDisabled(true);
        }
    }

    /// <summary>
    /// show the global scoreboard for a leaderboard and fetch the scores for a position
    /// </summary>
    /// <param name="mode">the leaderboard to fetch</param>
    /// <param name="position">home for the player's page, explicit for the given page, initial for the post's result</param>
    /// <param name="page">the page index for an explicit fetch</param>
    public void FillScoresGlobal(string mode, GlobalScorePosition position, int page)
    {
        _globalMode = mode;
        // Only the scroll frame of the current orientation is shown.
        for (int i = 0; i < scrollFrame.Length; ++i)
        {
            scrollFrame[i].SetActive(i == (_vertical && scrollFrame.Length > 1 ? 1 : 0));
        }
        ClearScores();
        loadingSpinner.SetActive(true);
        loadingFailed.SetActive(false);

        if (position == GlobalScorePosition.Initial)
        {
            if (_initialFailure)
            {
                ScoreboardLoadFail();
                return;
            }
            if (_initialScores != null)
            {
                SetHighScores(_initialScores, -1, _initialPage, false);
                return;
            }
            // The post is still running: its callback fills the rows when it arrives.
            if (_coroutine != null)
                return;
            position = GlobalScorePosition.Home;
        }

        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        string id = Platform.CurrentAccount().ID;
        if (position == GlobalScorePosition.Home)
            _coroutine = StartCoroutine(Scoreboard.GetPlayerScores(this, mode, id));
        else
            _coroutine = StartCoroutine(Scoreboard.GetScores(this, mode, page, id));
    }

    // fill the rows with a set of scores, highlighting one row index if any
    void SetHighScores(HighScore[] scores, int highlight, int page, bool local)
    {
        _coroutine = null;
        ClearScores();
        loadingSpinner.SetActive(false);
        loadingFailed.SetActive(false);

        int count = (scores != null) ? scores.Length : 0;
        for (int i = 0; i < _scoreRows.Length && i < count; ++i)
        {
            HighScore score = scores[i];
            // Empty local slots keep their placeholder row.
            if (local && score.score == 0 && score.time == 0)
                continue;

            int rank = page * Scoreboard.PageSize + i + 1;
            bool current = local ? (i == highlight) : score.self;
            Color color = current ? scoreCurrent : (rank == 1 ? scoreTop : scoreNormal);
            if (current)
            {
                _scoreRows[i].background.color = rowCurrent;
            }
            string heading = local ? Platform.ConvertTimestamp(score.time).ToString("d") : score.name;
            _scoreRows[i].SetScore(rank, heading, score.score, score.seeded, color,
                current ? _boldStyle : _normalStyle);
        }

        if (local)
            return;

        // A short page is the last one on the board.
        _globalPage = page;
        _globalLast = count < Scoreboard.PageSize;
        for (int i = 0; i < scrollUp.Length; ++i)
        {
            scrollUp[i].SetDisabled(_globalPage == 0);
        }
        for (int i = 0; i < scrollDown.Length; ++i)
        {
            scrollDown[i].SetDisabled(_globalLast);
        }
    }
}
