/*
 * Runs the console driver's commands one line at a time, turning each into input, reflection calls
 * or a text dump of the live scene. Touches go through UnityHost one frame per phase, and every
 * command that acts on the game runs a frame or two afterwards, so the next command sees its
 * effect. Press and Set look up a component by its class name and reach its members by reflection.
 * PrintScreen walks every active root object depth-first and prints what an enabled UIElement
 * holds.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    // The commands of the start (README, "Start"), also used by the tests.
    public static class Commands
    {
        // Returns false when the start should end.
        public static bool Run(string line, TextWriter output)
        {
            // The line is split at its first run of spaces into at most two words, so the argument
            // keeps its inner spaces: "axis Horizontal 1" gives "axis" and "Horizontal 1". A blank
            // line gives no words and is skipped.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "frames": UnityHost.Run(int.Parse(arg)); break;
                // Seconds become a whole number of frames: with a frame time of 0.02, "seconds
                // 1.5" runs 75 frames. The invariant culture makes "1.5" parse the same on every
                // locale.
                case "seconds": UnityHost.Run(Mathf.RoundToInt(float.Parse(arg, CultureInfo.InvariantCulture) / UnityHost.FrameTime)); break;
                case "tap": Tap(); break;
                case "swipe": Swipe(arg); break;
                // The argument is an axis name, then its value, such as "Horizontal -1".
                case "axis": UnityHost.SetAxis(arg.Split(' ')[0], float.Parse(arg.Split(' ')[1], CultureInfo.InvariantCulture)); break;
                case "key": UnityHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg)); UnityHost.Run(2); break;
                case "press": Press(arg); UnityHost.Run(2); break;
                case "set": Set(arg); UnityHost.Run(2); break;
                case "screen": PrintScreen(output); break;
                case "pause": UnityHost.ApplicationPause(true); UnityHost.Run(1); break;
                case "resume": UnityHost.ApplicationPause(false); UnityHost.Run(1); break;
                // The only command that returns false, which ends Program's read loop.
                case "quit": UnityHost.ApplicationQuit(); return false;
                // An unknown command is reported, and the loop keeps reading.
                default: Console.Error.WriteLine("unknown command: " + line); break;
            }
            return true;
        }

        /// <summary>
        /// Integer division: a 1081-pixel-wide screen gives an x of 540.
        /// </summary>
        static Vector2 Centre { get { return new Vector2(Screen.width / 2, Screen.height / 2); } }

        static void Touch(TouchPhase phase, Vector2 position)
        {
            // Each call replaces the touches with one finger, id 0, and runs exactly one frame
            // with it.
            UnityHost.SetTouches(new Touch { fingerId = 0, phase = phase, position = position });
            UnityHost.Step();
        }

        public static void Tap()
        {
            Touch(TouchPhase.Began, Centre);
            Touch(TouchPhase.Ended, Centre);
            UnityHost.Step();
        }

        // A swipe across a third of the screen over a few frames.
        public static void Swipe(string direction)
        {
            Vector2 dir = direction == "up" ? Vector2.up : direction == "down" ? Vector2.down : direction == "left" ? Vector2.left : Vector2.right;
            // A third of the screen width is split into four moves: at a width of 1200, each move
            // is 100 pixels, 400 in all. Vertical swipes also use the width, and any word other
            // than up, down or left swipes right.
            Vector2 step = dir * (Screen.width / 3f / 4f);
            Vector2 position = Centre;
            Touch(TouchPhase.Began, position);
            for (int i = 0; i < 4; i++)
            {
                position += step;
                Touch(TouchPhase.Moved, position);
            }
            Touch(TouchPhase.Ended, position);
            UnityHost.Step();
        }

        // The active component whose class is named typeName.
        static Component Find(string typeName)
        {
            // The list is a snapshot, so objects created while searching don't disturb the loop.
            // GetComponentsInChildren skips inactive objects, so only active components match. The
            // name is compared without its namespace, and the first match in root order wins.
            foreach (GameObject root in UnityHost.RootObjects.ToList())
            {
                foreach (Component c in root.GetComponentsInChildren<Component>())
                {
                    if (c != null && c.GetType().Name == typeName)
                    {
                        return c;
                    }
                }
            }
            throw new ArgumentException("no active " + typeName);
        }

        // What a click on that prefab button does.
        public static void Press(string target)
        {
            // The target is "Class.member". A field holding a Button is clicked through onClick.
            // Otherwise the first public instance method of that name whose parameters all have
            // defaults is called with those defaults, and First throws if there is none.
            string[] parts = target.Split('.');
            Component c = Find(parts[0]);
            FieldInfo field = Field(c.GetType(), parts[1]);
            if (field != null && field.GetValue(c) is Button button)
            {
                button.onClick.Invoke();
                return;
            }
            MethodInfo method = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).First(m => m.Name == parts[1] && m.GetParameters().All(p => p.HasDefaultValue));
            method.Invoke(c, method.GetParameters().Select(p => p.DefaultValue).ToArray());
        }

        // A slider, toggle or input field takes the value and fires its change event.
        public static void Set(string target)
        {
            // "MenuPause.m_volume 0.5" splits into the target and the value text "0.5". Assigning
            // value, isOn or text raises the control's own change event. A control of any other
            // type is left as it is.
            string[] words = target.Split(' ', 2);
            string[] parts = words[0].Split('.');
            Component c = Find(parts[0]);
            object control = Field(c.GetType(), parts[1]).GetValue(c);
            if (control is Slider slider)
            {
                slider.value = float.Parse(words[1], CultureInfo.InvariantCulture);
            }
            else if (control is Toggle toggle)
            {
                toggle.isOn = bool.Parse(words[1]);
            }
            else if (control is InputField input)
            {
                input.text = words[1];
            }
        }

        /// <summary>
        /// Private fields of base classes are not returned by GetField on a derived type, so each
        /// base type is searched in turn.
        /// </summary>
        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo f = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        // What a person would see: the names of the active menus and the texts under active UIElements.
        public static void PrintScreen(TextWriter output)
        {
            output.WriteLine("--- screen");
            foreach (GameObject root in UnityHost.RootObjects.ToList())
            {
                Print(root.transform, false, output);
            }
            output.WriteLine("---");
        }

        static void Print(Transform t, bool underUI, TextWriter output)
        {
            // An inactive object hides its whole subtree.
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            UIElement element = t.GetComponent<UIElement>();
            // An enabled UIElement turns on text output for itself and for everything below it. A
            // popup or a menu also prints its type in brackets as a header.
            if (element != null && element.enabled)
            {
                underUI = true;
                PopupScene popup = element as PopupScene;
                MenuScene menu = element as MenuScene;
                if (popup != null)
                {
                    output.WriteLine("[" + popup.GetPopupType() + "]");
                }
                else if (menu != null)
                {
                    output.WriteLine("[" + menu.GetMenuType() + "]");
                }
            }
            if (underUI)
            {
                // Texts outside any UIElement, and empty or disabled ones, are not printed.
                foreach (Text text in t.GetComponents<Text>())
                {
                    if (text.enabled && !string.IsNullOrEmpty(text.text))
                    {
                        output.WriteLine(text.text);
                    }
                }
            }
            foreach (Transform child in t)
            {
                Print(child, underUI, output);
            }
        }
    }
}
