using System;
using System.Linq;
using Circuit2.Elements;
using Circuit2.Elements.Circuit1;

namespace Circuit2
{
    /// <summary>
    /// Makes the app's parts by the names of the simulator library's element types.
    /// </summary>
    public static class CircuitApp
    {
        static readonly Lazy<global::Circuit.CircuitElm[]> templates = new Lazy<global::Circuit.CircuitElm[]>(() =>
            new global::Circuit.CirSim(new global::Circuit.NoCircuitRepo()).CreateTemplates().ToArray());

        /// <summary>
        /// The app's own part of the type named (a library type's name less its "Elm"), or else the
        /// library's element of that name shown as a flat chip; null when there is neither.
        /// </summary>
        public static T TryCreate<T>(string name) where T : Element
        {
            var own = typeof(CircuitApp).Assembly.GetTypes().FirstOrDefault(t =>
                typeof(T).IsAssignableFrom(t) && typeof(CircuitElement).IsAssignableFrom(t) && !typeof(Connection).IsAssignableFrom(t) &&
                !t.IsAbstract && (t.Name == name || t.Name + "Elm" == name) && t.GetConstructor(Type.EmptyTypes) != null);
            if (own != null)
            {
                return (T)Activator.CreateInstance(own);
            }
            var template = templates.Value.FirstOrDefault(e => e.GetType().Name == name);
            if (template == null)
            {
                return null;
            }
            var elm = global::Circuit.CirSim.CreateCe(new global::Circuit.CirSim(new global::Circuit.NoCircuitRepo()), template.GetTypeId(), template.dump().Split(' ').Skip(1).ToArray());
            return new Chip(elm) as T;
        }
    }
}
