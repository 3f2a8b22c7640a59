using System.Collections.Generic;
using System.Linq;
using UIKit;
using Circuit2.Elements;

namespace Circuit2
{
    /// <summary>
    /// Copies of the selection through the pasteboard, under the BSON pasteboard type.
    /// </summary>
    public static class SerializationHelper
    {
        public static void Copy<T>(T entities) where T : IEnumerable<Entity>
        {
            CircuitLoader.Copy(UIPasteboard.General, entities.Cast<Element>().ToArray());
        }

        /// <summary>
        /// The pasteboard side of a cut: the caller removes the entities.
        /// </summary>
        public static void Cut<T>(T entities) where T : IEnumerable<Entity>
        {
            Copy(entities);
        }

        public static T Paste<T>(UIPasteboard pasteboard) where T : class
        {
            return CircuitLoader.Paste(pasteboard) as T;
        }

        /// <summary>
        /// New elements like the given ones, made through the same BSON the pasteboard holds.
        /// </summary>
        public static Element[] Clone(Element[] elements)
        {
            return CircuitLoader.Clone(new Element.PasteboardData(elements)).Elements;
        }
    }
}
