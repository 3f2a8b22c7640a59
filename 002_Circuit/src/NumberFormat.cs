namespace Circuit {
	/// <summary>
	/// An abstract base class for formatting numbers.
	/// </summary>
	public abstract class NumberFormat {
		/// <summary>
		/// Subclasses format a double using the digit limits set below.
		/// </summary>
		public abstract string format (double value);

		public abstract void setMaximumFractionDigits (int n);

		public abstract void setMinimumFractionDigits (int n);

		public abstract void setGroupingUsed (bool g);
	}
}
