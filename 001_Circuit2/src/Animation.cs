using System;
using SceneKit;

namespace Circuit2
{
	/// <summary>
	/// Scene changes made inside Disable's scope happen at once instead of animating.
	/// </summary>
	public static class Animation
	{
		public static IDisposable Disable()
		{
			return new Disabled();
		}

		class Disabled : IDisposable
		{
			readonly bool wasDisabled;

			public Disabled()
			{
				wasDisabled = SCNTransaction.DisableActions;
				SCNTransaction.Begin();
				SCNTransaction.DisableActions = true;
			}

			public void Dispose()
			{
				SCNTransaction.DisableActions = wasDisabled;
				SCNTransaction.Commit();
			}
		}
	}
}
