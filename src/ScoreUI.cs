/*
 * Fills a fixed set of score rows with either locally stored scores or pages of the shared global
 * board. It also tracks the outcome of a score post. Rows are instantiated once from rowPrefab and
 * stacked rowHeight apart. The paging methods disable every scroll button and call
 * FillScoresGlobal with the stored leaderboard and page. ScoreboardLoadSuccess passes fetched
 * scores to SetHighScores. PostScore replaces any running fetch with the post's coroutine and
 * resets the _initial fields. The post callbacks record the result and act on it immediately only
 * if the loading spinner is visible.
 */
using UnityEngine;
using TMPro;

public partial class ScoreUI : MonoBehaviour, IScoreboardHandler
{
    [Header("Scroll")]
    /// <summary>
    /// scroll frame containers, 0 for landscape and 1 for portrait orientation
    /// </summary>
    public GameObject[] scrollFrame;
    /// <summary>
    /// array of individual up scroll buttons to update the state of every time
    /// refreshing the global scoreboard
    /// </summary>
    public ButtonUI[] scrollUp;
    /// <summary>
    /// array of individual down scroll buttons to update the state of every time
    /// refreshing the global scoreboard
    /// </summary>
    public ButtonUI[] scrollDown;

    [Header("Rows")]
    /// <summary>
    /// global scoreboard only: container that helds the loading screen while it fetches
    /// scores from the network
    /// </summary>
    public GameObject loadingSpinner;
    /// <summary>
    /// global scoreboard only: container that will show network loading failure instead of the
    /// scores list if there was an issue
    /// </summary>
    public GameObject loadingFailed;
    /// <summary>
    /// prefab to instance for each score row
    /// </summary>
    public GameObject rowPrefab;
    /// <summary>
    /// container holding the rows
    /// </summary>
    public Transform rowRoot;
    /// <summary>
    /// header text above the scores rows to display the scoreboard name
    /// </summary>
    public TextMeshProUGUI rowTitle;
    /// <summary>
    /// number of rows to show in the scoreboard, those that are blank will show placeholder icons
    /// </summary>
    public int rowCount;
    /// <summary>
    /// height for positioning rows on the screen
    /// </summary>
    public float rowHeight;

    [Header("Colors")]
    /// <summary>
    /// background color for odd rows
    /// </summary>
    public Color rowOdd;
    /// <summary>
    /// background color for even rows
    /// </summary>
    public Color rowEven;
    /// <summary>
    /// color for all the score text on both current player rows
    /// </summary>
    public Color rowCurrent;
    /// <summary>
    /// color for all the score text on scores that rank highest
    /// </summary>
    public Color scoreTop;
    /// <summary>
    /// color for all the score text on this player's score
    /// </summary>
    public Color scoreCurrent;
    /// <summary>
    /// color for all the score text on other scores
    /// </summary>
    public Color scoreNormal;
    /// <summary>
    /// color for placeholder scores on blank rows
    /// </summary>
    public Color scoreEmpty;

    // array of created row instances
    private ScoreRowUI[] _scoreRows;
    // local settings singleton
    private Settings _settings;
    // local stats singleton for fetching local highscores
    private Stats _stats;
    // coroutine reference for global scores fetching
    private Coroutine _coroutine;
    // the leaderboard being accessed on the shared scoreboard
    private string _globalMode;
    // the current page index of scores being fetched on the shared scoreboard
    private int _globalPage;
    // whether the currently displayed shared score page is the last
    private bool _globalLast;
    // during the gap between starting a post and secretly checking the server's score stats to update high score
    // if a fetch request gets back first, store it here to show after the post finishes
    private HighScore[] _initialScores;
    // page number of initial scores during this gap as well
    private int _initialPage;
    // if the post request fails, after it does a second fetch in the background, showing this panel will show the invalid
    // load screen to reflect the connection issue instead of only seeing the updated scores if the fetch request worked
    private bool _initialFailure;
    // normal text style for ui icon and word fields
    private FontStyles _normalStyle;
    // bold text style for ui icon and word fields
    private FontStyles _boldStyle;
    // whether the set if scoreboard panels should be configured for wide landscape or thin portrait
    private bool _vertical;

    /// <summary>
    /// Stores the orientation and moves a visible scroll frame to the matching slot. If the
    /// landscape frame (index 0) was showing when switching to portrait, the portrait frame is
    /// shown instead, and the reverse. A hidden frame stays hidden. With fewer than two frames,
    /// only the flag is stored.
    /// </summary>
    public void UpdateOrientation(bool vertical)
    {
        _vertical = vertical;
        if (scrollFrame.Length < 2)
            return;
        if (vertical)
        {
            if (scrollFrame[0].activeSelf)
            {
                scrollFrame[1].SetActive(true);
            }
            scrollFrame[0].SetActive(false);
        }
        else
        {
            if (scrollFrame[1].activeSelf)
            {
                scrollFrame[0].SetActive(true);
            }
            scrollFrame[1].SetActive(false);
        }
    }

    /// <summary>
    /// stop any scores from fetching and keep track of the coroutine posting a score
    /// </summary>
    /// <param name="coroutine">coroutine reference of the score post</param>
    public void PostScore(Coroutine coroutine)
    {
        // Stopping the running fetch keeps its result from arriving during the post. From here on
        // _coroutine refers to the post itself.
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _coroutine = coroutine;
        _initialScores = null;
        // Null scores and page -1 mark that no post result has arrived yet.
        _initialPage = -1;
        _initialFailure = false;
    }

    /// <summary>
    /// common function to page back on the global scoreboard by a page of scores
    /// </summary>
    public void ButtonScrollGlobalUp()
    {
        ScrollGlobalUp();
    }

    /// <summary>
    /// common function to page forward on the global scoreboard by a page of scores
    /// </summary>
    public void ButtonScrollGlobalDown()
    {
        ScrollGlobalDown();
    }

    /// <summary>
    /// page back one page on the global scoreboard
    /// </summary>
    /// <returns>whether the scoreboard performed any backwards paging or not</returns>
    public bool ScrollGlobalUp()
    {
        // Page 0 is the first page. Returning false tells the caller nothing happened, and the
        // buttons keep their state.
        if (_globalPage == 0)
            return false;
        // All scroll buttons are disabled before the request, so another press cannot page while
        // this one loads.
        for(int i = 0; i < scrollUp.Length; ++i)
        {
            scrollUp[i].SetDisabled(true);
        }
        for (int i = 0; i < scrollDown.Length; ++i)
        {
            scrollDown[i].SetDisabled(true);
        }
        // The pre-decrement updates the stored page before the request: from page 2 this asks for
        // page 1.
        FillScoresGlobal(_globalMode, GlobalScorePosition.Explicit, --_globalPage);
        return true;
    }

    /// <summary>
    /// page forward one page on the global scoreboard
    /// </summary>
    /// <returns>whether the scoreboard performed any forward paging or not</returns>
    public bool ScrollGlobalDown()
    {
        // _globalLast is true when the page on screen is the final one, so there is nothing
        // further to fetch.
        if (_globalLast == true)
            return false;
        for (int i = 0; i < scrollUp.Length; ++i)
        {
            scrollUp[i].SetDisabled(true);
        }
        for (int i = 0; i < scrollDown.Length; ++i)
        {
            scrollDown[i].SetDisabled(true);
        }
        FillScoresGlobal(_globalMode, GlobalScorePosition.Explicit, ++_globalPage);
        return true;
    }

    /// <summary>
    /// when switching between leaderboards, page back to the home frame
    /// </summary>
    public void ScrollHome()
    {
        for (int i = 0; i < scrollUp.Length; ++i)
        {
            scrollUp[i].SetDisabled(true);
        }
        for (int i = 0; i < scrollDown.Length; ++i)
        {
            scrollDown[i].SetDisabled(true);
        }
        // Requests the home position with page 0. _globalPage itself is not reset here.
        FillScoresGlobal(_globalMode, GlobalScorePosition.Home, 0);
    }

    /// <summary>
    /// interface function for when the initial post fails
    /// </summary>
    public void ScoreboardPostFail()
    {
        // The failure is remembered for a later showing, and clearing _coroutine marks the post as
        // finished.
        _initialFailure = true;
        _coroutine = null;
        // A visible spinner means the panel is waiting on this result, so the failure is shown
        // now. Otherwise it only stays recorded.
        if (loadingSpinner.activeInHierarchy)
            ScoreboardLoadFail();
    }

    /// <summary>
    /// interface function for when the initial post succeeds, to update local scores based on a new request
    /// </summary>
    public void ScoreboardPostSuccess(string mode, HighScore[] scores, int page)
    {
        // The post's scores and page are stored for a later showing. If the spinner is visible
        // they are requested now through the Initial position, with 0 passed as the page argument.
        _initialScores = scores;
        _initialPage = page;
        _coroutine = null;
        if (loadingSpinner.activeInHierarchy)
            FillScoresGlobal(mode, GlobalScorePosition.Initial, 0);
    }

    /// <summary>
    /// interface for showing the scores fetched
    /// </summary>
    public void ScoreboardLoadSuccess(HighScore[] scores, int page)
    {
        // Fetched pages never highlight a row (-1) and pass false where FillScoresLocal passes
        // true.
        SetHighScores(scores, -1, page, false);
    }

    /// <summary>
    /// show and fill rows with local scores for a leaderboard
    /// </summary>
    /// <param name="mode">the game mode whose locally stored scores are shown</param>
    /// <param name="highlight">the score to highlight if any</param>
    public void FillScoresLocal(string mode, int highlight = -1)
    {
        // Local scores have no paging, so every scroll frame is hidden and page 0 is used. A
        // highlight of -1 means no row is highlighted.
        for (int i = 0; i < scrollFrame.Length; ++i)
        {
            scrollFrame[i].SetActive(false);
        }
        SetHighScores(_stats.ScoresForMode(mode).scores, highlight, 0, true);
    }

    // remove all the data off of the rows
    void ClearScores()
    {
        // Rows are built on first use, so clearing works even before any scores were shown.
        ConstructRows();
        for (int i = 0; i < _scoreRows.Length; ++i)
        {
            // Row 0 is the top row, so backgrounds alternate starting with rowEven.
            if (i % 2 == 0)
            {
                _scoreRows[i].background.color = rowEven;
            }
            else
            {
                _scoreRows[i].background.color = rowOdd;
            }
            _scoreRows[i].ClearScore(scoreEmpty, _normalStyle);
        }
    }

    // instatiate new rows if any are missing
    void ConstructRows()
    {
        // Rows are built only once; changing rowCount afterwards has no effect because the
        // existing array is reused.
        if (_scoreRows != null)
            return;
        Vector2 position = Vector2.zero;
        _scoreRows = new ScoreRowUI[rowCount];
        for (int i = 0; i < rowCount; ++i)
        {
            // SetParent keeps the instance's world transform, so the offsets, position and scale
            // below place it inside rowRoot.
            GameObject instance = Instantiate(rowPrefab);
            instance.transform.SetParent(rowRoot);
            _scoreRows[i] = instance.GetComponent<ScoreRowUI>();
            if (i % 2 == 0)
            {
                _scoreRows[i].background.color = rowEven;
            }
            else
            {
                _scoreRows[i].background.color = rowOdd;
            }
            // Rows stack downward from the top: with rowHeight 40, row 3 sits at y = -120.
            position.y = (-rowHeight * i);
            // The rect spans its anchors and is extended upward by rowHeight before the anchored
            // position moves it.
            _scoreRows[i].rectTransform.offsetMin = Vector2.zero;
            _scoreRows[i].rectTransform.offsetMax = new Vector2(0.0f, rowHeight);
            _scoreRows[i].rectTransform.anchoredPosition = position;
            // Scale is reset to 1 because keeping world scale under a scaled parent would leave a
            // different local scale.
            _scoreRows[i].rectTransform.localScale = Vector3.one;
        }
    }

    private void Awake()
    {
        _coroutine = null;
        _settings = Settings.Instance;
        _stats = Stats.Instance;
        // Both styles include SmallCaps; the bold style adds Bold on top.
        _normalStyle = FontStyles.SmallCaps;
        _boldStyle = FontStyles.Bold | FontStyles.SmallCaps;
        _vertical = false;
    }
}
