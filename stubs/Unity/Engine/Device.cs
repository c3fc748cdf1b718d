// Stand-in for the device's screen and touch: the program reads typed lines on standard input (on a
// background thread) and applies them at the start of the next frame (EngineLoop.BeforeFrame).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: typed commands in place of the screen. `help` lists them.
    /// </summary>
    public static class Device
    {
        private const string Help =
            "help                              this list\n" +
            "show                              the texts of the active labels and the shown buttons, by object path\n" +
            "tap <object path>                 taps the shown button (or toggle) of that path, as show prints it\n" +
            "tap <Type>.<Method> [args]        calls a public method on the live object of that type (as its button would)\n" +
            "drag <card object> normal|upsidedown   drags a hand card onto that drop zone\n" +
            "swipe                             a swipe on the luck wheel\n" +
            "key <KeyCode>                     presses a key (e.g. key Escape: the Back button)\n" +
            "quit                              quits the game";

        private static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

        /// <summary>Starts reading standard input; each line runs at the start of a frame.</summary>
        public static void Start()
        {
            EngineLoop.BeforeFrame += RunTyped;
            Thread reader = new Thread(() =>
            {
                try
                {
                    string line;
                    // ReadLine answers null once the input is closed; the thread then ends.
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        lines.Enqueue(line);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Device: standard input not readable: " + e.Message);
                }
            });
            reader.IsBackground = true;
            reader.Name = "Device input";
            reader.Start();
            Console.WriteLine("Type help for the commands.");
        }

        private static void RunTyped()
        {
            string line;
            while (lines.TryDequeue(out line))
            {
                try
                {
                    Run(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    if (e is TargetInvocationException && e.InnerException != null)
                    {
                        e = e.InnerException;
                    }
                    Console.WriteLine("> " + line + ": " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        private static void Run(string[] words)
        {
            if (words.Length == 0)
            {
                return;
            }
            switch (words[0].ToLowerInvariant())
            {
                case "help":
                    Console.WriteLine(Help);
                    break;
                case "show":
                    foreach (UIBehaviour shown in Object.FindObjectsOfType<UIBehaviour>().Where(b => b.enabled))
                    {
                        TMPro.TMP_Text label = shown as TMPro.TMP_Text;
                        UnityEngine.UI.Toggle toggle = shown as UnityEngine.UI.Toggle;
                        if (label != null && !string.IsNullOrEmpty(label.text))
                        {
                            Console.WriteLine(PathOf(label.transform) + ": " + label.text);
                        }
                        else if (shown is UnityEngine.UI.Selectable && shown is IPointerClickHandler)
                        {
                            Console.WriteLine(PathOf(shown.transform) + " [" + (toggle == null ? "button" : toggle.isOn ? "toggle, on" : "toggle")
                                + (((UnityEngine.UI.Selectable)shown).interactable ? "" : ", not interactable") + "]");
                        }
                    }
                    break;
                case "tap":
                    Tap(words);
                    break;
                case "drag":
                    Drag(Need(words, 3, "drag <card object> normal|upsidedown")[1], words[2]);
                    break;
                case "swipe":
                    Object wheel = FindLive("DetectSwipe");
                    if (wheel == null)
                    {
                        throw new InvalidOperationException("no luck wheel is shown");
                    }
                    GameObject target = ((Component)wheel).gameObject;
                    PointerEventData swipe = new PointerEventData(EventSystem.current) { dragging = true, delta = new Vector2(-400f, 0f) };
                    ExecuteEvents.Execute(target, swipe, ExecuteEvents.beginDragHandler);
                    ExecuteEvents.Execute(target, swipe, ExecuteEvents.dragHandler);
                    ExecuteEvents.Execute(target, swipe, ExecuteEvents.endDragHandler);
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), Need(words, 2, "key <KeyCode>")[1], true));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("Unknown command " + words[0] + "; type help.");
                    break;
            }
        }

        private static void Tap(string[] words)
        {
            string target = Need(words, 2, "tap <object path> | <Type>.<Method> [args]")[1];
            UnityEngine.UI.Selectable tapped = Object.FindObjectsOfType<UnityEngine.UI.Selectable>()
                .FirstOrDefault(b => b.enabled && b is IPointerClickHandler && PathOf(b.transform) == target);
            if (tapped != null && words.Length == 2)
            {
                // A tap on the button: every listener it has runs, the ones added at run time too.
                bool wasInteractable = tapped.interactable;
                ExecuteEvents.Execute(tapped.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                Console.WriteLine("> " + target + (wasInteractable ? "" : ": the button is not interactable"));
                return;
            }
            int dot = target.LastIndexOf('.');
            if (dot <= 0)
            {
                throw new ArgumentException(target.Contains('/') ? "no shown button " + target : "use tap <object path> | <Type>.<Method>");
            }
            Object live = FindLive(target.Substring(0, dot));
            if (live == null)
            {
                throw new InvalidOperationException("no live " + target.Substring(0, dot));
            }
            string[] args = words.Skip(2).ToArray();
            MethodInfo method = live.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                // Of overloads such as Buy(HardCurrencyIapType) and Buy(KitIapType), the one whose enums name the arguments.
                .Where(m => m.GetParameters().Take(args.Length).Select((p, i) => !p.ParameterType.IsEnum || args[i].All(char.IsDigit) || Enum.GetNames(p.ParameterType).Contains(args[i], StringComparer.OrdinalIgnoreCase)).All(ok => ok))
                .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            if (method == null)
            {
                throw new MissingMethodException(live.GetType().Name + " has no public " + target.Substring(dot + 1) + " taking " + args.Length + " argument(s)");
            }
            // As the scene's button would: a shown button wired to this handler is clicked, with
            // every listener it has.
            UnityEngine.UI.Button button = args.Length > 0 ? null : Object.FindObjectsOfType<UnityEngine.UI.Button>()
                .FirstOrDefault(b => b.gameObject.activeInHierarchy && b.onClick.listeners.Any(d => d.Target == (object)live && d.Method == method));
            if (button != null)
            {
                // What the button was before the click (a handler may disable it).
                bool interactable = button.interactable;
                if (interactable)
                {
                    button.onClick.Invoke();
                }
                Console.WriteLine("> " + target + (interactable ? "" : ": the button is not interactable"));
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                values[i] = i >= args.Length ? parameters[i].DefaultValue
                    : type.IsEnum ? Enum.Parse(type, args[i], true)
                    : Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
            }
            object result = method.Invoke(live, BindingFlags.DoNotWrapExceptions, null, values, null);
            Console.WriteLine("> " + target + (method.ReturnType == typeof(void) ? "" : ": " + result));
        }

        private static void Drag(string cardName, string zone)
        {
            GameObject card = GameObject.Find(cardName);
            if (card == null)
            {
                throw new InvalidOperationException("no card " + cardName);
            }
            Vector2 from = card.transform.position;
            PointerEventData pointer = new PointerEventData(EventSystem.current) { position = from, pressPosition = from, pointerDrag = card };
            ExecuteEvents.Execute(card, pointer, ExecuteEvents.beginDragHandler);
            // The drop zones show once the drag has begun (if the card may be played there).
            GameObject drop = GameObject.Find(zone.ToLowerInvariant() == "upsidedown" ? "cardDropZoneUpsideDown" : "cardDropZoneNormal");
            Vector2 to = drop == null ? from : (Vector2)drop.transform.position;
            pointer.dragging = true;
            pointer.delta = to - from;
            pointer.position = to;
            ExecuteEvents.Execute(card, pointer, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(card, pointer, ExecuteEvents.endDragHandler);
            if (drop == null)
            {
                throw new InvalidOperationException("the drop zone " + zone + " is not shown for " + cardName);
            }
        }

        /// <summary>The active object of the type of this name (any loaded assembly).</summary>
        private static Object FindLive(string typeName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(typeName, false))
                .FirstOrDefault(t => t != null && typeof(Object).IsAssignableFrom(t));
            if (type == null)
            {
                throw new ArgumentException("no type " + typeName);
            }
            return Object.FindObjectOfType(type);
        }

        private static string[] Need(string[] words, int count, string usage)
        {
            if (words.Length < count)
            {
                throw new ArgumentException("use " + usage);
            }
            return words;
        }

        private static string PathOf(Transform transform)
        {
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }
    }
}
