// Stands in for the A* Pathfinding Project's search side (namespace Pathfinding): paths, the
// per-search node data, and the AstarPath component. StartPath searches at once over the active
// graphs' nodes, through each node's own Open; as with the real component, the path's callback
// comes back later, in AstarPath's next Update, together with queued graph updates.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	/// <summary>What one search knows about a node.</summary>
	public class PathNode
	{
		public GraphNode node;
		public PathNode parent;
		public ushort pathID;
		/// <summary>Cost of the link from the parent.</summary>
		public uint cost;
		public uint G, H;
		public uint F => G + H;
	}

	public class PathHandler
	{
		readonly Dictionary<GraphNode, PathNode> m_nodes = new Dictionary<GraphNode, PathNode>();
		readonly PriorityQueue<PathNode, uint> m_open = new PriorityQueue<PathNode, uint>();

		public ushort PathID { get; private set; }

		internal void Begin()
		{
			// When the id wraps, data left from an old search would look current: it is cleared.
			if (++PathID == 0)
			{
				foreach (var pn in m_nodes.Values)
					pn.pathID = 0;
				PathID = 1;
			}
			m_open.Clear();
		}

		public PathNode GetPathNode(GraphNode node)
		{
			if (!m_nodes.TryGetValue(node, out var pn))
				m_nodes[node] = pn = new PathNode { node = node };
			return pn;
		}

		public void PushNode(PathNode node) => m_open.Enqueue(node, node.F);

		/// <summary>The open node of lowest F, skipping entries left behind by a later push of the same node.</summary>
		internal PathNode PopNode()
		{
			while (m_open.TryDequeue(out var pn, out uint f))
				if (f == pn.F)
					return pn;
			return null;
		}
	}

	public abstract class Path
	{
		public OnPathDelegate callback;
		public bool error;
		public string errorLog = "";
		public List<Vector3> vectorPath;
		public List<GraphNode> path;
		public float heuristicScale = 1f;
		protected Int3 hTarget;
		bool m_done;

		public bool IsDone() => m_done;

		/// <summary>Paths are not pooled here, so a claim keeps nothing from being reused.</summary>
		public void Claim(object o) { }

		public virtual uint CalculateHScore(GraphNode node) => (uint)((hTarget - node.position).costMagnitude * heuristicScale);
		public virtual bool CanTraverse(GraphNode node) => node.Walkable;
		public virtual uint GetTraversalCost(GraphNode node) => node.Penalty;

		internal void Error(string msg) { error = true; errorLog += msg; }

		internal void Calculate(AstarData data, PathHandler handler)
		{
			var nodes = data.AllNodes();
			if (nodes.Count == 0)
				Error("No graph nodes to search");
			else
				Search(nodes, handler);
			m_done = true;
		}

		protected abstract void Search(List<GraphNode> nodes, PathHandler handler);

		protected static GraphNode Nearest(List<GraphNode> nodes, Vector3 p)
		{
			GraphNode best = null;
			float bestSqr = float.PositiveInfinity;
			foreach (var n in nodes)
			{
				float sqr = ((Vector3)n.position - p).sqrMagnitude;
				if (n.Walkable && sqr < bestSqr) { best = n; bestSqr = sqr; }
			}
			return best;
		}

		/// <summary>
		/// Opens nodes from start in order of F; stop tells, for each node taken, whether the search
		/// ends there. Returns the node it ended at, or null when the open list ran out first.
		/// </summary>
		protected PathNode Run(GraphNode start, PathHandler handler, Func<PathNode, bool> stop)
		{
			handler.Begin();
			PathNode current = handler.GetPathNode(start);
			current.parent = null;
			current.pathID = handler.PathID;
			current.cost = 0;
			current.G = GetTraversalCost(start);
			current.H = CalculateHScore(start);
			while (current != null && !stop(current))
			{
				current.node.Open(this, current, handler);
				current = handler.PopNode();
			}
			return current;
		}

		protected void Trace(PathNode end)
		{
			path = new List<GraphNode>();
			for (var pn = end; pn != null; pn = pn.parent)
				path.Add(pn.node);
			path.Reverse();
			vectorPath = path.ConvertAll(n => (Vector3)n.position);
		}
	}

	public class ABPath : Path
	{
		public Vector3 originalStartPoint, originalEndPoint;
		public GraphNode startNode, endNode;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback)
		{
			return new ABPath { originalStartPoint = start, originalEndPoint = end, callback = callback };
		}

		protected override void Search(List<GraphNode> nodes, PathHandler handler)
		{
			startNode = Nearest(nodes, originalStartPoint);
			endNode = Nearest(nodes, originalEndPoint);
			if (startNode == null || endNode == null)
			{
				Error("Couldn't find a walkable node close to the start or end point");
				return;
			}
			hTarget = endNode.position;
			var end = Run(startNode, handler, pn => pn.node == endNode);
			if (end == null)
				Error("Searched all reachable nodes, but could not find the end node");
			else
				Trace(end);
		}
	}

	/// <summary>
	/// Runs from a point to avoid: the search spreads out from the start, and of the nodes whose G
	/// reaches searchLength (in G units: a thousand per world unit, plus penalties) but not
	/// searchLength + spread, ends at the one farthest from the point to avoid.
	/// </summary>
	public class FleePath : ABPath
	{
		public Vector3 avoid;
		public int searchLength;
		public int spread = 5000;

		public static FleePath Construct(Vector3 start, Vector3 avoid, int searchLength, OnPathDelegate callback)
		{
			return new FleePath { originalStartPoint = start, avoid = avoid, searchLength = searchLength, callback = callback };
		}

		public override uint CalculateHScore(GraphNode node) => 0;

		protected override void Search(List<GraphNode> nodes, PathHandler handler)
		{
			startNode = Nearest(nodes, originalStartPoint);
			if (startNode == null)
			{
				Error("Couldn't find a walkable node close to the start point");
				return;
			}
			PathNode chosen = null, farthest = null;
			float Away(PathNode pn) => ((Vector3)pn.node.position - avoid).sqrMagnitude;
			Run(startNode, handler, pn => {
				if (pn.G > searchLength + spread)
					return true;
				if (pn.G >= searchLength && (chosen == null || Away(pn) > Away(chosen)))
					chosen = pn;
				if (farthest == null || pn.G > farthest.G)
					farthest = pn;
				return false;
			});
			// When nothing is that far, the path goes as far as it can.
			var end = chosen ?? farthest;
			endNode = end.node;
			originalEndPoint = (Vector3)endNode.position;
			Trace(end);
		}
	}
}

/// <summary>The scene's pathfinding component; graphs made while it is active belong to it.</summary>
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public Pathfinding.AstarData astarData = new Pathfinding.AstarData();

	readonly Pathfinding.PathHandler m_handler = new Pathfinding.PathHandler();
	readonly Queue<Pathfinding.Path> m_returns = new Queue<Pathfinding.Path>();
	readonly Queue<Pathfinding.GraphUpdateObject> m_updates = new Queue<Pathfinding.GraphUpdateObject>();

	void Awake() { active = this; }

	void OnDestroy()
	{
		if (active == this)
			active = null;
	}

	public static void StartPath(Pathfinding.Path p)
	{
		if (active == null)
		{
			p.Error("There is no AstarPath component in the scene");
			return;
		}
		active.ApplyGraphUpdates();
		p.Calculate(active.astarData, active.m_handler);
		active.m_returns.Enqueue(p);
	}

	/// <summary>Queued; applied before the next search or in the next Update.</summary>
	public void UpdateGraphs(Pathfinding.GraphUpdateObject ob) => m_updates.Enqueue(ob);

	/// <summary>Searches run at once in StartPath, so no search is ever under way to wait for.</summary>
	public void BlockUntilPathQueueBlocked() { }

	void ApplyGraphUpdates()
	{
		while (m_updates.Count > 0)
		{
			var guo = m_updates.Dequeue();
			foreach (var graph in astarData.m_graphs.ToArray())
				if (graph is Pathfinding.IUpdatableGraph g)
				{
					g.UpdateAreaInit(guo);
					g.UpdateArea(guo);
				}
		}
	}

	void Update()
	{
		ApplyGraphUpdates();
		while (m_returns.Count > 0)
		{
			var p = m_returns.Dequeue();
			p.callback?.Invoke(p);
		}
	}
}
