/*
 * A numeric value together with its units as text.
 */
namespace Circuit2.Utilities
{
	public interface INumericValueProvider
	{
		double DoubleValue { get; }

		string ValueUnits { get; }
	}
}
