using SceneKit;

namespace Circuit2.Elements
{
    /// <summary>
    /// Scene Kit specific Element extensions.
    /// </summary>
    public static class ElementEx
    {
    }
}
