/*
 * Base of the EAGLE object model: each element has a name and an HTML description, and AddElement
 * is a hook that ignores the child until a container type overrides it.
 */
using System.Runtime.CompilerServices;
using CoreGraphics;

namespace Circuit2.FileFormats.Eagle {
	public abstract class EagleElement {
		private string name;
		private string descriptionHtml;
		
        public string Name {
			get => name;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => name = value;
		}

		public string DescriptionHtml {
			get => descriptionHtml;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => descriptionHtml = value;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public virtual void AddElement (EagleElement se) { }

	}
}
