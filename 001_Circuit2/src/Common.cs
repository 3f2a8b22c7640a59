namespace Circuit2
{
    public static class Common
    {
        /// <summary>
        /// The value t of the way from a to b.
        /// </summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;
    }
}
