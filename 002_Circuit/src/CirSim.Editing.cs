using System.Collections.Generic;

namespace Circuit
{
    public partial class CirSim
    {
        private partial class AutoRouteComparer
        {
            /// <summary>
            /// Shorter routes first; Reverse puts the longer ones first.
            /// </summary>
            public int Compare(AutoRoute x, AutoRoute y)
            {
                int c = x.Length.CompareTo(y.Length);
                return Reverse ? -c : c;
            }
        }
    }
}
