// Stand-in for Xamarin.iOS's ObjCRuntime: selectors by name.
namespace ObjCRuntime
{
	public class Selector
	{
		public Selector (string name) { Name = name; }

		public string Name { get; }

		public override bool Equals (object obj) => obj is Selector s && s.Name == Name;

		public override int GetHashCode () => Name.GetHashCode ();
	}

	public interface INativeObject
	{
		System.IntPtr Handle { get; }
	}
}
