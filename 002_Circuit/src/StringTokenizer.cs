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

	/// <summary>
	/// True while another token follows the read position.
	/// </summary>
	public bool hasMoreTokens()
	{
		SkipWhite();
		return _pos < _str.Length;
	}

	/// <summary>
	/// The next run of non-white characters; an empty string at the end.
	/// </summary>
	public string nextToken()
	{
		SkipWhite();
		int start = _pos;
		while (_pos < _str.Length && !Char.IsWhiteSpace(_str, _pos))
			_pos++;
		return _str.Substring(start, _pos - start);
	}

	/// <summary>
	/// The next token as an integer. A token written with a fraction, such as "3.0", gives 3.
	/// </summary>
	public int nextInt()
	{
		var t = nextToken();
		if (int.TryParse(t, System.Globalization.NumberStyles.Integer, _format ?? System.Globalization.CultureInfo.InvariantCulture, out var i))
			return i;
		return (int)nextDouble(t);
	}

	public double nextDouble() => nextDouble(nextToken());

	double nextDouble(string t) => double.Parse(t, System.Globalization.NumberStyles.Float, _format ?? System.Globalization.CultureInfo.InvariantCulture);

	public bool nextBoolean() => bool.Parse(nextToken());
} // HS: StringTokenizer

} // NS: Circuit
