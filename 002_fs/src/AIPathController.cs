/*
 * Turns an A* pathfinding result into a per-frame horizontal steering direction for the attached
 * character. Search requests, either straight or flee, go through AstarPath.StartPath and are held
 * as the pending path. OnPathCompleted accepts only the matching result and stores it through
 * SetPath. Each Update then advances past nearby waypoints, steers toward a point a little ahead
 * on the current segment, and clears the path once the last waypoint is close enough. Update does
 * nothing while the game is paused or the character is dead or disabled, and it restarts the
 * search whenever the character moves more than one unit in a frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

namespace fs
{
	[AddComponentMenu("Pinecrest Games/Path/AI Path Controller")]
	public sealed class AIPathController : Controller
	{
		Chr			m_pChr;

		AIPathType	m_pType				= AIPathType.None;

		ABPath		m_pPath				= null;
		ABPath		m_pNextPath			= null;

		Vector3		m_pLastPosition;
		Vector3		m_pTarget;
		Vector3		m_pPathTarget;

		/// <summary>
		/// Horizontal radius around the final waypoint inside which the path counts as finished and
		/// is cleared.
		/// </summary>
		float		m_pEndReachedDistance = 0.5f;
		/// <summary>
		/// A waypoint closer than this on the XZ plane counts as passed, and the index moves on to
		/// the next one.
		/// </summary>
		float		m_pPickNextWaypointDist = 1f;
		float		m_pSegmentYOffset	= 1f;

		/// <summary>
		/// Index into the active path's vectorPath. It is -1 when there is no path, and SetPath
		/// starts it at 0.
		/// </summary>
		int			m_pCurrentWaypointIndex = -1;

		Line		m_pCurrentPathSegment = new Line();

		Vector3		m_pTargetDirection	= Vector3.zero;

		protected override void Awake()
		{
			base.Awake();

			m_pLastPosition	= position;
			m_pChr = GetComponent<Chr>();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void OnDestroy()
		{
			ResetPath();
			ResetNextPath();
			base.OnDestroy();
		}

		void Update()
		{
			if (CoreManager.isPaused)
				return;
			if (m_pChr.isDead || !m_pChr.enable)
				return;

			if (m_pPath != null)
			{
				// delta movement larger than 1 meter?
				if (Vector3.Distance(m_pLastPosition, position) > 1)
					StartSearchPath(position, m_pTarget);

				List<Vector3> vecs = m_pPath.vectorPath;

				// wait patch
				if (m_pCurrentWaypointIndex >= vecs.Count)
				{
					// Clamps to the last waypoint so the indexing below stays in range.
					m_pCurrentWaypointIndex = vecs.Count - 1;
					GetCurrentPathSegment(out m_pCurrentPathSegment);
				}

				// Can skip several waypoints in one frame if they are all within reach. The last
				// waypoint is never skipped, so the index stays below Count.
				while (true)
				{
					if (m_pCurrentWaypointIndex < vecs.Count - 1)
					{
						if (Tools.XZSqrMagnitude(vecs[m_pCurrentWaypointIndex], position) < m_pPickNextWaypointDist * m_pPickNextWaypointDist)
						{
							m_pCurrentWaypointIndex++;
							continue;
						}
						else
						{
							GetCurrentPathSegment(out m_pCurrentPathSegment);
						}
					}
					break;
				}

				// On the first waypoint the character's own position is used as the segment start,
				// so it steers straight at that waypoint.
				Vector3 dir = CalculateTargetPoint(position, m_pCurrentWaypointIndex - 1 < 0 ? position : vecs[m_pCurrentWaypointIndex - 1], vecs[m_pCurrentWaypointIndex]) - position;
				dir.y = 0;

				if (m_pCurrentWaypointIndex == vecs.Count - 1 && dir.sqrMagnitude <= m_pEndReachedDistance * m_pEndReachedDistance)
				{
					dir = Vector3.zero;
					ResetPath();
				}

				m_pTargetDirection = dir;
			}
			else
			{
				m_pTargetDirection = Vector3.zero;
			}

			m_pLastPosition = position;
		}

		public bool StartSearchPath(Transform tr)
		{
			return StartSearchPath(tr.position);
		}

		public bool StartSearchPath(Vector3 target)
		{
			return StartSearchPath(position, target);
		}

		public bool StartSearchFleePath(Vector3 target, Animal a)
		{
			// fleeParams.x is the flee distance and fleeParams.y the spread.
			return StartSearchFleePath(position, target, a.animalInfo.fleeParams.x, a.animalInfo.fleeParams.y);
		}

		public void StopSearchPath()
		{
			ResetPath();
		}

		public bool GetCurrentPathSegment(out Line line)
		{
			line = new Line();

			List<Vector3> vs = m_pPath != null ? m_pPath.vectorPath : null;
			if (isValid && m_pCurrentWaypointIndex < vs.Count - 1)
			{
				line.start = position;
				line.start.y += m_pSegmentYOffset;
				line.end = vs[m_pCurrentWaypointIndex];
				line.end.y += m_pSegmentYOffset;
				return true;
			}

			return false;
		}

		bool StartSearchPath(Vector3 start, Vector3 end)
		{
			ABPath p = ABPath.Construct(start, end, null);
			p.callback = OnPathCompleted;

			AstarPath.StartPath(p);
			if (p.error)
			{
				return false;
			}

			// A newer request replaces the pending one, and clearing the old callback keeps the
			// older result from being applied. If the new request fails, the old pending request
			// stays in place.
			ResetNextPath();
			m_pNextPath = p;

			return true;
		}

		bool StartSearchFleePath(Vector3 pos, Vector3 fleeFrom, int fleeDistance, int spread)
		{
			FleePath p = FleePath.Construct(pos, fleeFrom, fleeDistance, null);
			p.spread = spread;
			p.callback = OnPathCompleted;

			AstarPath.StartPath(p);
			if (p.error)
			{
				return false;
			}

			ResetNextPath();
			m_pNextPath = p;

			return true;
		}

		void OnPathCompleted(Path p)
		{
			ABPath ap = p as ABPath;

			// Drops results from superseded requests. When nothing is pending, any result is
			// accepted.
			if (m_pNextPath != null && m_pNextPath != ap)
				return;

			// reset for new path
			ResetNextPath();

			if (ap.error || !ap.IsDone() || ap.vectorPath == null || ap.vectorPath.Count < 1)
			{
				return;
			}

			// A single-point path gets its start point inserted in front, so there is always a
			// segment from index 0 to 1.
			if (ap.vectorPath.Count < 2)
			{
				ap.vectorPath.Insert(0, ap.originalStartPoint);
			}
			
			SetPath(ap);
		}

		public void ResetPath()
		{
			if (m_pPath != null)
			{
				m_pPath = null;
			}

			m_pTargetDirection = Vector3.zero;
			m_pCurrentWaypointIndex = -1;
			m_pTarget = m_pLastPosition = m_pPathTarget = position;
			m_pType = AIPathType.None;
			m_pCurrentPathSegment = new Line();
		}

		void ResetNextPath()
		{
			if (m_pNextPath != null)
			{
				m_pNextPath.callback = null;
				m_pNextPath = null;
			}
		}

		void SetPath(ABPath p)
		{
			ResetPath();

			m_pPath = p;
			p.Claim(this);
			m_pCurrentWaypointIndex = 0;
			m_pLastPosition = position;
			m_pPathTarget = m_pPath.vectorPath[m_pPath.vectorPath.Count - 1];

			m_pTarget = p.originalEndPoint;
			m_pType = AIPathType.Path;

			// Fix for movement stopping (since the logic relies on the last targetDirection which would otherwise seem reached)
			Update();
		}

		/// <summary>
		/// Projects p onto segment a-b at p's height, then moves forward along the segment by one
		/// unit minus p's distance from it, stopping at b. For example, a=(0,0,0), b=(4,0,0) and
		/// p=(1,0,0.5) give factor 0.25 and distance 0.5, so the extra fraction is 0.5/4=0.125 and
		/// the result is (1.5,0,0).
		/// </summary>
		public static Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
		{
			a.y = p.y;
			b.y = p.y;

			float magn = (a - b).magnitude;
			if (magn == 0)
			{
				return a;
			}

			float closest = Mathf.Clamp01(Pathfinding.VectorMath.ClosestPointOnLineFactor(a, b, p));
			Vector3 point = (b - a) * closest + a;
			float distance = (point - p).magnitude;

			float clampedRadius = Mathf.Clamp(1f - distance, 0, 1f);
			float fraction = clampedRadius / magn;

			fraction = Mathf.Clamp(fraction + closest, 0, 1f);

			return (b - a) * fraction + a;
		}

		public override int type
		{
			get { return Types.CONTROLLER_PATHFINDER; }
		}

		public float remainingDistance
		{
			get
			{
				if (isValid)
				{
					List<Vector3> vs = m_pPath.vectorPath;
					if (m_pCurrentWaypointIndex >= 0 && m_pCurrentWaypointIndex < vs.Count)
					{
						float sum = 0f;

						// Sums segment lengths from the current waypoint to the end and leaves out
						// the distance from the character to that waypoint. With waypoints
						// (0,0,0),(3,0,0),(3,0,4) and index 0, it returns 7.
						for (int i = m_pCurrentWaypointIndex; i < vs.Count; ++i)
						{
							if (i < vs.Count - 1)
							{
								sum += Vector3.Distance(vs[i], vs[i + 1]);
							}
						}

						return sum;
					}
				}

				return 0f;
			}
		}

		public Line currentPathSegment
		{
			get { return m_pCurrentPathSegment; }
		}

		public AIPathType activePathType
		{
			get { return m_pType; }
		}

		/// <summary>
		/// True from a successful request until its result reaches OnPathCompleted.
		/// </summary>
		public bool isSearching
		{
			get { return m_pNextPath != null; }
		}
		
		public bool isValid
		{
			get { return m_pPath != null && !m_pPath.error; }
		}

		public Vector3 targetPosition
		{
			get { return m_pTarget; }
		}

		public Vector3 pathTarget
		{
			get { return m_pPathTarget; }
		}

		public Vector3 targetDirection
		{
			get { return m_pTargetDirection; }
		}

		public Vector3 currentWaypoint
		{
			get { return (isValid && m_pCurrentWaypointIndex >= 0 && m_pCurrentWaypointIndex < m_pPath.vectorPath.Count) ? m_pPath.vectorPath[ m_pCurrentWaypointIndex ] : position; }
		}
	}
}
