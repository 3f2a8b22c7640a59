using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Graph3D.Vrml.Nodes.Appearance;

namespace Circuit2.FileFormats
{
    public static class VrmlConverter
    {
        /// <summary>
        /// 2.54 is the number of centimetres in one inch.
        /// </summary>
        const float scale = 2.54f;

        /// <summary>
        /// One comparer is shared by every conversion, so grouping materials does not build a new
        /// one each time.
        /// </summary>
        static readonly MatCompare matCompare = new MatCompare();

        class MatCompare : IEqualityComparer<MaterialNode>
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            public MatCompare ()
            {
            }
        }
    }
}
