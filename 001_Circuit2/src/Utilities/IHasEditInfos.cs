/*
 * Lists an object's editable values for a context and sets one of them by name.
 */
using System.Collections.Generic;

namespace Circuit2.Utilities
{
	public interface IHasEditInfos
	{
		IEnumerable<EditInfo> GetEditInfos(EditContext context);

		void SetEditValue(string name, object value);
	}
}
