/*
 * The engine's part of the scenes: builds the menu, Game and Tutorial scenes as the editor's scene
 * files hold them, GameObjects with the game's components and their inspector values. Art and sound
 * are blank placeholders. Engine.SceneBuilder points here, so SceneManager.LoadScene builds the
 * scene it names.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    // Builds the named scene: "menu", "Game" or "Tutorial".
    public static void Build(string name)
    {
        var camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        new GameObject("EventSystem", typeof(EventSystem));
        GameObject canvas = Ui(null, "Canvas");
        canvas.AddComponent<Canvas>();

        WorldType type = name == "menu" ? WorldType.Menu : name == "Tutorial" ? WorldType.Tutorial : WorldType.Regular;
        World world = BuildWorld(type, canvas.transform);
        if (type == WorldType.Menu)
        {
            world.mainMenuUI = BuildMenu(world, canvas.transform);
        }
        else
        {
            world.gameUI = BuildGameUI(world, canvas.transform);
            if (type == WorldType.Tutorial)
                world.tutorial = BuildTutorial(world, canvas.transform);
        }
    }

    // A UI object with a RectTransform under the parent.
    public static GameObject Ui(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    // A plain object under the parent.
    public static GameObject Obj(Transform parent, string name)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(Transform parent, string name) where T : Component
    {
        return Ui(parent, name).AddComponent<T>();
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text = "")
    {
        TextMeshProUGUI label = Add<TextMeshProUGUI>(parent, name);
        label.text = text;
        return label;
    }

    public static Image Img(Transform parent, string name)
    {
        return Add<Image>(parent, name);
    }

    // A menu button: Image, Button whose onClick runs the handler, and its ButtonUI with a label.
    public static ButtonUI Button(Transform parent, string name, UnityAction onClick, string label = null)
    {
        GameObject go = Ui(parent, name);
        Image image = go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (onClick != null)
            button.onClick.AddListener(onClick);
        ButtonUI ui = go.AddComponent<ButtonUI>();
        ui.button = button;
        ui.image = image;
        ui.colorNormal = Color.white;
        ui.colorDisabled = new Color(0.5f, 0.5f, 0.5f, 1f);
        ui.animationAngles = new float[] { 0f, 5f, -5f, 0f };
        ui.animationTime = 0.2f;
        ui.showPrompt = ButtonUIPrompt.Never;
        Text(go.transform, "Label", label ?? name);
        return ui;
    }

    public static Toggle Toggle(Transform parent, string name, UnityAction onChange)
    {
        Toggle toggle = Add<Toggle>(parent, name);
        if (onChange != null)
            toggle.onValueChanged.AddListener(value => onChange());
        return toggle;
    }

    public static TMP_Dropdown Dropdown(Transform parent, string name, UnityAction onChange)
    {
        TMP_Dropdown dropdown = Add<TMP_Dropdown>(parent, name);
        if (onChange != null)
            dropdown.onValueChanged.AddListener(value => onChange());
        return dropdown;
    }

    public static TMP_InputField Input(Transform parent, string name, UnityAction onEndEdit, UnityAction onChange = null)
    {
        TMP_InputField field = Add<TMP_InputField>(parent, name);
        field.textComponent = Text(field.transform, "Text");
        if (onEndEdit != null)
            field.onEndEdit.AddListener(value => onEndEdit());
        if (onChange != null)
            field.onValueChanged.AddListener(value => onChange());
        return field;
    }

    // Lays the parent's children out one step apart, so that moves between controls find their
    // neighbours as in the editor's layout.
    public static void Stack(Transform parent, float dx, float dy)
    {
        for (int i = 0; i < parent.childCount; i++)
            parent.GetChild(i).localPosition = new Vector3(dx * i, dy * i, 0f);
    }

    public static PulseFrame[] Pulse()
    {
        return new PulseFrame[] { new PulseFrame { scale = 1.2f, time = 0.1f }, new PulseFrame { scale = 1f, time = 0.1f } };
    }

    public static T[] Many<T>(int count, Func<int, T> make)
    {
        var items = new T[count];
        for (int i = 0; i < count; i++)
            items[i] = make(i);
        return items;
    }
}
