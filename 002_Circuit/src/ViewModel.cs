/*
 * Base for objects that report property changes to listeners; a subclass calls OnPropertyChanged
 * with the changed property's name, and may override it.
 */
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;
using CrossGraphics;

namespace Circuit {
public abstract class ViewModel : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler PropertyChanged;
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual
	void OnPropertyChanged(string propertyName)
	{
		// Raises nothing when no listener has subscribed.
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
} // HS: ViewModel

} // NS: Circuit
