using System.Collections.Generic;

namespace Circuit
{
    public partial class CirSim
    {
        /// <summary>
        /// A new element of every type a dump can hold, each as its type makes it with nothing
        /// read, on this circuit, its points laid out as a loaded element's are.
        /// </summary>
        public IEnumerable<CircuitElm> CreateTemplates()
        {
            foreach (var ctor in dumpTypes)
                if (ctor != null)
                {
                    var e = ctor(this, 0, 0, 64, 0, 0, null);
                    e.SetPoints();
                    yield return e;
                }
        }
    }
}
