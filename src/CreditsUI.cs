/*
 * Shows one of three credit pages (team, testers and update notes) at a time, chosen by tab
 * buttons or paging. SetPage plays a click, syncs the tabs, activates only the matching page and
 * refreshes the notes when page 2 opens. Navigate scrolls the notes only while that page is shown.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class CreditsUI : PageUI
{
    [Header("Components")]
    public GameObject[] pages;
    public UpdatesUI updates;

    AudioSource _source;

    Settings _settings;

    int _page;

    public void ButtonTeam()
    {
        SetPage(0, false);
    }

    public void ButtonTesters()
    {
        SetPage(1, false);
    }

    public void ButtonUpdates()
    {
        SetPage(2, false);
    }

    public override bool SetPage(int page, bool navigation)
    {
        if (_settings.Sound == SoundLevel.Full)
            _source.Play();

        tabs.SetPage(page, navigation);

        for (int i = 0; i < pages.Length; i++)
            pages[i].SetActive(i == page);
        
        if (page == 2 && updates != null)
            updates.UpdateNotes();

        _page = page;

        return true;
    }

    public override void UpdatePage(int amount, bool navigation)
    {
        int next_page = _page + amount;
        // The index wraps: from page 2 an amount of +1 gives 3, which becomes 0, and from page 0
        // an amount of -1 becomes 2.
        if (next_page < 0)
            next_page = 2;
        else if (next_page > 2)
            next_page = 0;

        SetPage(next_page, navigation);
    }

    public override bool Navigate(Vector2 direction)
    {
        if (_page == 2 && updates != null)
            updates.ScrollContents(direction.y);
        
        return true;
    }

    public override void Submit() {}
    public override void SecondaryAction() {}
    public override void TertiaryAction() {}
    public override bool RootNavigation() => false;

    public override bool UpdateOrientation(bool vertical) => false;

    void Awake()
    {
        _source = GetComponent<AudioSource>();

        _settings = Settings.Instance;

        _page = 0;
    }
}
