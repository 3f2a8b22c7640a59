using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Circuit2.Elements
{
    /// <summary>
    /// An element whose body can be assembled with the others into one physical body.
    /// </summary>
    public interface Simulatable
    {
        bool BodyAssembled { get; set; }
    }

    public partial class Group
    {
        /// <summary>
        /// A child added is bound to the group, its node put under the group's node, and an undo
        /// that takes it out again is registered; a child removed is unbound the same way.
        /// </summary>
        void HandleChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            updateChildren = null;
            needsTopoUpdate = true;
            if (e.OldItems != null)
            {
                var index = e.OldStartingIndex;
                foreach (Element el in e.OldItems)
                {
                    // The undo comes before the unbinding, ahead of those of what the child's leaving removes (its wires).
                    var at = index++;
                    AddUndo(g => ((Group)g).children.Insert(System.Math.Min(at, ((Group)g).children.Count), el), nameof(Children));
                    UnbindReference(nameof(Children), el, true);
                    el.Node.RemoveFromParentNode();
                }
            }
            if (e.NewItems != null)
            {
                foreach (Element el in e.NewItems)
                {
                    BindReference(nameof(Children), el, true);
                    Node.AddChildNode(el.Node);
                    AddUndo(g => ((Group)g).children.Remove(el), nameof(Children));
                }
            }
        }

        /// <summary>
        /// A group in no circuit is a copy on its way to or from the pasteboard; one that touches
        /// the pasteboard holds such a group.
        /// </summary>
        public bool IsOnPasteboard => Circuit == null;

        public bool TouchesPasteboard => children.OfType<Group>().Any(g => g.IsOnPasteboard || g.TouchesPasteboard);

        public void RemoveElement(Element element)
        {
            children.Remove(element);
        }

        public void RemoveElements(IEnumerable<Element> elements)
        {
            foreach (var e in elements.ToArray())
            {
                RemoveElement(e);
            }
        }

        public void AddElements(IEnumerable<Element> elements)
        {
            foreach (var e in elements)
            {
                children.Add(e);
            }
        }

        /// <summary>
        /// Elements are put back where their own transforms place them.
        /// </summary>
        void ResetTransforms()
        {
            foreach (var e in children)
            {
                e.SetTransform(e.Transform, true);
            }
        }

        /// <summary>
        /// Takes the new topology: the elements it holds are told their topology changed.
        /// </summary>
        void ApplyElementTopology(ElementTopology topology, bool clean, bool animated, HashSet<Element> invalidElements)
        {
            var previous = Topolgies?.RigidTopo;
            Topolgies = new AppliedTopologies(topology, Topolgies?.SoftTopo);
            if (previous != null && previous.Id == topology.Id)
            {
                return;
            }
            foreach (var e in topology.SimpleElements.Concat(topology.ComplexElements))
            {
                if (clean || invalidElements == null || !invalidElements.Contains(e))
                {
                    e.UpdateAfterTopologyChanged();
                }
            }
        }
    }
}
