using System;
using Circuit2.Utilities;
using Metal;

namespace Circuit2.Elements
{
	public class Element : Entity
	{
		public struct UpdateInfo
		{
			public UpdateInfo(Random random, ProjectionInfo projection, IMTLDevice metalDevice)
			{
			}

			/// <summary>
			/// Being readonly, this can be called on a readonly UpdateInfo without a defensive
			/// copy.
			/// </summary>
			public readonly void AddError(Exception ex)
			{
			}
		}
	}
}
