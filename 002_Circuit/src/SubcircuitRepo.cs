/*
 * Keeps one dictionary of named circuit dumps that every instance shares, created lazily under a
 * lock on first use. Save and Remove edit it, then call the overridable OnSave or OnRemove hook so
 * a subclass can persist the change, and finally raise Changed with the name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Circuit {
public class SubcircuitRepo
{
	private static readonly object subsLock;
	private static Dictionary<string, CircuitDump> subcircuits;
	
	public IEnumerable<CircuitDump> Subcircuits {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get {
			EnsureLoaded();
			return subcircuits.Values;
		}
	}

	public event EventHandler<SubcircuitChangedEventArgs> Changed;
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void TriggerChanged(string name)
	{
		Changed?.Invoke(this, new SubcircuitChangedEventArgs(name));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Save(string name, string dump)
	{
		var sc = new CircuitDump(name, dump);
		EnsureLoaded();
		// Indexing replaces any dump already saved under the same name instead of throwing.
		subcircuits[name] = sc;
		
		OnSave(name, sc);
		TriggerChanged(name);
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Remove(string name)
	{
		EnsureLoaded();
		// Removing a name that isn't present is allowed, and the hook and Changed still run.
		subcircuits.Remove(name);
		
		OnRemove(name);
		TriggerChanged(name);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void EnsureLoaded()
	{
		// Only creation of the dictionary happens under the lock.
		lock (subsLock) {
			if (subcircuits == null)
			    subcircuits = new Dictionary<string, CircuitDump>();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void OnSave(string name, CircuitDump dump)
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void OnRemove(string name)
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static SubcircuitRepo()
	{
		subsLock = new object();
	}
} // HS: SubcircuitRepo

} // NS: Circuit
