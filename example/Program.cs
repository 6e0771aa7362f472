// The host's part, as the engine and the rest of the game would do it: sets the data folder, adds
// the boot object as the first scene would, steps frames, and turns typed lines into the presses
// and calls that a player or the rest of the game would make. Each line runs, then one frame.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UI;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument, when given, chooses the data folder; otherwise "example-data" is
        // resolved against the working folder.
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "example-data");
        Console.WriteLine("Data folder: " + Application.persistentDataPath);
        // Like every step, the boot runs inside Try, so one failure is printed and the loop goes
        // on.
        Try("the boot", () => new GameObject("Boot").AddComponent<GameBoot>());
        // The boot frame, and the next, in which the settings arrive.
        Try("the frame", () => Engine.Run(0.04f));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            // Commands are separated by ';', trimmed, and dropped when empty or starting with '#':
            // "screen; # note; wait 0.5" runs "screen" and then "wait 0.5".
            foreach (string command in line.Split(';').Select(c => c.Trim()).Where(c => c.Length > 0 && !c.StartsWith("#")))
            {
                Try(command, () => Run(command.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
            // One frame follows every line, even a line with no commands.
            Try("the frame", () => Engine.Step());
        }
    }

    private static void Try(string what, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // Reflection wraps a failure inside the called member in TargetInvocationException, so
            // the inner message is the one printed.
            Console.WriteLine("Cannot run " + what + ": " + ((e as TargetInvocationException)?.InnerException ?? e).Message);
        }
    }

    private static void Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                // The invariant culture makes "0.5" parse the same on every locale.
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return;
            case "screen":
                Console.Write(Engine.PrintScreen());
                return;
            case "offline":
            case "online":
                Application.internetReachability = words[0] == "online" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                return;
            case "spawn":
                // The prefab is loaded by resource path and placed under the screen manager's
                // canvas.
                Object.Instantiate((GameObject) Load(words[1], typeof(GameObject)), Core.Utils.MonoSingleton<ScreenManager>.Instance.GetCanvas().transform);
                return;
        }
        // "Type@Name" targets the component on the named object; a bare type name uses the live
        // component or singleton.
        string[] target = words[0].Split('@');
        Type type = Resources.FindType(target[0]) ?? throw new ArgumentException("no type " + target[0]);
        if (words.Length < 2)
        {
            throw new ArgumentException("a member is missing after " + words[0]);
        }
        object instance = target.Length > 1 ? Named(type, target[1]) : Live(type);
        string[] args = words.Skip(2).ToArray();
        // A method qualifies when the word count lies between its required and its total parameter
        // count: M(a, b = 1) accepts one or two words.
        foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == words[1] && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length))
        {
            object[] values;
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                // Trailing parameters that get no word take their default value.
                values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            }
            catch (FormatException)
            {
                // A word that cannot be converted moves on to the next overload.
                continue;
            }
            // Checked only after conversion, so static overloads still run without a live
            // instance.
            if (!method.IsStatic && instance == null)
            {
                throw new ArgumentException("no live " + type.Name);
            }
            object result = method.Invoke(method.IsStatic ? null : instance, values);
            if (method.ReturnType != typeof(void))
            {
                // Only results of non-void methods are printed.
                Console.WriteLine(words[0] + " " + words[1] + ": " + result);
            }
            return;
        }
        PropertyInfo property = type.GetProperty(words[1], BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
        // Reads as: no property, or an instance property with no instance to read it from.
        if (property == null || instance == null && !property.GetMethod.IsStatic)
        {
            throw new ArgumentException("no " + words[1] + " on " + type.Name + " taking " + args.Length + " argument(s)");
        }
        // One word sets the property; any other count only reads it; either way the value is
        // printed next.
        if (args.Length == 1)
        {
            property.SetValue(instance, Convert(args[0], property.PropertyType));
        }
        Console.WriteLine(words[0] + " " + words[1] + ": " + property.GetValue(instance));
    }

    /// <summary>The component on the named object, or the object itself for GameObject.</summary>
    private static object Named(Type type, string name)
    {
        GameObject go = Engine.FindByName(name) ?? throw new ArgumentException("no object named " + name);
        // GetComponent gives null when the object lacks the type, which turns into the error.
        return type == typeof(GameObject) ? go : go.GetComponent(type) ?? throw new ArgumentException(name + " has no " + type.Name);
    }

    /// <summary>The live component, the singleton's instance, or null for a static call.</summary>
    private static object Live(Type type)
    {
        // Non-components get null, so only their static members can be called.
        if (!typeof(Component).IsAssignableFrom(type))
        {
            return null;
        }
        // The type is known only at run time, so the generic FindObjectOfType is built through
        // reflection.
        object live = typeof(Object).GetMethod("FindObjectOfType").MakeGenericMethod(type).Invoke(null, null);
        // FlattenHierarchy also finds a public static Instance declared on a base class, such as a
        // singleton base.
        PropertyInfo singleton = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        return live ?? singleton?.GetValue(null);
    }

    private static object Load(string path, Type type)
    {
        return Resources.Load(path, type) ?? throw new ArgumentException("no " + type.Name + " at " + path);
    }

    private static object Convert(string arg, Type type)
    {
        // The word "null" passes null to reference-type parameters only.
        if (arg == "null" && !type.IsValueType)
        {
            return null;
        }
        if (type.IsEnum)
        {
            // Enum names match without regard to case.
            return Enum.Parse(type, arg, true);
        }
        // Unity object parameters take a resource path and load the asset.
        if (typeof(Object).IsAssignableFrom(type))
        {
            return Load(arg, type);
        }
        if (type == typeof(string) || type.IsPrimitive)
        {
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }
        // Other parameter types throw FormatException, which makes Run skip that overload.
        throw new FormatException();
    }
}
