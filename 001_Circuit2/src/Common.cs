namespace Circuit2
{
    public static class Common
    {
        /// <summary>
        /// The value t of the way from a to b.
        /// </summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;

        /// <summary>
        /// Sets the field, and calls back when the value changed.
        /// </summary>
        public static void Set<T>(ref T field, T value, System.Action changed)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            changed();
        }
    }
}
