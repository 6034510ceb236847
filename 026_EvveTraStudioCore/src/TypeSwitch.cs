using System;

namespace EvveTra.Studio.Core
{
    /// <summary>Runs the action of the first case whose type the object has.</summary>
    public static class TypeSwitch
    {
        public class CaseInfo
        {
            public Type Target { get; set; }
            public Action<object> Action { get; set; }
        }

        public static void Do(object source, params CaseInfo[] cases)
        {
            // Cases are tested in order, so a base type listed before a derived one takes its
            // objects. No match does nothing.
            foreach (var entry in cases)
            {
                // IsInstanceOfType is false for null, so a null source runs no case.
                if (entry.Target.IsInstanceOfType(source))
                {
                    entry.Action(source);
                    return;
                }
            }
        }

        public static CaseInfo Case<T>(Action<T> action)
        {
            return new CaseInfo { Target = typeof(T), Action = x => action((T)x) };
        }
    }
}
