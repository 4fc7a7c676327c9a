// The console player's commands: does the game engine's part of handing the player's taps and typing
// to the scripts, running the frames, and showing what the screen shows (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        public const float SecondsAfterEachCommand = 2f;
        private readonly TextWriter _out;

        public Commands(TextWriter output) { _out = output; }

        /// <summary>Runs game time: one engine step a frame.</summary>
        public static void Frames(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / Engine.FrameTime); i++) Engine.Step();
        }

        /// <summary>Runs one command line, then, for a command that acts on the scene, 2 s of game time. False when the line is quit.</summary>
        public bool Run(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            string rest(int from) => string.Join(" ", words.Skip(from));
            try
            {
                switch (words[0])
                {
                    case "quit": return false;
                    case "show": _out.Write(Show()); return true;
                    case "wait": Frames(float.Parse(words[1], CultureInfo.InvariantCulture)); return true;
                    case "click": Click(Find(rest(1))); break;
                    case "type": Type(Find(words[1]), rest(2)); break;
                    case "cell": Tap(Cell(int.Parse(words[1]), int.Parse(words[2]))); break;
                    case "drag": Drag(int.Parse(words[1]), int.Parse(words[2]), words[3]); break;
                    case "swipe": Swipe(words[1] == "left" ? -1 : 1); break;
                    case "scroll": Scroll(false); break;
                    case "pull": Scroll(true); break;
                    case "pause": Pause(true); break;
                    case "resume": Pause(false); break;
                    case "call": Call(Find(words[1]), words[2], words.Length > 3 ? rest(3) : null); break;
                    default: _out.WriteLine("unknown command: " + words[0]); return true;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                _out.WriteLine(e.Message);
            }
            Frames(SecondsAfterEachCommand);
            return true;
        }

        #region Finding
        static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        /// <summary>An active object by its name, or by the end of its '/' path when the name is not unique.</summary>
        public static GameObject Find(string path)
        {
            var found = Engine.Objects.Where(g => g.activeInHierarchy && ("/" + PathOf(g)).EndsWith("/" + path.Trim('/'))).ToList();
            if (found.Count == 1) return found[0];
            if (found.Count == 0) throw new ArgumentException("nothing active is named " + path);
            throw new ArgumentException(path + " is not unique: " + string.Join(", ", found.Select(PathOf)));
        }
        #endregion

        #region Input
        /// <summary>A UI object slid above the screen's top edge; a list's content scrolls past it and stays in sight.</summary>
        static bool OutOfSight(Transform t) => t is RectTransform rect && rect.anchoredPosition.y >= Scene.OffScreen
            && !(t.parent != null && t.parent.gameObject.GetComponent<ScrollRect>() != null);

        /// <summary>What the engine's UI would not let a tap reach: a button under an open message box's block panel, or out of sight.</summary>
        static void EnsureReachable(GameObject go)
        {
            var box = Engine.Objects.Select(g => g.GetComponent<MessageBoxController>()).FirstOrDefault(m => m != null && m.blockPanel != null && m.blockPanel.activeInHierarchy);
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (box != null && t == box.transform) return;
                if (OutOfSight(t)) throw new ArgumentException(go.name + " is out of sight");
            }
            if (box != null && go.transform is RectTransform) throw new ArgumentException("the message box is in the way of " + go.name);
        }

        static void Click(GameObject go)
        {
            EnsureReachable(go);
            var button = go.GetComponent<Button>();
            var toggle = go.GetComponent<Toggle>();
            if (button != null)
            {
                if (!button.interactable || !button.enabled) throw new ArgumentException(go.name + " can't be pressed now");
                button.onClick.Invoke();
            }
            else if (toggle != null) toggle.isOn = !toggle.isOn;
            else
            {
                go.SendMessage("OnMouseDown");
                go.SendMessage("OnMouseUp");
            }
        }

        static void Type(GameObject go, string text)
        {
            var field = go.GetComponent<InputField>();
            if (field != null) { field.text = text; field.onEndEdit.Invoke(text); }
            else if (go.GetComponent<Text>() != null) go.GetComponent<Text>().text = text;
            else throw new ArgumentException(go.name + " takes no text");
        }

        /// <summary>The screen point of a board cell, row and column from 1, row 1 at the bottom, as PlaceBox places boxes.</summary>
        public static Vector3 Cell(int row, int column)
        {
            var g = GameHelper.Singleton;
            float x = g.LeftLowerCorner.x + g.GridStartX + g.CellWidth / 2 + (column - 1) * g.CellWidth;
            float y = g.LeftLowerCorner.y + g.CellWidth * 2 + (row - 1) * g.CellWidth + g.CellSpacing + g.HeightOffset / 2;
            return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
        }

        static GameObject Under(Vector3 screenPoint) => Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(screenPoint)).collider?.gameObject;

        static void Touch(TouchPhase phase, Vector3 at)
        {
            Input.mousePosition = at;
            Input.touches = new[] { new UnityEngine.Touch { phase = phase, position = at } };
            Engine.Step();
        }

        /// <summary>A finger down, along the points, and up, a frame each; the object under it first gets OnMouseDown and OnMouseUp.</summary>
        static void Gesture(params Vector3[] points)
        {
            var hit = Under(points[0]);
            Input.mousePosition = points[0];
            Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Began, position = points[0] } };
            hit?.SendMessage("OnMouseDown");
            Engine.Step();
            foreach (var p in points.Skip(1)) Touch(TouchPhase.Moved, p);
            Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Ended, position = points.Last() } };
            if (hit != null) hit.SendMessage("OnMouseUp");
            Engine.Step();
            Input.touches = new UnityEngine.Touch[0];
        }

        static void Tap(Vector3 at) => Gesture(at);

        static void Drag(int row, int column, string direction)
        {
            var to = direction switch
            {
                "left" => (row, column - 1), "right" => (row, column + 1), "up" => (row + 1, column), "down" => (row - 1, column),
                _ => throw new ArgumentException("drag goes left, right, up or down")
            };
            // The finger ends a little past the neighbour's centre, as a finger does: a full cell's drag, and off its pivot.
            Vector3 from = Cell(row, column), end = Cell(to.Item1, to.Item2);
            Gesture(from, Vector3.Lerp(from, end, 0.5f), from + (end - from) * 1.2f);
        }

        /// <summary>Across the editor's toolbar (the middle of GameCreateController's _toolBarRect), by most of the screen's width.</summary>
        static void Swipe(int sign)
        {
            var g = GameHelper.Singleton;
            Vector3 start = Camera.main.WorldToScreenPoint(new Vector3(0, g.LeftLowerCorner.y + g.HeightOffset / 2 + g.CellWidth / 2, 0));
            start.x = Screen.width / 2f - sign * Screen.width * 0.35f;
            Gesture(start, start + new Vector3(sign * Screen.width * 0.35f, 0, 0), start + new Vector3(sign * Screen.width * 0.7f, 0, 0));
        }

        /// <summary>The active list scrolled to its end, or pulled down past its top and let go.</summary>
        static void Scroll(bool pull)
        {
            var list = Engine.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<ScrollRect>()).FirstOrDefault(s => s != null && s.enabled)
                ?? throw new ArgumentException("no list is showing");
            var content = (RectTransform)list.transform.GetChild(0);
            if (pull)
            {
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, -700);
                foreach (var handler in list.GetComponents<IEndDragHandler>()) handler.OnEndDrag(new PointerEventData());
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
            }
            else
            {
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, content.sizeDelta.y);
                list.normalizedPosition = new Vector2(0, 0);
            }
        }

        static void Pause(bool paused)
        {
            foreach (var go in Engine.Objects.Where(g => g.activeInHierarchy)) go.SendMessage("OnApplicationPause", paused);
        }

        /// <summary>A message to one script of the object, as the engine sends one.</summary>
        static void Call(GameObject go, string target, string argument)
        {
            string[] parts = target.Split('.');
            var component = go.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == parts[0])
                ?? throw new ArgumentException(go.name + " has no " + parts[0]);
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == (argument == null ? 0 : 1))
                ?? throw new ArgumentException(parts[0] + " has no " + parts[1]);
            object[] args = argument == null ? null : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            Engine.Invoke(method, component, args);
        }
        #endregion

        #region Show
        static readonly Dictionary<BoxTypeEnum, char> Letters = new Dictionary<BoxTypeEnum, char>
        {
            [BoxTypeEnum.Grid] = '.', [BoxTypeEnum.Green] = 'G', [BoxTypeEnum.Red] = 'R', [BoxTypeEnum.Yellow] = 'Y', [BoxTypeEnum.Blue] = 'B',
            [BoxTypeEnum.Purple] = 'P', [BoxTypeEnum.Asteroid] = 'A', [BoxTypeEnum.Teleportation] = 'T', [BoxTypeEnum.Magnet] = 'M',
            [BoxTypeEnum.Police] = 'L', [BoxTypeEnum.Drone] = 'D', [BoxTypeEnum.Bomb] = 'X', [BoxTypeEnum.Clone] = 'C', [BoxTypeEnum.Incubator] = 'I',
        };

        /// <summary>What the screen shows: the active objects' texts, fields, buttons and pictures, and the board.</summary>
        public static string Show()
        {
            var text = new StringBuilder();
            foreach (var root in Engine.Objects.Where(g => g.transform.parent == null && g.activeInHierarchy)) Describe(root, 0, text);
            foreach (var game in Engine.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<GameBaseController>()).Where(c => c != null))
                text.Append(Board(game));
            return text.ToString();
        }

        static void Describe(GameObject go, int depth, StringBuilder text)
        {
            var parts = new List<string>();
            var field = go.GetComponent<InputField>();
            if (field != null) parts.Add("[" + field.text + "]" + (field.interactable ? "" : " (locked)"));
            var label = go.GetComponent<Text>();
            bool inField = go.transform.parent != null && go.transform.parent.gameObject.GetComponent<InputField>() != null;
            if (label != null && label.enabled && !inField && label.text.Length > 0) parts.Add("\"" + label.text + "\"");
            var button = go.GetComponent<Button>();
            if (button != null) parts.Add(button.interactable ? "(button)" : "(button, can't be pressed)");
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) parts.Add(toggle.isOn ? "(on)" : "(off)");
            var image = go.GetComponent<Image>();
            if (image != null && image.sprite != null && image.enabled) parts.Add("<" + image.sprite.name + ">");
            var sprite = go.GetComponent<SpriteRenderer>();
            if (sprite != null && sprite.sprite != null && go.GetComponent<BoxController>() == null) parts.Add("<" + sprite.sprite.name + ">");
            if (OutOfSight(go.transform)) return;
            // On a game screen: what is out of the camera's view, and the board's boxes and cells, which the board below shows.
            var box = go.GetComponent<BoxController>();
            var at = Camera.main.WorldToScreenPoint(go.transform.position);
            bool inGame = go.transform.parent?.gameObject.GetComponent<GameBaseController>() != null;
            if (inGame && (at.x < 0 || at.x > Screen.width || at.y < 0 || at.y > Screen.height
                || box != null && (box.isGameBox || box.Type == BoxTypeEnum.Grid))) return;
            // A tool of the editor's toolbar or of a game's buttons: locked, or picked (drawn at full size).
            if (box != null && box.isLocked) parts.Add("(locked)");
            if (inGame && (box != null || go.GetComponent<ButtonController>() != null) && go.transform.localScale.x > GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling * 1.01f) parts.Add("(picked)");
            bool screen = go.transform.parent != null && go.transform.parent.parent == null && go.transform.parent.gameObject.GetComponent<Canvas>() != null
                || go.GetComponent<GameBaseController>() != null;
            var inside = new StringBuilder();
            if (box == null)
                foreach (Transform child in go.transform)
                    if (child.gameObject.activeSelf) Describe(child.gameObject, depth + 1, inside);
            // An object is named when it shows something, holds something that does, is a screen or a tool.
            if (parts.Count > 0 || screen || box != null || (inside.Length > 0 && depth > 0))
                text.Append(new string(' ', depth * 2)).Append(go.name).Append(parts.Count > 0 ? ": " + string.Join(" ", parts) : "").Append('\n');
            text.Append(inside);
        }

        static string Board(GameBaseController game)
        {
            var table = (BoxTable)typeof(GameBaseController).GetField("_gameBoxTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
            var teleporters = ((List<GameObject>)typeof(GameBaseController).GetField("_teleportationBoxes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game))
                .Select(t => t.GetComponent<BoxController>()).ToList();
            var text = new StringBuilder("board:\n");
            for (int row = GameHelper.Singleton.Rows - 1; row >= 0; row--)
            {
                text.Append("  ");
                for (int column = 0; column < GameHelper.Singleton.Columns; column++)
                {
                    var box = table[row][column];
                    text.Append(box != null ? Letters[box.GetComponent<BoxController>().Type] : teleporters.Any(t => t.Row == row && t.Column == column) ? 'T' : '.');
                }
                text.Append('\n');
            }
            // A box's hint: its arrow child that shows (a lesson's box to move and the way to move it)
            foreach (var box in table.SelectMany(r => r).Where(b => b != null).Select(b => b.GetComponent<BoxController>()))
                foreach (Transform arrow in box.transform)
                    if (arrow.name.StartsWith("arrow_") && arrow.gameObject.activeSelf)
                        text.Append($"hint: {Letters[box.Type]} {box.Row + 1} {box.Column + 1} {arrow.name.Substring(6)}\n");
            var moves = game.transform.Find("Moves")?.GetComponent<MovesController>();
            if (moves != null && moves.mainText != null) text.Append("moves: ").Append(moves.mainText.text).Append('\n');
            return text.ToString();
        }
        #endregion
    }
}
