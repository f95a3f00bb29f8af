// Stands in for the A* Pathfinding Project's graph side (namespace Pathfinding): graphs, nodes,
// integer positions, graph updates, the path data behind AstarPath, and the serialization context
// (Pathfinding.Serialization) and JSON attribute (Pathfinding.Serialization.JsonFx) the game uses.
using System;
using System.Collections.Generic;
using System.IO;
using Pathfinding.Serialization;
using UnityEngine;

namespace Pathfinding
{
	public delegate void GraphNodeDelegate(GraphNode node);
	/// <summary>Returns false to stop the walk.</summary>
	public delegate bool GraphNodeDelegateCancelable(GraphNode node);
	public delegate void OnScanStatus(float progress);

	public enum GraphUpdateThreading { UnityThread }

	/// <summary>A position in thousandths of a world unit, as graphs store them.</summary>
	public struct Int3
	{
		public const int Precision = 1000;
		public int x, y, z;

		public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public Int3(Vector3 p) : this((int)Math.Round(p.x * Precision), (int)Math.Round(p.y * Precision), (int)Math.Round(p.z * Precision)) { }

		public long sqrMagnitude => (long)x * x + (long)y * y + (long)z * z;
		public uint costMagnitude => (uint)Math.Round(Math.Sqrt(sqrMagnitude));

		public static Int3 operator -(Int3 a, Int3 b) => new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
		public override bool Equals(object o) => o is Int3 i && i.x == x && i.y == y && i.z == z;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public static explicit operator Int3(Vector3 p) => new Int3(p);
		public static explicit operator Vector3(Int3 p) => new Vector3((float)p.x / Precision, (float)p.y / Precision, (float)p.z / Precision);
	}

	public static class VectorMath
	{
		/// <summary>Where the point projects on the line, as a factor: 0 at lineStart, 1 at lineEnd.</summary>
		public static float ClosestPointOnLineFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			Vector3 dir = lineEnd - lineStart;
			float sqr = dir.sqrMagnitude;
			return sqr <= 1e-6f ? 0f : Vector3.Dot(point - lineStart, dir) / sqr;
		}
	}

	public abstract class GraphNode
	{
		public Int3 position;
		public bool Walkable;
		/// <summary>Extra cost to enter this node.</summary>
		public uint Penalty;

		protected GraphNode(AstarPath astar) { }

		public abstract void GetConnections(GraphNodeDelegate del);
		public abstract void AddConnection(GraphNode node, uint cost);
		public abstract void RemoveConnection(GraphNode node);
		public abstract void ClearConnections(bool alsoReverse);
		/// <summary>Puts the reachable neighbours of this node into the search.</summary>
		public abstract void Open(Path path, PathNode pathNode, PathHandler handler);

		public virtual bool ContainsConnection(GraphNode node)
		{
			bool found = false;
			GetConnections(other => found |= other == node);
			return found;
		}

		public virtual void UpdateG(Path path, PathNode pathNode)
		{
			pathNode.G = pathNode.parent.G + pathNode.cost + path.GetTraversalCost(this);
		}

		/// <summary>Updates G here and down every branch of the search tree that hangs from this node.</summary>
		public virtual void UpdateRecursiveG(Path path, PathNode pathNode, PathHandler handler)
		{
			UpdateG(path, pathNode);
			handler.PushNode(pathNode);
			GetConnections(other => {
				PathNode otherPN = handler.GetPathNode(other);
				if (otherPN.parent == pathNode && otherPN.pathID == handler.PathID)
					other.UpdateRecursiveG(path, otherPN, handler);
			});
		}

		public virtual void SerializeNode(GraphSerializationContext ctx)
		{
			ctx.writer.Write(Penalty);
			ctx.writer.Write(Walkable);
		}

		public virtual void DeserializeNode(GraphSerializationContext ctx)
		{
			Penalty = ctx.reader.ReadUInt32();
			Walkable = ctx.reader.ReadBoolean();
		}

		public virtual void SerializeReferences(GraphSerializationContext ctx) { }
		public virtual void DeserializeReferences(GraphSerializationContext ctx) { }
	}

	/// <summary>A graph made while an AstarPath is active belongs to it.</summary>
	public abstract class NavGraph
	{
		public AstarPath active;

		protected NavGraph()
		{
			active = AstarPath.active;
			if (active != null)
				active.astarData.m_graphs.Add(this);
		}

		public abstract void GetNodes(GraphNodeDelegateCancelable del);
		public abstract void ScanInternal(OnScanStatus statusCallback);
		public virtual void OnDrawGizmos(bool drawNodes) { }
		public virtual void SerializeExtraInfo(GraphSerializationContext ctx) { }
		public virtual void DeserializeExtraInfo(GraphSerializationContext ctx) { }
	}

	public interface IUpdatableGraph
	{
		void UpdateArea(GraphUpdateObject o);
		void UpdateAreaInit(GraphUpdateObject o);
	}

	public class GraphUpdateObject
	{
		public Bounds bounds;
		public bool modifyWalkability;
		public bool setWalkability;

		public GraphUpdateObject(Bounds b) { bounds = b; }

		/// <summary>Called before a node changes; changes are not kept for undoing here.</summary>
		public virtual void WillUpdateNode(GraphNode node) { }
	}

	/// <summary>
	/// The graphs of an AstarPath. Serialized graphs are, in a BinaryReader's terms: the graph count,
	/// then per graph its type's full name and its own extra info, then per graph and node (in
	/// GetNodes order) the node's references. A node's identifier is its place in that order.
	/// </summary>
	public class AstarData
	{
		internal readonly List<NavGraph> m_graphs = new List<NavGraph>();

		public void DeserializeGraphs(byte[] bytes)
		{
			m_graphs.Clear();
			using var reader = new BinaryReader(new MemoryStream(bytes));
			var ctx = new GraphSerializationContext(reader, null, null);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				Type type = null;
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
					type ??= asm.GetType(name);
				var graph = (NavGraph)Activator.CreateInstance(type);
				if (!m_graphs.Contains(graph))
					m_graphs.Add(graph);
				graph.DeserializeExtraInfo(ctx);
			}
			var nodes = AllNodes();
			ctx.m_nodes = nodes;
			foreach (var node in nodes)
				node.DeserializeReferences(ctx);
		}

		internal List<GraphNode> AllNodes()
		{
			var nodes = new List<GraphNode>();
			foreach (var graph in m_graphs)
				graph.GetNodes(node => { nodes.Add(node); return true; });
			return nodes;
		}
	}
}

namespace Pathfinding.Serialization
{
	public class GraphSerializationContext
	{
		public readonly BinaryReader reader;
		public readonly BinaryWriter writer;
		internal List<GraphNode> m_nodes;

		public GraphSerializationContext(BinaryReader reader, BinaryWriter writer, List<GraphNode> nodes)
		{
			this.reader = reader;
			this.writer = writer;
			m_nodes = nodes;
		}

		public int GetNodeIdentifier(GraphNode node) => node == null ? -1 : m_nodes.IndexOf(node);
		public GraphNode GetNodeFromIdentifier(int id) => id < 0 ? null : m_nodes[id];
	}
}

namespace Pathfinding.Serialization.JsonFx
{
	/// <summary>Marks a class whose fields are serialized only where marked.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class JsonOptInAttribute : Attribute { }
}
