using UIKit;

namespace CircuitTouchLib
{
    /// <summary>
    /// The look of a part's surface: its colour and the light it gives off.
    /// </summary>
    public class Material
    {
        public enum Type
        {
            Lead,
        }

        public Material(Type type)
        {
            MaterialType = type;
            DiffuseColor = UIColor.Gray;
            EmissionColor = UIColor.Black;
        }

        public Type MaterialType { get; }

        public UIColor DiffuseColor { get; set; }

        public UIColor EmissionColor { get; set; }

        public static implicit operator Material(Type type) => new Material(type);
    }
}
