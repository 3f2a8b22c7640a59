/*
 * A Group owns a collection of child elements and passes edit-mode, view-mode, reset and update
 * calls down to them. Selection is read from the children's view modes, and the cut, copy, delete,
 * duplicate and paste helpers act on that selection through SerializationHelper and
 * AddElements/RemoveElements. Physics uses a topology that is rebuilt at the start of each Update.
 * Elements reported through SetNeedsPhysicBody are gathered in a locked set, which UpdateTopology
 * reads and clears. needsTopoUpdate is raised by Assemble, Disassemble and child groups, and is
 * recomputed from whether Topolgies holds a value after a topology is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SceneKit;
using UIKit;
using Circuit2.Utilities;

namespace Circuit2.Elements
{
    public partial class Group : Element
    {
        Collection<Element> children = new Collection<Element>();

        public Collection<Element> Children
        {
            get { return children; }
            set
            {
                // The setter succeeds only while the current collection is null. With the instance
                // created by the field initialiser it throws, which keeps the constructor's
                // CollectionChanged subscription on the live collection.
                if (children != null)
                {
                    throw new Exception("Group already has an element children collection");
                }
                children = value;
            }
        }

        /// <summary>
        /// Children queued for a physics rebuild. All access locks on the set itself, both in
        /// SetNeedsPhysicBody and around the UpdateTopology call in Update.
        /// </summary>
        readonly HashSet<Element> invalidatedPhysicsElements = new HashSet<Element>();
        
        bool needsTopoUpdate;
        bool needsTopoClean;
        
        /// <summary>
        /// Pairs the rigid and soft topologies. Topolgies starts without a value, and
        /// UpdateTopology uses that to decide whether to reset transforms first.
        /// </summary>
        public struct AppliedTopologies
        {
            public ElementTopology RigidTopo;
            public ElementTopology SoftTopo;

            public AppliedTopologies(ElementTopology rigidTopo, ElementTopology softTopo)
            {
                RigidTopo = rigidTopo;
                SoftTopo = softTopo;
            }
        }
        
        [JsonIgnore]
        [InspectorIgnore]
        public AppliedTopologies? Topolgies { get; private set; }

        /// <summary>
        /// Marks every Simulatable child as body-assembled and flags a topology rebuild; other
        /// children are left alone. Disassemble mirrors this with false.
        /// </summary>
        public void Assemble()
        {
            foreach (var child in children)
            {
                if (child is Simulatable s)
                {
                    s.BodyAssembled = true;
                }
            }
            needsTopoUpdate = true;
        }

        public void Disassemble()
        {
            foreach (var child in children)
            {
                if (child is Simulatable s)
                {
                    s.BodyAssembled = false;
                }
            }
            needsTopoUpdate = true;
        }

        public Group()
        {
            // Hooked on the collection created by the initialiser, which the Children setter keeps
            // in place.
            children.CollectionChanged += HandleChildrenChanged;
        }

        protected override void BindReference(string propertyName, Entity reference, bool undoable)
        {
            base.BindReference(propertyName, reference, undoable);
            // When a child is bound under Children, its Parent is bound back to this group, so
            // both links are made together. UnbindReference removes both in the same way.
            if (reference is Element elem && propertyName == nameof(Children))
            {
                elem.BindReference(nameof(Parent), this);
            }
        }
        
        protected override void UnbindReference(string propertyName, Entity reference, bool undoable)
        {
            base.UnbindReference(propertyName, reference, undoable);
            if (reference is Element elem && propertyName == nameof(Children))
            {
                elem.UnbindReference(nameof(Parent), this);
            }
        }

        protected override void OnEditModeChanged(EditMode oldMode)
        {
            // After the base handles the change, the group's new EditMode is pushed to every
            // child.
            base.OnEditModeChanged(oldMode);
            
            foreach (var child in children)
            {
                child.UpdateEditMode(EditMode);
            }
        }

        public override void Reset(ResetOptions options)
        {
            base.Reset(options);
            foreach (var child in children)
            {
                child.Reset(options);
            }
        }

        public override void PrepareToSetViewMode(ViewMode newMode)
        {
            base.PrepareToSetViewMode(newMode);
            
            // Children are switched to Pasted only on the transition into Pasted, not when the
            // group is already pasted.
            if (CurrentViewMode != ViewMode.Pasted && newMode == ViewMode.Pasted)
            {
                foreach (var child in children)
                {
                    child.SetViewMode(ViewMode.Pasted);
                }
            }
        }
        
        public override void SetViewMode(ViewMode newMode)
        {
            // Captured before base.SetViewMode changes CurrentViewMode. Entering Editing or Pasted
            // marks every child Selected. Leaving either for another mode returns every child to
            // Normal. Any other transition leaves the children as they are.
            var oldMode = CurrentViewMode;
            
            base.SetViewMode(newMode);

            if (newMode == ViewMode.Editing || newMode == ViewMode.Pasted)
            {
                foreach (var child in children)
                {
                    child.SetViewMode(ViewMode.Selected);
                }
            }
            else
            {
                if (oldMode == ViewMode.Editing || oldMode == ViewMode.Pasted)
                {
                    foreach (var child in children)
                    {
                        child.SetViewMode(ViewMode.Normal);
                    }
                }
            }
        }

        [JsonIgnore]
        [InspectorIgnore]
        public Element[] SelectedElements
        {
            get
            {
                // A child counts if it is Selected or Pasted itself, or if it is a group with a
                // selected descendant, found recursively through HasSelectedElements. The array is
                // rebuilt on each read.
                return (from child in children let groupChild = child as Group where (child.CurrentViewMode == ViewMode.Selected || child.CurrentViewMode == ViewMode.Pasted) || (groupChild != null && groupChild.HasSelectedElements) select child).ToArray();
            }
        }

        [JsonIgnore]
        [InspectorIgnore]
        public bool HasSelectedElements => SelectedElements.Length > 0;

        public void SelectAll()
        {
            foreach (var child in children)
            {
                // Only children whose lock state allows editing are selected. A selected child
                // group does not select its own children here, because SetViewMode(Selected) does
                // not cascade.
                if (child.CanEnterEditModeBasedOnLockState)
                {
                    child.SetViewMode(ViewMode.Selected);
                }
            }
        }
        
        [InspectorIgnore]
        public void DeselectAllExcept(Element dontDeselectElement)
        {
            // The kept element is skipped wherever it appears; if it is a group, its contents are
            // not visited. Other child groups are recursed into rather than changed, so a selected
            // group stays Selected. Only direct non-group children that are Selected return to
            // Normal, and Pasted ones keep their mode.
            foreach (var child in children)
            {
                if (child == dontDeselectElement)
                {
                    continue;
                }
                if (child is Group group)
                {
                    group.DeselectAllExcept(dontDeselectElement);
                    continue;
                }
                if (child.CurrentViewMode == ViewMode.Selected)
                {
                    child.SetViewMode(ViewMode.Normal);                        
                }
            }
        }
        
        [InspectorIgnore]
        public void CutSelected()
        {
            // The selection is serialised to the clipboard before it is removed. An empty
            // selection does nothing.
            var selected = SelectedElements;
            if (selected.Length > 0)
            {
                SerializationHelper.Cut<Entity[]>(selected);
                App.Instance.PlayPasteSound();
                RemoveElements(selected);
            }
        }

        [InspectorIgnore]
        public void CopySelected()
        {
            var selected = SelectedElements;
            if (selected.Length > 0)
            {
                SerializationHelper.Copy<Entity[]>(selected);
                App.Instance.PlayPasteSound();
            }
        }

        [InspectorIgnore]
        public void DeleteSelected()
        {
            // Removes the selection without touching the clipboard.
            var selected = SelectedElements;
            if (selected.Length > 0)
            {
                App.Instance.PlayMagnetSound();
                RemoveElements(selected);
            }
        }

        [InspectorIgnore]
        public void DuplicateSelected()
        {
            // Adds clones of the selected elements to this group and leaves the originals in
            // place.
            var selected = SelectedElements;
            if (selected.Length > 0)
            {
                App.Instance.PlayPasteSound();
                AddElements(SerializationHelper.Clone(selected));
            }
        }

        [JsonIgnore]
        [InspectorIgnore]
        public bool CanPaste => true;

        public void Paste(EditContext context)
        {
            // Only the first pasted element is added. A null result or an empty array adds
            // nothing, and any further elements are not added.
            var element = SerializationHelper.Paste<Element[]>(UIPasteboard.General)?.FirstOrDefault();
            if (element != null)
            {
                App.Instance.PlayPasteSound();
                AddElements(new[] { element });
            }
        }

        public void Paste(UIPasteboard pasteboard, EditContext context)
        {
            // Same as the overload above, but reads from the given pasteboard instead of the
            // general one.
            var element = SerializationHelper.Paste<Element[]>(pasteboard)?.FirstOrDefault();
            if (element != null)
            {
                App.Instance.PlayPasteSound();
                AddElements(new[] { element });
            }
        }

        public override void Update(ref UpdateInfo info)
        {
            // Topology is rebuilt before the base and child updates, so they see the current
            // physics state. It reads and clears the invalidated set under the lock its writers take.
            lock (invalidatedPhysicsElements) UpdateTopology(Circuit.IsClean, info.Animated, info.Editor?.InvalidatedElements);
            base.Update(ref info);

            // The child list is snapshotted into updateChildren when that field is null, and
            // reused for as long as it stays set.
            if (updateChildren == null)
            {
                updateChildren = children.ToArray();
            }

            bool selfNeedsTopoUpdate = needsTopoUpdate;
            
            // With TotalPartitions above zero, this call updates only its slice of the snapshot,
            // split evenly by integer division. For example, 10 children in 3 partitions gives
            // partition 0 indexes 0..2, partition 1 indexes 3..5 and partition 2 indexes 6..9.
            // With zero or fewer partitions, every child is updated.
            var part = info.TotalPartitions;
            if (part > 0)
            {
                var begin = info.Partition * updateChildren.Length / part;
                var end = (info.Partition + 1) * updateChildren.Length / part;
                
                for (int i = begin; i < end; i++)
                {
                    var child = updateChildren[i];
                    
                    child.Update(ref info);
                    // Only exact Group instances, not subclasses, pass their flag up. The flag is
                    // read after the child's own Update, which may already have recomputed it.
                    if (child.GetType() == typeof(Group))
                    {
                        var childGroup = child as Group;
                        selfNeedsTopoUpdate |= childGroup.needsTopoUpdate;
                    }
                }
            }
            else
            {
                foreach (var child in updateChildren)
                {
                    child.Update(ref info);
                    if (child.GetType() == typeof(Group))
                    {
                        var childGroup = child as Group;
                        selfNeedsTopoUpdate |= childGroup.needsTopoUpdate;
                    }
                }
            }
            // Stays set if it was set before this loop or if any child group still needs a
            // rebuild.
            needsTopoUpdate = selfNeedsTopoUpdate;
        }

        public override void InvalidatePhysicsBody()
        {
            // Children are invalidated before the group itself.
            foreach (var child in children)
            {
                child.InvalidatePhysicsBody();
            }
            base.InvalidatePhysicsBody();
        }

        public void SetNeedsPhysicBody(Element invalidatedElement)
        {
            // Takes the same lock as Update, so queuing never overlaps the read-and-clear in
            // UpdateTopology.
            lock (invalidatedPhysicsElements)
            {
                invalidatedPhysicsElements.Add(invalidatedElement);
            }
        }

        Element[] updateChildren;

        /// <summary>
        /// If at least one child is not queued, builds the rigid topology from all children. Joints
        /// go in as joints, and children that need a physics body are split into wires and the
        /// rest. The result is applied with the clean and animated flags passed through. If every
        /// child is queued, or there are no children, a topology built from null is applied, but
        /// only while Topolgies has no value. Either applying branch clears the queue and leaves
        /// needsTopoUpdate set while Topolgies still has no value.
        /// </summary>
        void UpdateTopology(bool clean, bool animated, HashSet<Element> invalidElements)
        {
            var elmnts = children.ToArray();
            
            // Used only to test whether any child is outside the queue.
            var currElmnts = elmnts.Where(e => !invalidatedPhysicsElements.Contains(e)).ToArray();
            if (currElmnts.Length != 0)
            {
                var joints = elmnts.Where(elm => elm is Joint).Select(j => (Joint)j).ToArray();

                var nextRigidTopo = new ElementTopology(null);
                var semiElmnts = elmnts.Where(e => e.NeedsPhysicsBody);
                var semiWires = semiElmnts.Where(e => e is Wire).Select(e => (Wire)e);
                var semiFunc = semiElmnts.Where(e => !(e is Wire)).ToArray();
                nextRigidTopo = ElementTopology.CreateTopology(joints, semiWires, semiFunc, true, true);

                // Transforms are reset only before the first topology is applied.
                if (!Topolgies.HasValue)
                {
                    ResetTransforms();                    
                }
                
                ApplyElementTopology(nextRigidTopo, clean, animated, invalidElements);

                needsTopoUpdate = !Topolgies.HasValue;
                invalidatedPhysicsElements.Clear();
            }
            else if (Topolgies == null)
            {
                var rigidTopo = new ElementTopology(null);
                ApplyElementTopology(rigidTopo, clean, animated, invalidElements);
                
                needsTopoUpdate = !Topolgies.HasValue;
                invalidatedPhysicsElements.Clear();
            }
        }
    }
}
