/*
 * Holds a dictionary of values keyed by string, created empty with each instance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Circuit {
public class TempStore<T>
{
	private readonly Dictionary<string, T> _objs;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TempStore()
	{
		_objs = new Dictionary<string, T>();
	}
} // HS: TempStore

} // NS: Circuit
