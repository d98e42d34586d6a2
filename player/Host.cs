// The host program's commands: what a person does with the game on a device, typed one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GameServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
    public static class Host
    {
        /// <summary>
        /// Printed by Main at start-up, after an unknown command, and as the message of the
        /// ArgumentException that Need throws, which Program's loop prints.
        /// </summary>
        public const string Help =
            "frames N | click PATH | drag FROM TO | type PATH TEXT | key KEY [up] | pause | resume | show [PATH] | quit   (a path is Root/Child/..., quote it if it has spaces; Name#N is the Nth of several alike)";

        /// <summary>The game server's stand-in that this run's client talks to.</summary>
        public static LocalGameServer Server { get; private set; }

        /// <summary>
        /// Starts the game server's stand-in on the port given (0: a free one) and points the client at
        /// it, points the engine at the shipped assets and a data folder, and loads the first scene.
        /// </summary>
        public static void Start(string dataPath, string assetsPath = null, int serverPort = 0)
        {
            // Stopping first means a second Start disposes the earlier server before a new one
            // replaces it.
            Stop();
            assetsPath = assetsPath ?? Path.Combine(AppContext.BaseDirectory, "Assets");
            // The data folder must exist before the server is given its players file inside it.
            Directory.CreateDirectory(dataPath);
            Server = new LocalGameServer(assetsPath, Path.Combine(dataPath, "server-players.json"));
            Server.Start(serverPort);
            // The server's address is published under the variable SQSettings names before the
            // engine is reset and the first scene loads, so the client started by that scene can
            // read it.
            Environment.SetEnvironmentVariable(SQSettings.SERVER_URL_VARIABLE, Server.BaseUrl);
            Engine.Reset();
            Engine.Configure(assetsPath, dataPath);
            Engine.LoadFirstScene();
        }

        /// <summary>Stops the game server's stand-in.</summary>
        public static void Stop()
        {
            if (Server != null) Server.Dispose();
            Server = null;
        }

        /// <summary>Runs one typed command; returns what it prints.</summary>
        public static string Execute(string line)
        {
            // A blank or all-space line splits into nothing and prints nothing.
            List<string> args = Split(line);
            if (args.Count == 0) return "";
            switch (args[0])
            {
                case "frames":
                    // "frames" alone runs one frame; "frames 10" runs ten.
                    Engine.RunFrames(args.Count > 1 ? int.Parse(args[1]) : 1);
                    return "";
                case "click":
                    return Click(Need(args, 1));
                case "drag":
                    return Drag(Need(args, 1), Need(args, 2));
                case "type":
                    // Everything after the path is joined with single spaces, so "type Box a  b"
                    // types "a b"; quote the text to keep its spacing.
                    return Type(Need(args, 1), string.Join(" ", args.Skip(2)));
                case "key":
                    KeyCode key;
                    // The match ignores case, so "key space" finds KeyCode.Space; Need throws
                    // before this if no key was given, so args[1] exists for the message.
                    if (!Enum.TryParse(Need(args, 1), true, out key)) return "no key " + args[1];
                    // The key is held down unless the third word is exactly "up".
                    Input.SetKey(key, args.Count < 3 || args[2] != "up");
                    return "";
                case "pause":
                case "resume":
                    // Both commands share one call: true pauses, false resumes.
                    Engine.Pause(args[0] == "pause");
                    return "";
                case "show":
                    // With a path only that object's subtree is listed; Find throws when nothing
                    // active is there.
                    return args.Count > 1 ? Show(Find(args[1])) : Show();
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    return "unknown command: " + args[0] + "\n" + Help;
            }
        }

        static string Need(List<string> args, int i)
        {
            // A missing argument throws with Help as its message; Program prints it and keeps
            // reading.
            if (i >= args.Count) throw new ArgumentException(Help);
            return args[i];
        }

        /// <summary>
        /// Whitespace separates arguments except between double quotes, which are dropped: click
        /// "Main Menu/Play" gives two arguments, and a"b c"d gives one, ab cd.
        /// </summary>
        static List<string> Split(string line)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                // A quote marks an argument as started, so "" yields an empty argument while plain
                // runs of spaces yield none.
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) args.Add(current.ToString());
                    current.Clear(); any = false;
                    continue;
                }
                current.Append(c); any = true;
            }
            if (any) args.Add(current.ToString());
            return args;
        }

        public static GameObject Find(string path)
        {
            // Slash paths get a leading slash so GameObject.Find walks them from a root; a bare
            // name matches an active object of that name anywhere.
            GameObject go = path.Contains("#") ? FindNth(path) : GameObject.Find(path.Contains("/") ? "/" + path.TrimStart('/') : path);
            if (go == null) throw new ArgumentException("no active object at " + path);
            return go;
        }

        /// <summary>
        /// A path whose parts may end in #N: the Nth (from 1) active object of that name there, for
        /// one of several alike (the tiles of a list).
        /// </summary>
        static GameObject FindNth(string path)
        {
            // The first level is the distinct roots of the objects FindObjectsOfType returns.
            IEnumerable<Transform> level = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root).Distinct();
            Transform found = null;
            foreach (string part in path.Trim('/').Split('/'))
            {
                int hash = part.LastIndexOf('#'), n;
                string name = part;
                // A part with no #, or with a non-number after its last #, is a whole name with n
                // = 1: "Tile#3" is the third active Tile, "A#b" the first "A#b".
                if (hash < 0 || !int.TryParse(part.Substring(hash + 1), out n)) n = 1;
                else name = part.Substring(0, hash);
                // n counts from 1 among active same-named objects at this level in hierarchy
                // order; Skip of a negative count skips nothing, so #0 acts like #1.
                found = level.Where(t => t.name == name && t.gameObject.activeInHierarchy).Skip(n - 1).FirstOrDefault();
                if (found == null) return null;
                // Enumerating a Transform gives its direct children, which become the next part's
                // level.
                level = found.Cast<Transform>();
            }
            return found == null ? null : found.gameObject;
        }

        static PointerEventData Pointer(GameObject press)
        {
            // The press and both raycasts name the object itself, so handlers that check what was
            // hit see it.
            return new PointerEventData(EventSystem.current)
            {
                pointerPress = press,
                pointerCurrentRaycast = new RaycastResult { gameObject = press },
                pointerPressRaycast = new RaycastResult { gameObject = press },
            };
        }

        /// <summary>
        /// Sends an event to the first object up from target that handles it, as Unity's event system
        /// does; a handler's exception is logged and the others still run.
        /// </summary>
        static bool Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            // Walks from the target up through its parents and stops at the first object with any
            // live handler, calling all of that object's handlers.
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                // Components that are not Behaviours always count; Behaviours count only when
                // active and enabled.
                T[] handlers = t.gameObject.GetComponents<T>().Where(h => !(h is Behaviour) || ((Behaviour)(object)h).isActiveAndEnabled).ToArray();
                if (handlers.Length == 0) continue;
                foreach (T h in handlers)
                {
                    // One handler's exception is logged so the rest on that object still run, and
                    // the object still counts as having handled the event.
                    try { call(h); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return true;
            }
            return false;
        }

        static string Click(string path)
        {
            GameObject go = Find(path);
            PointerEventData data = Pointer(go);
            // Down, up and click are each sent on their own walk up from the object; |= still
            // sends the later two after an earlier one is handled.
            bool any = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            any |= Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            any |= Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            return any ? "" : "nothing at " + path + " takes a click";
        }

        /// <summary>
        /// The drag happens in one step: down, potential-drag and begin-drag on the source, one
        /// drag to the target's position, drop on the target, then end-drag and up on the source;
        /// what each Send returns is not used.
        /// </summary>
        static string Drag(string from, string to)
        {
            GameObject source = Find(from), target = Find(to);
            PointerEventData data = Pointer(source);
            data.pointerDrag = source;
            data.pressPosition = data.position = source.transform.position;
            Send<IPointerDownHandler>(source, h => h.OnPointerDown(data));
            Send<IInitializePotentialDragHandler>(source, h => h.OnInitializePotentialDrag(data));
            Send<IBeginDragHandler>(source, h => h.OnBeginDrag(data));
            data.dragging = true;
            Vector2 end = target.transform.position;
            // The whole move is one delta: source at (100, 200) and target at (300, 250) give
            // (200, 50).
            data.delta = end - data.position;
            data.position = end;
            // The raycast and pointerEnter name the target so drop handlers see it under the
            // pointer.
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            data.pointerEnter = target;
            Send<IDragHandler>(source, h => h.OnDrag(data));
            Send<IDropHandler>(target, h => h.OnDrop(data));
            Send<IEndDragHandler>(source, h => h.OnEndDrag(data));
            data.dragging = false;
            Send<IPointerUpHandler>(source, h => h.OnPointerUp(data));
            return "";
        }

        static string Type(string path, string text)
        {
            InputField field = Find(path).GetComponent<InputField>();
            if (field == null) return "no input field at " + path;
            // A field that cannot be interacted with is left as it is, without a message.
            if (!field.IsInteractable()) return "";
            string typed = "";
            foreach (char c in text)
            {
                // Each character goes through the field's validator with the text so far and the
                // end as its position; a '\0' result drops it. The field's old text is replaced,
                // and onEndEdit then fires once with the result.
                char added = field.onValidateInput == null ? c : field.onValidateInput(typed, typed.Length, c);
                if (added != '\0') typed += added;
            }
            field.text = typed;
            field.onEndEdit.Invoke(typed);
            return "";
        }

        /// <summary>The active objects under one (and it), one a line, as Show lists them.</summary>
        public static string Show(GameObject root)
        {
            var sb = new StringBuilder();
            Show(root.transform, 0, sb);
            return sb.ToString();
        }

        /// <summary>The active objects, one a line, indented by depth, with the texts they show.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            // Distinct keeps each root once even though many of its objects lead to it.
            foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject).Distinct())
                Show(root.transform, 0, sb);
            return sb.ToString();
        }

        static void Show(Transform t, int depth, StringBuilder sb)
        {
            // An inactive object and its whole subtree are left out.
            if (!t.gameObject.activeInHierarchy) return;
            // Two spaces of indent per depth, then shown texts in quotes, art names in angle
            // brackets (only when Engine names the sprite) and input text in square brackets: "
            // Play  "Start"".
            sb.Append(' ', depth * 2).Append(t.name);
            foreach (Text text in t.GetComponents<Text>()) sb.Append("  \"").Append(text.text).Append('"');
            foreach (Image image in t.GetComponents<Image>())
                if (Engine.ArtName(image.sprite) != null) sb.Append("  <").Append(Engine.ArtName(image.sprite)).Append('>');
            foreach (InputField field in t.GetComponents<InputField>()) sb.Append("  [").Append(field.text).Append(']');
            sb.AppendLine();
            foreach (Transform child in t) Show(child, depth + 1, sb);
        }
    }
}
