// Plays the part of WallDesigner's page: runs the program's own entry point and, once its
// ScriptInterface exists, makes each line of standard input a call as the page's script makes it
// through window.external:
//   Name arg...            a method or property of ScriptInterface
//   device.Name arg...     a method or property of the last object GetDeviceObject returned
//   device.Name=value      a property set on that object
// A "quoted argument" may hold spaces, and the last argument takes the rest of the line. Each
// result is printed on its own line. At the end of input the window is closed as a user does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WallDesigner;

static class Example
{
    static object device;

    [STAThread]
    static void Main(string[] args)
    {
        Thread page = new Thread(Play);
        page.IsBackground = true;
        page.Start();
        typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }

    static void Play()
    {
        while (ScriptInterface.Instance == null)
        {
            Thread.Sleep(100);
        }
        Form window = Application.OpenForms.OfType<MainForm>().First();
        // The page's calls run on the window's thread as its own, with its UI culture.
        ExecutionContext.SuppressFlow();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                string result = (string)window.Invoke(new Func<string>(() => Call(line.Trim())));
                Console.WriteLine(result);
            }
        }
        window.Invoke(new Action(window.Close));
    }

    static string Call(string line)
    {
        object target = ScriptInterface.Instance;
        if (line.StartsWith("device."))
        {
            target = device;
            line = line.Substring("device.".Length);
        }
        if (target == null)
        {
            return "no device object: call GetDeviceObject first";
        }
        try
        {
            int split = line.IndexOf(' ');
            string name = split < 0 ? line : line.Substring(0, split);
            string rest = split < 0 ? "" : line.Substring(split + 1);
            if (name.Contains("="))
            {
                rest = name.Substring(name.IndexOf('=') + 1) + (split < 0 ? "" : " " + rest);
                name = name.Substring(0, name.IndexOf('='));
                PropertyInfo property = target.GetType().GetProperty(name);
                property.SetValue(target, Convert(Unquote(rest), property.PropertyType));
                return "ok";
            }
            int argumentCount = Split(rest, int.MaxValue).Count;
            MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argumentCount);
            PropertyInfo getter = target.GetType().GetProperty(name);
            if (method == null && getter != null && rest.Length == 0)
            {
                return Show(getter.GetValue(target));
            }
            if (method == null)
            {
                method = target.GetType().GetMethods().First(m => m.Name == name);
            }
            ParameterInfo[] parameters = method.GetParameters();
            List<string> values = Split(rest, parameters.Length);
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                arguments[i] = Convert(values[i], parameters[i].ParameterType);
            }
            object result = method.Invoke(target, arguments);
            if (result is BaseDevice)
            {
                device = result;
            }
            return method.ReturnType == typeof(void) ? "ok" : Show(result);
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e.GetType().Name + ": " + e.Message;
        }
    }

    static string Show(object value)
    {
        return value == null ? "null" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static object Convert(string value, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, value, true);
        }
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    // Splits into at most count arguments; a quoted one may hold spaces, the last takes the rest.
    static List<string> Split(string text, int count)
    {
        List<string> parts = new List<string>();
        text = text.Trim();
        while (text.Length > 0)
        {
            if (parts.Count == count - 1)
            {
                parts.Add(Unquote(text));
                break;
            }
            int end = text[0] == '"' ? text.IndexOf("\" ", 1) + 1 : text.IndexOf(' ');
            if (end <= 0)
            {
                end = text.Length;
            }
            parts.Add(Unquote(text.Substring(0, end)));
            text = text.Substring(end).TrimStart();
        }
        return parts;
    }

    static string Unquote(string text)
    {
        return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
    }
}
