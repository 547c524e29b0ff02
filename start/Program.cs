/*
 * The start program: the engine's part of a run. It builds the menu scene, runs the frame loop and
 * plays the game by typed commands on standard input, one a line (see README.md):
 *   press NAME          press the button or toggle on the object named NAME
 *   type NAME TEXT      type TEXT into the input field NAME and end the edit
 *   choose NAME N       pick option N (from 0) of the dropdown NAME
 *   action NAME [DIR]   trigger an input action: navigate up|down|left|right, submit, back, pause,
 *                       pageleft, pageright, secondary, tertiary, sound, music
 *   fire SECONDS        draw the slingshot for SECONDS and let go
 *   wait SECONDS        let SECONDS of frames pass
 *   screen              print the scene, the selection and every visible text and control
 *   quit                close the game
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    public const float FrameTime = 1f / 30f;

    public static void Main(string[] args)
    {
        Start();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            string output = Run(line);
            if (output.Length > 0)
                Console.WriteLine(output);
        }
        Engine.Quit();
    }

    // Builds the first scene, as the player opening the game does.
    public static void Start()
    {
        Engine.SceneBuilder = Scenes.Build;
        Engine.LoadScene("menu");
        Engine.Frame(FrameTime);
    }

    // Runs one typed command and the frame that follows it, and gives what it prints.
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        string output = "ok";
        switch (words[0])
        {
            case "press":
                output = Press(Arg(words, 1));
                break;
            case "type":
                output = Type(Arg(words, 1), Arg(words, 2));
                break;
            case "choose":
                output = Choose(Arg(words, 1), int.Parse(Arg(words, 2)));
                break;
            case "action":
                output = Action(Arg(words, 1), Arg(words, 2));
                break;
            case "fire":
                output = Fire(Seconds(words));
                break;
            case "wait":
                Engine.Advance(Seconds(words), FrameTime);
                break;
            case "screen":
                return Screen();
            case "quit":
                Application.Quit();
                return "bye";
            default:
                return "unknown command: " + words[0];
        }
        Engine.Frame(FrameTime);
        return output;
    }

    private static string Arg(string[] words, int index) => index < words.Length ? words[index] : "";

    private static float Seconds(string[] words) => float.Parse(Arg(words, 1), CultureInfo.InvariantCulture);

    // The last active object of that name: modals and screens are built after what they cover.
    private static GameObject Find(string name)
    {
        GameObject found = null;
        foreach (GameObject go in Engine.AllObjects)
            if (go.name == name && go.activeInHierarchy)
                found = go;
        return found;
    }

    private static T FindComponent<T>() where T : Component
    {
        foreach (GameObject go in Engine.AllObjects)
            if (go.activeInHierarchy && go.TryGetComponent(out T component))
                return component;
        return null;
    }

    private static string Press(string name)
    {
        GameObject go = Find(name);
        if (go == null || !go.TryGetComponent(out Selectable selectable))
            return "no control named " + name;
        if (!selectable.IsInteractable())
            return name + " is disabled";
        ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        return "ok";
    }

    private static string Type(string name, string text)
    {
        GameObject go = Find(name);
        if (go == null || !go.TryGetComponent(out TMP_InputField field))
            return "no field named " + name;
        EventSystem.current.SetSelectedGameObject(go);
        field.text = text;
        field.DeactivateInputField();
        return "ok";
    }

    private static string Choose(string name, int option)
    {
        GameObject go = Find(name);
        if (go == null || !go.TryGetComponent(out TMP_Dropdown dropdown))
            return "no dropdown named " + name;
        if (option < 0 || option >= dropdown.options.Count)
            return name + " has options 0 to " + (dropdown.options.Count - 1);
        dropdown.value = option;
        return "ok";
    }

    // Input actions reach World, as the player input component sends them, then the UI input
    // module moves or submits the selection.
    private static string Action(string name, string direction)
    {
        World world = FindComponent<World>();
        if (world == null)
            return "no world";
        var performed = new InputAction.CallbackContext(InputActionPhase.Performed, null);
        switch (name)
        {
            case "navigate":
                (Vector2 move, MoveDirection moveDir) = direction switch
                {
                    "up" => (Vector2.up, MoveDirection.Up),
                    "down" => (Vector2.down, MoveDirection.Down),
                    "left" => (Vector2.left, MoveDirection.Left),
                    "right" => (Vector2.right, MoveDirection.Right),
                    _ => (Vector2.zero, MoveDirection.None)
                };
                if (move == Vector2.zero)
                    return "navigate takes up, down, left or right";
                world.OnNavigateAction(new InputAction.CallbackContext(InputActionPhase.Performed, move));
                var axis = new AxisEventData(EventSystem.current) { moveVector = move, moveDir = moveDir };
                Selected(target => ExecuteEvents.Execute(target, axis, ExecuteEvents.moveHandler));
                break;
            case "submit":
                world.OnSubmitAction(performed);
                Selected(target => ExecuteEvents.Execute(target, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler));
                break;
            case "back":
            case "pause":
                world.OnBackAction(performed);
                break;
            case "pageleft":
                world.OnPageLeftAction(performed);
                break;
            case "pageright":
                world.OnPageRightAction(performed);
                break;
            case "secondary":
                world.OnMenuSecondary(performed);
                break;
            case "tertiary":
                world.OnMenuTertiary(performed);
                break;
            case "sound":
                world.OnSoundAction(performed);
                break;
            case "music":
                world.OnMusicAction(performed);
                break;
            default:
                return "unknown action: " + name;
        }
        return "ok";
    }

    private static void Selected(Action<GameObject> send)
    {
        GameObject selected = EventSystem.current?.currentSelectedGameObject;
        if (selected != null && selected.activeInHierarchy)
            send(selected);
    }

    private static string Fire(float seconds)
    {
        Slingshot slingshot = FindComponent<Slingshot>();
        if (slingshot == null)
            return "no slingshot";
        slingshot.inputAction.SetPhase(InputActionPhase.Started);
        Engine.Advance(seconds, FrameTime);
        slingshot.inputAction.SetPhase(InputActionPhase.Waiting);
        return "fired";
    }

    // The scene, the selection, then each active object's texts and controls in hierarchy order.
    public static string Screen()
    {
        var text = new StringBuilder();
        GameObject selected = EventSystem.current?.currentSelectedGameObject;
        text.Append("scene ").Append(Engine.CurrentScene);
        text.Append(", selected ").AppendLine(selected != null ? selected.name : "none");
        foreach (GameObject go in Engine.AllObjects.ToArray())
            if (go.transform.parent == null && go.activeInHierarchy)
                Describe(go.transform, 0, text);
        return text.ToString().TrimEnd();
    }

    private static void Describe(Transform transform, int depth, StringBuilder text)
    {
        GameObject go = transform.gameObject;
        string line = null;
        if (go.TryGetComponent(out TMP_InputField field))
            line = "[" + go.name + ": " + field.text + "]";
        else if (go.TryGetComponent(out TMP_Dropdown dropdown))
            line = "[" + go.name + ": " + (dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "") + "]";
        else if (go.TryGetComponent(out Toggle toggle))
            line = "[" + go.name + ": " + (toggle.isOn ? "on" : "off") + "]";
        else if (go.TryGetComponent(out Selectable selectable))
        {
            string caption = string.Join(" / ", go.GetComponentsInChildren<TMP_Text>()
                .Where(label => label.enabled && !string.IsNullOrEmpty(label.text)).Select(label => label.text.Replace("\n", " ")));
            line = "[" + go.name + (caption.Length > 0 && caption != go.name ? ": " + caption : "")
                + (selectable.IsInteractable() ? "]" : " disabled]");
        }
        else if (go.TryGetComponent(out TMP_Text label) && label.enabled && !string.IsNullOrEmpty(label.text))
            line = go.name + ": " + label.text.Replace("\n", " / ");
        if (line != null)
            text.Append(' ', depth * 2).AppendLine(line);
        if (go.TryGetComponent(out Selectable _))
            return;
        foreach (Transform child in transform)
            if (child.gameObject.activeInHierarchy)
                Describe(child, line != null ? depth + 1 : depth, text);
    }
}
