/*
 * A bucket of WorldGraph nodes, kept in a plain list and searched linearly. Lookups snap the
 * position with WorldGraph.instance, so a graph must have been constructed first, then match nodes
 * on x and z and pick the one closest in height; removing a node also unlinks it from its
 * neighbours.
 */
using System.Collections.Generic ;

namespace fs
{
    public class WorldGraphNodeArea
    {
        ///=================================================
        /// 辅助方法
        ///=================================================
        #region Methods

        // 构造函数
        public WorldGraphNodeArea()
        {}

        // 根据坐标获取节点
        public WorldGraphNode GetNode(UnityEngine.Vector3 pos, WorldGraphNode excludedNode) {
			// WorldGraph.instance must exist; the position is snapped again here.
			if (!WorldGraph.instance.CheckAndAdjustPosition(ref pos))
				return null;

			List<WorldGraphNode> objs = new List<WorldGraphNode>();

            Pathfinding.Int3 t_Pos = (Pathfinding.Int3)pos;
			t_Pos.y = 0;
			for (int t_I = 0; t_I < m_pNodes.Count; t_I++)
			{
				if (excludedNode != null && m_pNodes[t_I] == excludedNode)
					continue;
				Pathfinding.Int3 t_Pos2 = ((Pathfinding.Int3)m_pNodes[t_I].position);
				t_Pos2.y = 0;
				// y is zeroed on both points and the offsets are integers, so any difference gives
				// a squared length of at least 1; with the default threshold 0.3, only nodes at
				// exactly the same snapped x and z pass.
				if ((t_Pos - t_Pos2).sqrMagnitude < WorldGraph.instance.maxEqualNodeDistance)
				{
					objs.Add(m_pNodes[t_I]);
				}
			}
			if (objs.Count <= 0)
				return null;

			// 选取高度差最小且在允许范围内的节点
			WorldGraphNode t_Best = null;
			float t_BestDistance = float.PositiveInfinity;
			for (int t_J = 0; t_J < objs.Count; t_J++)
			{
				float t_Y = ((UnityEngine.Vector3)objs[t_J].position).y;
				// The closest node in height within minYNodeDistance wins: for a query at y 2 with
				// nodes at y 1 and y 4, the distances are 1 and 2; 2 exceeds the default 1.5, so
				// the node at y 1 is returned.
				float t_Distance = UnityEngine.Mathf.Max(pos.y, t_Y) - UnityEngine.Mathf.Min(pos.y, t_Y);
				if (t_Distance <= WorldGraph.instance.minYNodeDistance && t_Distance < t_BestDistance)
				{
					t_Best = objs[t_J];
					t_BestDistance = t_Distance;
				}
			}
			return t_Best;
		}

        // 添加节点
		public bool AddNode(WorldGraphNode node) {
			// No duplicate check here; WorldGraph.AddNode looks up an existing node first.
			m_pNodes.Add(node);
			return true;
		}

        // 遍历节点
		public void GetNodes(Pathfinding.GraphNodeDelegateCancelable del) {
			if (m_pNodes == null)
				return;

			for (int i=0;i<m_pNodes.Count;i++) {
				// A false from the delegate stops the walk through this bucket.
				if (!del (m_pNodes[i])) {
					break;
				}
			}
		}

        // 移除节点
		public bool RemoveNode(UnityEngine.Vector3 pos) {
			var node = GetNode(pos, null);
			if (node != null) {
				// Links are cleared first so that neighbours no longer point at the removed node.
				node.ClearConnections(false);
				m_pNodes.Remove(node);
                return true;
			}
            return false;
		}

		public void Clear() {
			m_pNodes.Clear();
		}

        // 序列化
		public void SerializeExtraInfo (Pathfinding.Serialization.GraphSerializationContext ctx) {
			ctx.writer.Write(m_pNodes.Count);
			for (int i=0;i<m_pNodes.Count;i++) {
				m_pNodes[i].SerializeNode(ctx);
			}
		}

        // 反序列化
		public void DeserializeExtraInfo (Pathfinding.Serialization.GraphSerializationContext ctx, AstarPath active) {
			int count = ctx.reader.ReadInt32();
			if (count <= 0)
				return;

			for (int i=0;i<count;i++) {
                WorldGraphNode node = new WorldGraphNode(active);
				// Only positions are read here; the node's links come from its
				// DeserializeReferences.
				m_pNodes.Add (node);
				node.DeserializeNode(ctx);
			}
		}

        #endregion


        ///=================================================
        /// 成员字段
        ///=================================================
        #region Variables

        private List<WorldGraphNode> m_pNodes = new List<WorldGraphNode>();                  // 节点列表

        #endregion
    }
}
