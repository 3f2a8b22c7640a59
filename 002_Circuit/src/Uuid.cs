/*
 * Seeds one shared random generator, once per process, from the local weekday and time of day.
 */
using System;
using System.Runtime.CompilerServices;

namespace Circuit {
public static class Uuid
{
	private static char[] Ys;
	private static char[] Xs;

	private static Random _rand;
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	static Uuid()
	{
    	var now = DateTime.Now;
	    var dow = (int)now.DayOfWeek;
	    var hour = now.Hour;
	    var minute = now.Minute;
	    var second = now.Second;
		// Packs weekday, hour, minute and second into separate bit fields, so seeds repeat only at
		// the same weekday time to the second.
		var seed = dow | hour << 3 | minute << 9 | second << 15;
		_rand = new Random(seed);
	}
} // HS: Uuid

} // NS: Circuit
