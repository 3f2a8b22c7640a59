using System;
using System.Runtime.CompilerServices;

namespace Circuit {

/// <summary>
/// Walks a string by position; the format provider stays null unless one is passed.
/// </summary>
public class StringTokenizer
{
	private string _str;
	private int _pos;
	private IFormatProvider _format;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public StringTokenizer(string s)
	{
		_str = s;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public StringTokenizer(string s, IFormatProvider format)
	{
		_str = s;
		_format = format;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public StringTokenizer()
	{
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	void SkipWhite()
	{
		// A tokenizer built with no string has a null _str, so this would throw until one is set.
		while (_pos < _str.Length && Char.IsWhiteSpace(_str, _pos))
			_pos++;
	}
} // HS: StringTokenizer

} // NS: Circuit
