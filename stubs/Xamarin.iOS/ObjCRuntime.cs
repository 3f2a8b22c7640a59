// Stand-in for Xamarin.iOS's ObjCRuntime: selectors by name. There is no Objective-C runtime here: a
// selector's or class's handle is a number given to its name, no class lists methods and no handle names a
// native object.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace ObjCRuntime
{
	public class Selector
	{
		static readonly List<string> names = new List<string> ();

		public Selector (string name) { Name = name; }

		public string Name { get; }

		public override bool Equals (object obj) => obj is Selector s && s.Name == Name;

		public override int GetHashCode () => Name.GetHashCode ();

		internal static IntPtr Intern (string name)
		{
			lock (names) {
				var i = names.IndexOf (name);
				if (i < 0) {
					names.Add (name);
					i = names.Count - 1;
				}
				return new IntPtr (i + 1);
			}
		}

		public static IntPtr GetHandle (string name) => Intern (name);

		public static string GetName (IntPtr handle)
		{
			lock (names)
				return names.ElementAtOrDefault ((int) handle - 1);
		}
	}

	public static class Class
	{
		public static IntPtr GetHandle (Type type) => Selector.Intern (type.FullName);
	}

	public static class Runtime
	{
		public static IEnumerable<IntPtr[]> GetMethods (IntPtr classHandle) => Enumerable.Empty<IntPtr[]> ();

		public static string GetMethodTypeEncoding (IntPtr method) => null;

		public static T GetNSObject<T> (IntPtr handle) where T : NSObject => null;
	}

	public interface INativeObject
	{
		System.IntPtr Handle { get; }
	}
}
