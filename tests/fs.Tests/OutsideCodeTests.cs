using System.Collections.Generic;

using Pathfinding;
using UnityEngine;
using Xunit;

namespace fs.Tests
{
	public class OutsideCodeTests : GameTest
	{
		[Fact]
		public void PathGoesAroundABlockedNode()
		{
			// The scene's A* object; the graph made after it belongs to it, as a loaded scene's would.
			new GameObject("astar").AddComponent<AstarPath>();
			WorldGraph graph = new WorldGraph();

			// A 3 x 3 grid of nodes one unit apart, linked to their neighbours at A*'s cost of
			// 1000 per unit.
			WorldGraphNode[,] nodes = new WorldGraphNode[3, 3];
			for (int x = 0; x < 3; x++)
				for (int z = 0; z < 3; z++)
					nodes[x, z] = graph.AddNode(new Vector3(1 + x, 0, 1 + z));
			for (int x = 0; x < 3; x++)
				for (int z = 0; z < 3; z++)
				{
					if (x < 2) WorldGraph.AddConnection(nodes[x, z], nodes[x + 1, z], 1000);
					if (z < 2) WorldGraph.AddConnection(nodes[x, z], nodes[x, z + 1], 1000);
				}

			// The middle node is made unwalkable; the update is applied before the next search.
			PathManager pathManager = new GameObject("path").AddComponent<PathManager>();
			Assert.True(pathManager.UpdatePathArea(new UpdatePathData(new Bounds(new Vector3(2, 0, 2), new Vector3(0.5f, 1, 0.5f)), false)));

			Path found = null;
			ABPath p = ABPath.Construct(new Vector3(1, 0, 2), new Vector3(3, 0, 2), null);
			p.callback = result => found = result;
			AstarPath.StartPath(p);
			EngineHost.RunFrame();

			Assert.Same(p, found);
			Assert.False(p.error);
			Assert.False(nodes[1, 1].Walkable);
			List<Vector3> way = p.vectorPath;
			Assert.Equal(5, way.Count);
			Assert.Equal(new Vector3(1, 0, 2), way[0]);
			Assert.Equal(new Vector3(3, 0, 2), way[4]);
			Assert.DoesNotContain(new Vector3(2, 0, 2), way);
		}

		[Fact]
		public void SteamRefusingQuitsAndLeavesStatsInvalid()
		{
			new GameObject("steam").AddComponent<SteamworksManager>();

			Assert.True(EngineHost.quitRequested);
			Assert.False(SteamworksManager.Initialized);
			Assert.False(SteamworksManager.statsValid);
			Assert.Null(SteamworksManager.stats);
		}
	}
}
