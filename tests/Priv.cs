using System.Reflection;

// Reaches the private members that the programs' own event handlers and threads use.
static class Priv
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static object Call(object o, string name, params object[] args) =>
        o.GetType().GetMethod(name, All).Invoke(o, args);

    public static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, All).GetValue(o);
}
