// Stand-in for the Graph3D library's 3D scene object, as the app's 3D inspector reads it: whether its
// values come from a binding, and whether an inspector shows it.
namespace Graph3D
{
	public class Object3D
	{
		public bool BindingIsFrom { get; set; }

		public bool IsInspected { get; set; }
	}
}
