using System;
using System.Text.RegularExpressions;

namespace Circuit2
{
    /// <summary>
    /// The last word on a library entry: whether it is listed, and under what title.
    /// </summary>
    static class LibraryPostprocessing
    {
        /// <summary>
        /// The entry is listed as asked, titled by its type's name in words, less the "Elm" of
        /// the simulator library's names ("SRFlipFlopElm" reads "SR Flip Flop").
        /// </summary>
        public static (bool Add, string Title) Apply(bool add, Type type, LibraryCategory category)
        {
            var name = Regex.Replace(type.Name, "Elm$", "");
            return (add, Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " "));
        }
    }
}
