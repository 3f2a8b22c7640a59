/*
 * PortRef names a port by element and index, and raises ElementRemovedFromGroup when that
 * element's Group becomes null; Connection handles this by deleting itself.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Circuit2.Elements
{
	[JsonObject (IsReference = false)]
	public class PortRef : Entity
	{
		Element element;
		public int Index;

		public event EventHandler ElementRemovedFromGroup;

		public Element Element {
			get => element;
			set {
				element = value;
				Notify ("Element");
			}
		}

		/// <summary>
		/// Null when no element is set. An Index outside Ports fails on lookup.
		/// </summary>
		[JsonIgnore]
		public Port Port => element?.Ports [Index];

		protected override void OnReferencePropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnReferencePropertyChanged (sender, e);
			// The event fires only when the referenced element's Group becomes null, meaning it has
			// been removed.
			if (sender == element && e.PropertyName == nameof (Element.Group) && element.Group == null) {
				ElementRemovedFromGroup?.Invoke (this, EventArgs.Empty);
			}
		}

		public PortRef ()
		{
		}
	}
}
