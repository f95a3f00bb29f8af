/*
 * A custom A* Pathfinding Project graph whose nodes are placed one by one rather than scanned:
 * ScanInternal does nothing, and callers add and remove nodes by world position. Positions are
 * snapped to a grid of nodeSize steps offset by snapPosition and must fall inside the world box.
 * The snapped point picks a bucket in m_pNodesAreas, and each WorldGraphNodeArea finds the
 * matching node by x and z and the closest height. The last constructed graph becomes the static
 * instance, which WorldGraphNodeArea uses for snapping and tolerances. Graph updates only toggle
 * the walkability of nodes near the update bounds, and serialization writes the buckets in array
 * order.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace fs
{
    // 世界导航图
    [Pathfinding.Serialization.JsonFx.JsonOptIn]
	public partial class WorldGraph : NavGraph , IUpdatableGraph
	{
        ///=================================================
        /// 常量
        ///=================================================
        #region Constants

        public const int            VERSION = 1;                                        // 序列化文件版本号

        #endregion


        ///=================================================
        /// 成员字段
        ///=================================================
        #region Variables

        private static WorldGraph   s_sceneGraph = null ;                               // 场景节点图 //

        /// <summary>
        /// Together with m_worldSize this forms the box that positions must lie in; the defaults
        /// span -500 to 500 on x and z and -10 to 10 on y.
        /// </summary>
        public Vector3              m_worldCenter = Vector3.zero ;                      // 世界中心位置 //
        public Vector3              m_worldSize = new Vector3 (1000f, 20f, 1000f);      // 世界大小 //
        /// <summary>
        /// Divisor for the bucket row and column in GetAreaIndexByPosition.
        /// </summary>
        public int                  m_nodesAreaSize = 25;                               // 节点区域大小(边长需要为节点大小的整数倍)
        public float                m_maxClimb = 0.4f;                                  // 最大攀爬高度
        public float                m_maxSlope = 65.0f;                                 // 最大坡度
        /// <summary>
        /// Threshold on the squared x-z offset, in Int3 units, below which a node counts as the
        /// same spot.
        /// </summary>
        public float                m_maxEqualNodeDistance = 0.3f;                      // 角色大小
        /// <summary>
        /// Largest height difference between a queried position and a node at the same x and z for
        /// that node to be returned.
        /// </summary>
        public float                m_minYNodeDistance = 1.5f;                          // 最小Y方向节点距离
        public float                m_nodeSize = 0.5f;                                  // 节点大小
        public Vector3              m_snapPosition = new Vector3(0.5f,0.1f,0.5f);       // 场景原始点

        /// <summary>
        /// Fixed at 1600 buckets; unused ones stay null until AddNode or RemoveNode creates them,
        /// and serialization relies on this length matching on both sides.
        /// </summary>
        public WorldGraphNodeArea[] m_pNodesAreas = new WorldGraphNodeArea[40 * 40] ;   // 区域列表

		#endregion


        ///=================================================
        /// 访问器
        ///=================================================
        #region Accessors

        // 获取单例
        public static WorldGraph instance {
			get {
				return s_sceneGraph;
			}
		}
		
		public Vector3 worldCenter {
			get {
				return m_worldCenter;
			}
		}

		public Vector3 worldSize {
			get {
				return m_worldSize;
			}
		}

		public int nodesAreaSize {
			get {
				return m_nodesAreaSize;
			}
		}

		public float maxClimb {
			get {
				return m_maxClimb;
			}
		}

		public float maxSlope {
			get {
				return m_maxSlope;
			}
		}

        public float maxEqualNodeDistance {
            get {
                return m_maxEqualNodeDistance;
            }
        }

        public float minYNodeDistance {
			get {
				return m_minYNodeDistance;
			}
		}

		public float nodeSize {
			get {
				return m_nodeSize;
			}
		}

		public Vector3 snapPosition {
			get {
				return m_snapPosition;
			}
		}

        #endregion


        ///=================================================
        /// 辅助方法
        ///=================================================
        #region Methods

        // 构造函数
        public WorldGraph()
        {
            // Each construction overwrites the static instance, so the most recently created graph
            // is the one WorldGraphNodeArea uses.
            s_sceneGraph = this;
        }

        // 获取节点列表
        public override void GetNodes(GraphNodeDelegateCancelable del) {
            // Null buckets are skipped.
            for(int t_I =0 ; t_I < m_pNodesAreas.Length ; ++t_I)
            {
				if ( m_pNodesAreas[t_I] != null )
					m_pNodesAreas[t_I].GetNodes (del);
            }

		}
		
		/// <summary>
		/// Scanning adds nothing; nodes exist only through AddNode or deserialization.
		/// </summary>
		public override void ScanInternal ( OnScanStatus statusCallback ) {
		}
		
		/** 释放此导航图中的所有节点和相关数据 */
		public void Clear () {
            // Buckets are emptied and then dropped, so later adds recreate them.
            for(int t_I = 0; t_I < m_pNodesAreas.Length ; ++t_I)
            {
				if ( m_pNodesAreas[t_I] != null ) {
					m_pNodesAreas[t_I].Clear ();
                    m_pNodesAreas[t_I] = null;
                }
            }
		}
		
		/// <summary>
		/// Updates run on the Unity main thread.
		/// </summary>
		public GraphUpdateThreading CanUpdateAsync ( GraphUpdateObject o ) { return GraphUpdateThreading.UnityThread; }

		/** 在此导航图内一致更新区域
		  * 传入的 #GraphUpdateObject 必须包含所有发生改变的节点集合
		  */
		public void UpdateAreaInit ( GraphUpdateObject guo ) {
			
		}
		
		/** 更新 graphupdateobject 边界盒区域中的节点
		  */
		public void UpdateArea (GraphUpdateObject guo) {
			
			Bounds b = guo.bounds;

			// Samples the bounds every 0.25 units, one step past the maximum: a box 1 unit wide
			// gives round(1.25 / 0.25) + 1 = 6 columns at offsets 0 to 1.25.
			int w = (int)Mathf.Round((b.size.x + 0.25f)/0.25f)+1;
			int h = (int)Mathf.Round((b.size.z + 0.25f)/0.25f)+1;
			
			Vector3 start = b.min;
			// Samples use the center height of the bounds, which GetNode then compares within
			// minYNodeDistance.
			start.y = b.center.y;
			
            // A set, so a node found from several samples is updated only once.
            HashSet<WorldGraphNode> nodes = new HashSet<WorldGraphNode>();
			for (int x=0;x<w;x++) {
				for (int z=0;z<h;z++) {
					Vector3 p = start + new Vector3(x*0.25f,0,z*0.25f);
					
                    foreach (var node in GetNearestNodes(p, 0.3f)) {
						nodes.Add (node);
                    }
                }
			}

            // Without modifyWalkability the collected nodes are left untouched.
            if ( guo.modifyWalkability )
            {
                foreach ( var node in nodes ) {

                    // 存储对象的原始属性的相关数据，以允许重置
                    guo.WillUpdateNode( node );
                    node.Walkable = guo.setWalkability;
                }
                
			}
        }

        /// <summary>
        /// Snaps pos on x and z to the node grid (steps of nodeSize from snapPosition), so equal
        /// spots give equal Int3 positions, and tells whether it lies inside the world box.
        /// </summary>
        public bool CheckAndAdjustPosition ( ref Vector3 pos ) {
            // With node size 0.5 and snap x 0.5, x = 3.3 gives (3.3 - 0.5) / 0.5 = 5.6, which
            // rounds to 6, so x becomes 3.5; y is left as is.
            pos.x = Mathf.Round((pos.x - m_snapPosition.x) / m_nodeSize) * m_nodeSize + m_snapPosition.x;
            pos.z = Mathf.Round((pos.z - m_snapPosition.z) / m_nodeSize) * m_nodeSize + m_snapPosition.z;
            // The bounds test includes y, so a position outside the world height is rejected too.
            return new Bounds(m_worldCenter, m_worldSize).Contains(pos);
        }

        public WorldGraphNode AddNode ( UnityEngine.Vector3 pos ) {
            // 阻塞模式开始直到路径查找线程允许
            active.BlockUntilPathQueueBlocked();

            if (!CheckAndAdjustPosition(ref pos))
                return null;

            var areaIndex = GetAreaIndexByPosition(pos);
			if (m_pNodesAreas[areaIndex] == null)
				m_pNodesAreas[areaIndex] = new WorldGraphNodeArea();

			// An existing node at the same snapped x and z within the height tolerance is returned
			// instead of adding a duplicate.
			var node = m_pNodesAreas[areaIndex].GetNode (pos, null);
			if (node == null) {
                node = new WorldGraphNode(active) {
                    Walkable = true,
                    position = new Int3(pos)
                };
                m_pNodesAreas[areaIndex].AddNode(node);
				return node;
			}
			return node;
		}
		
		public bool RemoveNode (Vector3 pos)
		{
			if (!CheckAndAdjustPosition(ref pos))
				return false;
		
			var areaIndex = GetAreaIndexByPosition(pos);
			// Removing from a bucket that does not exist yet creates the bucket and then reports
			// false.
			if (m_pNodesAreas[areaIndex] == null)
				m_pNodesAreas[areaIndex] = new WorldGraphNodeArea();
            return m_pNodesAreas[areaIndex].RemoveNode(pos);
		}
        
        private int GetAreaIndexByPosition(Vector3 pos)
        {
            // The index is row times m_nodesAreaSize plus column, each being the coordinate plus
            // 0.1, truncated, then divided by m_nodesAreaSize: for x 30.5 and z 60.5, (60 / 25) *
            // 25 = 50, plus 30 / 25 = 1, gives 51.
            return (int)(pos.z + 0.1f) / m_nodesAreaSize * m_nodesAreaSize + (int)(pos.x + 0.1f) / m_nodesAreaSize;
        }

		public WorldGraphNode GetNode (Vector3 pos, WorldGraphNode excludedNode) {
			if (!CheckAndAdjustPosition(ref pos))
				return null;

			var areaIndex = GetAreaIndexByPosition(pos);
			// Returns null for a position outside the world or in a bucket that was never created.
			if (m_pNodesAreas[areaIndex] != null) {
				return m_pNodesAreas[areaIndex].GetNode(pos, excludedNode);
            }
              return null;
		}
		
		/** 由给定位置的给定半径内返回所有节点
		  */
		public HashSet<WorldGraphNode> GetNearestNodes( Vector3 pos , float r){
            var nodes = new HashSet<WorldGraphNode>();

            // 半径对应的总步长
            int t_Steps = (int)Mathf.Round((r/0.25f) + 0.05f);
            
			// 起始坐标
			Vector3 p1 = pos;
			p1.x -= r;
			p1.z -= r;

			for (int x=0;x<t_Steps;x++) {
				for (int z=0;z<t_Steps;z++) {
                    // Each probe goes through GetNode, which snaps it to the node grid and checks
                    // height, so nearby probes can land on the same node; the set drops the
                    // repeats.
                    WorldGraphNode t_Node = GetNode (p1 + new Vector3(x * 0.25f, 0.0f, z * 0.25f), null);
                    if (t_Node != null)
                        nodes.Add (t_Node);
				}
			}
            return nodes;
		}

		public override void OnDrawGizmos ( bool drawNodes ) {
			if ( !drawNodes ) {
				return;
			}
		}

        #endregion


        #region 序列化 & 反序列化

        public override void SerializeExtraInfo ( Pathfinding.Serialization.GraphSerializationContext ctx ) {
			// Layout is the version, then for each of the 1600 buckets either -1 for null or 0
			// followed by the bucket's node count and nodes; DeserializeExtraInfo reads in the
			// same order.
			ctx.writer.Write(VERSION);
			for (int i=0;i<m_pNodesAreas.Length;i++) {
				if (m_pNodesAreas[i] == null) {
					ctx.writer.Write(-1);
					continue;
				}
				ctx.writer.Write(0);
				m_pNodesAreas[i].SerializeExtraInfo(ctx);
			}
		}
		
		public override void DeserializeExtraInfo ( Pathfinding.Serialization.GraphSerializationContext ctx ) {
			// The version is read to keep the stream aligned but is not compared.
			int version = ctx.reader.ReadInt32();
			
			for (int i=0;i<m_pNodesAreas.Length;i++) {
				var flag = ctx.reader.ReadInt32();
				if (flag == -1)
					continue;

				m_pNodesAreas[i] = new WorldGraphNodeArea();
				// Nodes are created against the current active AstarPath.
				m_pNodesAreas[i].DeserializeExtraInfo(ctx, active);
			}
		}

        #endregion


        ///=================================================
        /// 静态方法
        ///=================================================
        #region StaticMethod

        /** 为两个节点添加全向连接
		  * \param n1 节点1
		  * \param n2 节点2
		  * \param cost Cost for moving between the nodes
		  */
		public static void AddConnection (GraphNode n1, GraphNode n2, uint cost) {
			// Both directions get the same cost; if a link already exists, the node's
			// AddConnection only updates its cost.
			n1.AddConnection (n2, cost);
			n2.AddConnection (n1, cost);
		}

		/** 删除指定节点之间的连接
		  * \param n1 节点1
		  * \param n2 节点2
		  * \note 此方法是静态的
		  * 
		  * \see #GraphNode.RemoveConnection
		  */
		public static void RemoveConnection (GraphNode n1, GraphNode n2) {
			n1.RemoveConnection (n2);
			n2.RemoveConnection (n1);
		}

        #endregion
	}
}
