/*
 * Abstract base for tabbed menu pages: subclasses render pages through SetPage, handle the shared
 * navigation and action inputs, and drive the tabs bar.
 */
using UnityEngine;

public abstract class PageUI : MonoBehaviour {
    [Header("Page")]
    public TabUI tabs;

    public abstract bool SetPage(int page, bool navigation);
    public abstract void UpdatePage(int amount, bool navigation);
    public abstract bool Navigate(Vector2 direction);
    public abstract void Submit();
    public abstract void SecondaryAction();
    public abstract void TertiaryAction();
    public abstract bool RootNavigation();
    public abstract bool UpdateOrientation(bool vertical);
}
