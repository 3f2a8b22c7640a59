using System;
using System.Collections.Generic;
using System.Linq;
using Circuit.Elements;

namespace Circuit
{
	/// <summary>
	/// Links one post index of an element to a node.
	/// </summary>
	public class CircuitNodeLink
	{
		public readonly int Post;
		public readonly CircuitElm elm;

		public CircuitNodeLink (int postIndex, CircuitElm elm)
		{
			this.Post = postIndex;
			this.elm = elm;
		}
	}

	public class CircuitNode
	{
		internal int _x, _y;

		public readonly List<CircuitNodeLink> links;
		public readonly bool IsInternal;

		/// <summary>
		/// The node's index in its list, as the last analysis numbered it.
		/// </summary>
		public int Number;

		/// <summary>
		/// The link to a ground element on this node, or null when there is none.
		/// </summary>
		public CircuitNodeLink FirstGroundLink ()
		{
			return links.Find (link => link.elm is GroundElm);
		}

		public CircuitNode (int x, int y)
			: this ()
		{
			_x = x;
			_y = y;
		}

		public CircuitNode ()
		{
			links = new List<CircuitNodeLink> ();
			IsInternal = false;
		}

		public void Unlocate ()
		{
			// A position of -1,-1 marks a node that has no place on the canvas.
			_x = _y = -1;
		}

		public void AddLinkToElement (int postIndex, CircuitElm elm)
		{
			links.Add (new CircuitNodeLink (postIndex, elm));
		}

		public void RemoveLinkToElement (CircuitElm elm)
		{
			links.RemoveAll (link => link.elm == elm);
		}
	}

	public class CircuitNodeList
	{
		private readonly List<CircuitNode> _nodes;
		private readonly List<CircuitElm> _elements;

		public List<CircuitElm> Elements { get { return _elements; } }
		public List<CircuitNode> Nodes { get { return _nodes; } }

		/// <summary>
		/// Summed again on every read, so it reflects the elements currently in the list.
		/// </summary>
		public int VoltageSourceCount { get { return _elements.Sum (elm => elm.TotalExtVoltageSources); } }
		public int Count { get { return _nodes.Count; } }

		public CircuitNode this [int index] {
			get { return _nodes [index]; }
		}

		public CircuitNodeList ()
		{
			_nodes = new List<CircuitNode> ();
			_elements = new List<CircuitElm> ();
		}

		/// <summary>
		/// Lets the list give back the room it holds beyond its nodes.
		/// </summary>
		public void Optimize ()
		{
			_nodes.TrimExcess ();
		}

		public void SetGround (CircuitNode node)
		{
			// Appends the node unless it is already in the list; nothing is marked as ground.
			if (!_nodes.Contains (node))
				_nodes.Add (node);
		}

		void AddSubcircuitNodes (Circuit.Elements.SubcircuitElm sub)
		{
			// Internal subcircuit nodes have no location, and nested subcircuits add theirs
			// depth-first after the parent's.
			for (var i = 0; i < sub.subcircuitInfo.numIntNodes; ++i) {
				var n = new CircuitNode (-1, -1);
				n.Unlocate ();
				_nodes.Add (n);
			}

			foreach (var elm in sub.subcircuitInfo.elmList) {
				if (elm is Circuit.Elements.SubcircuitElm) {
					AddSubcircuitNodes ((SubcircuitElm)elm);
				}
			}
		}

		void AddElementNodes (CircuitElm elm)
		{
			int i;

			var inodes = elm.GetInternalNodeCount ();
			// Internal nodes take the post indices after the real posts: with 2 posts, the first
			// internal node is index 2. They have no place, so no post can join them.
			for (i = 0; i < inodes; i++) {
				var cn = new CircuitNode (elm.x, elm.y);
				cn.Unlocate ();
				cn.AddLinkToElement (i + elm.NPostCount, elm);
				elm.SetNode (i + elm.NPostCount, _nodes.Count);
				_nodes.Add (cn);
			}

			// allocate nodes
			int pcount = elm.NPostCount;
			for (i = 0; i < pcount; i++) {
				CircuitNode cn;

				// A single-post rail always gets a node of its own and is never merged with other
				// posts at the same spot.
				if (elm.IsRail && pcount == 1) {
					cn = new CircuitNode (elm.Post (0).X, elm.Post (0).Y) {
						links = { new CircuitNodeLink (0, elm) }
					};

					_nodes.Add (cn);

					elm.SetNode (0, _nodes.Count - 1);
				} else if ((cn = _nodes.Find (n => elm.IsSamePosition (n._x, n._y, i))) == null) {
					cn = new CircuitNode (elm.Post (i).X, elm.Post (i).Y) { links = { new CircuitNodeLink (i, elm) } };

					_nodes.Add (cn);
					elm.SetNode (i, _nodes.Count - 1);
				} else {
					cn.AddLinkToElement (i, elm);
					elm.SetNode (i, _nodes.IndexOf (cn));
				}
			}
		}

		public void AddElements (IEnumerable<CircuitElm> elements, string dependentContext)
		{
			// Elements are rebuilt from independent sources, switches, spark gaps and dependent
			// subcircuits; the source sub-elements of a dependent subcircuit are added ahead of
			// the subcircuit itself.
			_elements.Clear ();
			foreach (var elm in elements) {
				elm.ClearLinks ();
				// Reset elms' dependecy list
				elm.ReferElms.Clear ();

				if (elm is Circuit.Elements.SubcircuitElm) {
					elm.subcircuitName = ((Circuit.Elements.SubcircuitElm)elm)._SubcircuitName;
				}

				if (elm is Circuit.Elements.SubcircuitElm) {
					var sub = (Circuit.Elements.SubcircuitElm)elm;
					if (sub.isDependent) {
						foreach (var subElm in sub.subcircuitInfo.elmList) {
							if (subElm is RailElm || subElm is ACVoltageElm || subElm is SquareRailElm ||
								subElm is ClockElm || subElm is AntennaElm || subElm is VarRailElm ||
								subElm is AMElm || subElm is FMElm) {
								_elements.Add (subElm);
							}
						}
					}

					// Add dependent elms into sub stamping context
					sub.DependentContext = dependentContext;
					if (sub.isDependent) {
						// Takes a snapshot of the counts so far, so the result depends on the
						// order of the elements.
						sub.voltSources = VoltageSourceCount;
						sub.sizeIndepAndDep = _elements.Count;
					}
				}

				if (elm.IsIndependentSource || (elm is Circuit.Elements.SwitchElm) ||
					(elm is Circuit.Elements.SparkGapElm) ||
					(elm is Circuit.Elements.SubcircuitElm && ((Circuit.Elements.SubcircuitElm)elm).isDependent)) {
					_elements.Add (elm);
				}
			}

			foreach (var elm in _elements) {
				if (elm is Circuit.Elements.SubcircuitElm) {
					var sub = (Circuit.Elements.SubcircuitElm)elm;

					if (!sub.isDependent) {
						sub.AddDepElm (elements.ToList ());
					} else {
						sub.dependentElements = _elements.ToList ();
					}
				}
			}

			// Nodes are rebuilt only after the dependency lists are set up, since the loop below
			// fills every element's node indices again.
			_nodes.Clear ();

			// Ground is a node of its own, node 0, when something is tied to it: grounds, rails and
			// outputs drive their posts from it. Otherwise the first post is node 0.
			if (elements.Any (e => e is Circuit.Elements.GroundElm || Enumerable.Range (0, e.NPostCount).Any (e.HasGroundConnection)))
				SetGround (new CircuitNode (-1, -1));

			var nodeInGroundCount = 0;
			var totalNodeCount = 0;

			foreach (var elm in elements) {
				if (elm is Circuit.Elements.SubcircuitHolder)
					throw new InvalidOperationException ("Subcircuithlder should not be in elements list.");

				AddElementNodes (elm);

				if (elm is Circuit.Elements.GroundElm) {
					nodeInGroundCount++;
					totalNodeCount++;
					// The ground post keeps the node at its place; the element ties that node to
					// node 0 through a source of its own.
					continue;
				} else if (elm is Circuit.Elements.RailElm && ((Circuit.Elements.RailElm)elm).waveform == Circuit.Elements.RailElm.WaveForm.DC) {
					// A DC rail is dropped from the source list unless the dependent context
					// contains a class declaration for its subcircuit name.
					if (!dependentContext.Contains ("class " + elm.subcircuitName + " {")) {
						_elements.Remove (elm);
					}
				} else if (elm is SubcircuitElm) {
					var sub = (SubcircuitElm)elm;

					// The count moves past the external pins to the end of the list; SetGround
					// leaves the nodes already listed where they are.
					for (totalNodeCount += sub.numExternalPins; totalNodeCount < _nodes.Count; totalNodeCount++)
						SetGround (_nodes [totalNodeCount]);

					AddSubcircuitNodes (sub);

					// map subcircuit nodes
					var nets = sub.GetNetList ().GetList ();
					foreach (var net in nets) {
						if (net.pins.Count == 0)
							continue;

						var pin = net.pins [0];
						var s = (SubcircuitElm)pin.elm;

						var n = elm.SimulationNodes [pin.postIndex];

						// Each later pin of a net gets the node of the first pin of that net.
						for (var i = 1; i < net.pins.Count; i++) {
							pin = net.pins [i];
							s = (SubcircuitElm)pin.elm;

							s.SetInternalNode (pin.postIndex, n);
						}
					}
				}
			}

			for (var i = 0; i < _nodes.Count; i++)
				_nodes [i].Number = i;

			// We only have one ground node
			if (nodeInGroundCount > 1) {
				Console.WriteLine ("Node In Ground Count: " + nodeInGroundCount);
			}

			if (totalNodeCount == 0 && _nodes.Count > 0) {
				System.Diagnostics.Debug.WriteLine ("warning: Subcircuit holder were not analyzed. This might have been the result of scope changes caused by undo operations.");
			}
		}
	}
}
