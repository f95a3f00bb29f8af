/*
 * A node type for WorldGraph that keeps its neighbours in two parallel lists: the neighbour nodes,
 * and the move costs at the same indexes. The A* search calls Open to expand this node through
 * those lists. The serializer writes the position through SerializeNode and the links through
 * SerializeReferences, and each must be read back in the same order it was written.
 */
using System.Collections.Generic ;
using UnityEngine ;

using Pathfinding ;
using Pathfinding.Serialization;

namespace fs
{
    public class WorldGraphNode : GraphNode
    {
        ///=================================================
        /// 成员字段
        ///=================================================
        #region Variables

        protected int nodeInGraphIndex;

        /// <summary>
        /// Kept index-aligned with m_pConnectionsCost; every add and remove changes both lists.
        /// </summary>
        protected List<GraphNode> m_pConnections = new List<GraphNode>();               // 连接列表
        protected List<uint> m_pConnectionsCost = new List<uint>();

        #endregion


        #region 构造函数

        public WorldGraphNode(AstarPath astar) : base(astar)
        { }

        #endregion


        /// <summary> 节点链接属性 </summary>
        /// <value> The connections count.</value>
        #region 访问器

        public int connectionsCount {
			get {
				return m_pConnections.Count;
			}
		}

        #endregion


        ///=================================================
        /// 辅助方法
        ///=================================================
        #region Methods

        // 按标准格式查询连接列表
        public override void GetConnections(GraphNodeDelegate del ) {
			for (int i = 0; i < m_pConnections.Count; i++) {
				del(m_pConnections[i]);
			}
		}

		// 添加连接，已存在时只更新连接成本
		public override void AddConnection(GraphNode node, uint cost) {
			for (int i = 0; i < m_pConnections.Count; i++) {
				if (m_pConnections[i] == node) {
					m_pConnectionsCost[i] = cost;
					return;
				}
			}

			m_pConnections.Add (node);
			m_pConnectionsCost.Add (cost);
		}
		
		public override void RemoveConnection ( GraphNode node ) {
			// Removes the link on this side only; WorldGraph.RemoveConnection removes both
			// directions.
			int index = m_pConnections.IndexOf (node);
			if (index >= 0) {
				m_pConnections.RemoveAt (index);
				m_pConnectionsCost.RemoveAt (index);
			}
		}
		
		/// <summary>
		/// Neighbours drop their link back to this node regardless of alsoReverse, then this node's
		/// own lists are cleared.
		/// </summary>
		public override void ClearConnections ( bool alsoReverse ) {
			for (int i=0;i<m_pConnections.Count;i++) {
				m_pConnections[i].RemoveConnection (this);
			}
			
			m_pConnections.Clear ();
			m_pConnectionsCost.Clear ();
		}

        public override void Open(Path path, PathNode pathNode, PathHandler handler) {
			if (m_pConnections.Count == 0) {
				return;
			}
			
			for (int i=0;i<m_pConnections.Count;i++) {
				GraphNode other = m_pConnections[i];
				// Neighbours the path may not enter are skipped.
				if (!path.CanTraverse(other)) continue;
                    
				PathNode pathOther = handler.GetPathNode(other);
				// A node whose pathID differs has not been reached by the current search yet: it
				// gets this node as parent, the link cost, a heuristic and its G, and then joins
				// the open heap.
				if (pathOther.pathID != handler.PathID) {
					pathOther.parent = pathNode;
					pathOther.pathID = handler.PathID;
					
					pathOther.cost = m_pConnectionsCost[i];
					
					pathOther.H = path.CalculateHScore (other);

                    other.UpdateG(path, pathOther);

                    handler.PushNode(pathOther);
				} else {
					//If not we can test if the path from this node to the other one is a better one then the one already used
                    uint newCost = m_pConnectionsCost[i];
					
					// For G 100, link cost 20 and no traversal cost, a neighbour with G 150 is
					// re-parented because 120 < 150, and its G is then recalculated recursively.
					if ( pathNode.G + newCost + path.GetTraversalCost(other) < pathOther.G) {
						pathOther.cost = newCost;
						
						pathOther.parent = pathNode;

						other.UpdateRecursiveG(path, pathOther, handler);
                    }
					else 
					//If not we can test if the path from the other node to this one is a better one then the one already used
					if (pathOther.G + newCost+ path.GetTraversalCost (this) < pathNode.G && other.ContainsConnection (this)) {
						pathNode.parent = pathOther;
						pathNode.cost = newCost;
						
						UpdateRecursiveG (path,pathNode,handler);
					}
				}
			}
		}
		
		public override void SerializeNode ( GraphSerializationContext ctx ) {
			base.SerializeNode (ctx);
			// The position follows the base node data as three raw Int3 integers; DeserializeNode
			// reads them in the same order.
			ctx.writer.Write (position.x);
			ctx.writer.Write (position.y);
			ctx.writer.Write (position.z);
		}
		
		public override void DeserializeNode ( GraphSerializationContext ctx ) {
			base.DeserializeNode (ctx);
			position = new Int3(ctx.reader.ReadInt32(), ctx.reader.ReadInt32(), ctx.reader.ReadInt32());
		}
		
		public override void SerializeReferences ( GraphSerializationContext ctx ) {
			if (m_pConnections.Count == 0) {
				// -1 marks a node without links; otherwise the count is followed by pairs of node
				// identifier and cost.
				ctx.writer.Write (-1);
			} else {
				ctx.writer.Write (m_pConnections.Count);
				for (int i=0;i<m_pConnections.Count;i++) {
					ctx.writer.Write (ctx.GetNodeIdentifier(m_pConnections[i]));
					ctx.writer.Write(m_pConnectionsCost[i]);
				}
			}
		}
		
		public override void DeserializeReferences ( GraphSerializationContext ctx ) {
			// The lists are replaced, so any links present before loading are discarded.
			m_pConnections = new List<GraphNode>();
			m_pConnectionsCost = new List<uint>();
			
			int count = ctx.reader.ReadInt32();
			if (count != -1) {
				for (int i=0;i<count;i++) {
					m_pConnections.Add (ctx.GetNodeFromIdentifier(ctx.reader.ReadInt32()));
					m_pConnectionsCost.Add(ctx.reader.ReadUInt32());
				}
			}
		}

        #endregion
    }
}
