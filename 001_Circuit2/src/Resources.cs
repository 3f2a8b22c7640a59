using System;
using System.IO;

namespace Circuit2
{
    /// <summary>
    /// Text resources shipped inside the app's assembly.
    /// </summary>
    public static partial class Resources
    {
        /// <summary>
        /// The named resource of the type's assembly as text, or null when there is none.
        /// </summary>
        public static string GetText(Type type, string name)
        {
            using (var s = type.Assembly.GetManifestResourceStream(name))
            {
                if (s == null)
                {
                    return null;
                }
                using (var r = new StreamReader(s))
                {
                    return r.ReadToEnd();
                }
            }
        }
    }
}
