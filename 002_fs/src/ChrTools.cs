/*
 * Static helpers for melee, targeting, movement, throwing and placing, built on Unity physics
 * queries against the scene. GetMeleeHits gathers candidates with an overlap sphere that encloses
 * the attack sector. It passes each candidate to CanMeleeHit, which checks for obstacles, scores
 * angle and distance into a factor, and then the list is sorted. GetBestVisible and
 * GetClosestToLine also size an overlap sphere from a cone and confirm each pick with
 * CheckVisibility. CheckVisibility casts a grid of lines and then defers to IsHidden. No fields
 * are kept, so each result comes from the arguments and the physics queries of that call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
	public static class ChrTools
	{
		public static bool CanMeleeHit(Chr actor, Vector3 actorPivot, Entity target, int obstacleLayers, out HitObject<Entity> hitObject)
		{
			hitObject = new HitObject<Entity>();
			
			// The closest points of the two colliders give the shortest gap between them, and the
			// line across that gap is what must be free of obstacles.
			Vector3 targetPosPivot = target.collider.ClosestPointOnBounds(actorPivot);
			Vector3 actorPosPivot = actor.collider.ClosestPointOnBounds(targetPosPivot);
			
			RaycastHit hit;
			// Any obstacle on that line cancels the hit, and hitObject is left as a fresh default.
			if (Physics.Linecast(targetPosPivot, actorPosPivot, out hit, obstacleLayers))
			{
				return false;
			}
			
			// The smallest of three gaps is used: surface to surface, target surface to pivot, and
			// target center to pivot.
			float distance = Mathf.Sqrt(
				Mathf.Min(Mathf.Min(
					Vector3.SqrMagnitude(targetPosPivot - actorPosPivot),
					Vector3.SqrMagnitude(targetPosPivot - actorPivot)),
			          		Vector3.SqrMagnitude(target.center - actorPivot)));
			
			if (distance > actor.chrData.meleeHitRange)
			{
				// When still out of range, rays toward the surface point and then the center may
				// find a nearer part of the target collider. Each ray is capped at the current
				// distance, so distance can only shrink.
				Ray ray = new Ray(actorPivot, targetPosPivot - actorPivot);
				if (target.collider.Raycast(ray, out hit, distance)) {
					distance = hit.distance;
				}
				
				if (distance > actor.chrData.meleeHitRange)
				{
					ray = new Ray(actorPivot, target.center - actorPivot);
					if (target.collider.Raycast(ray, out hit, distance)) {
						distance = hit.distance;
					}
				}
			}
			
			// The attack angle spans both sides of the facing, so the angle off it is measured
			// against half of it.
			float angleFactor = Vector3.Angle(actor.faceDirectionForward, targetPosPivot - actorPosPivot) / (actor.chrData.meleeAttackAngle / 2);
			// Both factors are scaled so that 1 is the limit. For example, 30° off the facing with
			// meleeAttackAngle 90 gives 30/45 ≈ 0.67, and distance 1.5 with range 2 gives 0.75.
			float distanceFactor = distance / actor.chrData.meleeHitRange;
			
			hitObject.obj = target;
			// Lower is closer and more centered, so the example scores 0.5 × (0.67 + 0.75) ≈ 0.71.
			// hitObject is filled even when the method returns false.
			hitObject.factor = 0.5f * (angleFactor + distanceFactor);
			hitObject.hitPoint = target.collider.ClosestPointOnBounds(actorPivot);
			
			// Both the angle and the distance must be within their limits.
			return angleFactor <= 1 && distanceFactor <= 1;
		}
		
		public static List<HitObject<Entity>> GetMeleeHits(Chr actor, Vector3 actorPivot, int layer, int obstacleLayers)
		{
			Vector3 center = actor.center;
			
			float halfAngle = actor.chrData.meleeAttackAngle / 2;
			// Chord between the two ends of the sector edges, each meleeAttackRange ahead of the
			// center.
			float xsecOfCircle = Vector3.Distance(center + Quaternion.Euler(0, halfAngle, 0) * actor.faceDirectionForward * actor.chrData.meleeAttackRange,
			                                      center + Quaternion.Euler(0, -halfAngle, 0) * actor.faceDirectionForward * actor.chrData.meleeAttackRange);
			float circleRadius = Tools.CircleRadiusIsoTriangle(actor.chrData.meleeAttackRange, xsecOfCircle);
			
			// The sphere sits circleRadius ahead of the center, so its surface passes through the
			// actor's own center.
			Vector3 pos = center + actor.faceDirectionForward * circleRadius;
			
			Collider[] colliders = Physics.OverlapSphere(pos, circleRadius, layer);
			List<HitObject<Entity>> hitObjects = new List<HitObject<Entity>>(colliders.Length);
			for (int i = 0; i < colliders.Length; i++)
			{	
				Entity entity = colliders[i].gameObject.GetComponent<Entity>();
				// The actor's own colliders are skipped, and so are colliders with no Entity or
				// with canHit false.
				if (entity == actor) continue;
				
				if (entity != null && entity.canHit)
				{
					HitObject<Entity> hitObject;
					if (CanMeleeHit(actor, actorPivot, entity, obstacleLayers, out hitObject)) 
					{
						hitObjects.Add(hitObject);
					}
				}
			}
			
			// Ordered by HitObject's own default comparison.
			hitObjects.Sort();
			
			return hitObjects;
		}
		
		public static void GetRandomMovePosition(AI actor, float distance, out Vector3 pos, out Vector3 dir)
		{
			// The facing is turned about the vertical axis by the angle that Tools.RandomSignRange
			// returns.
			dir = Quaternion.Euler(0, Tools.RandomSignRange(0, 180), 0) * actor.faceDirectionForward;
			
			RaycastHit hit;
			if (Physics.Raycast(actor.center, dir, out hit, distance, Consts.LM_AI_VISIBLE_OBSTACLES))
			{
				// Stops half a dir length short of the first visible obstacle.
				pos = hit.point - dir * 0.5f;
			}
			else
			{
				pos = actor.center + dir * distance;
			}
			
			// Drops the point onto the floor below, searching down at most distance. If no floor
			// is found, pos stays where it is.
			if (Physics.Raycast(pos, Vector3.down, out hit, distance, Consts.LM_FLOOR))
			{
				pos = hit.point;
			}
			
		}
		
		public static Chr GetBestVisible(Chr actor, Vector3 dir, float range, float nearRange, float angle, int targetLayers, int obstacleLayers, bool enemyOnly = true)
		{
			Vector3 center = actor.center;
			
			// An angle above 180 is mirrored to 360 − angle. The chord is 2·range·cos(90 − half),
			// so range 10 and angle 90 give about 14.14.
			float xsecOfCircle = 2 * range * Mathf.Cos((90f - (angle > 180f ? 360f - angle : angle) / 2f) * Mathf.Deg2Rad);
			float circleRadius = Tools.CircleRadiusIsoTriangle(range, xsecOfCircle);

			HashSet<Collider> overlaps = new HashSet<Collider>(Physics.OverlapSphere(center + dir * circleRadius, circleRadius, targetLayers));
			
			// Everything within nearRange is added whatever the direction, and the HashSet drops
			// colliders found by both spheres.
			Collider[] nearOverlaps = Physics.OverlapSphere(center, nearRange, targetLayers);
			
			for (int i = 0; i < nearOverlaps.Length; i++)
			{
				overlaps.Add(nearOverlaps[i]);
			}
			
			Chr target, result = null;
			// Starts past range, so the first visible candidate within range is taken.
			float distance, minDistance = range + 1;
			
			foreach (Collider col in overlaps)
			{	
				target = col.GetComponent<Chr>();
				if (target == null || target == actor) continue;
				if (target.isDead) continue;
				
				if (enemyOnly && !actor.IsEnemy(target)) continue;
				
				distance = Vector3.Distance(center, target.center);
				
				// Since && binds tighter than ||, a visible candidate within nearRange replaces
				// the result even when it is farther. Any other candidate must be within range and
				// nearer than the best so far.
				if (distance <= nearRange || distance <= range && (result == null || distance < minDistance))
				{
					if (CheckVisibility(actor, target, obstacleLayers))
					{
						minDistance = distance;
						result = target;
					}
				}
			}
			
			return result;
		}
		
		public static Chr GetClosestToLine(Chr actor, Vector3 dir, float range, float nearRange, float angle, int targetLayers, int obstacleLayers, bool enemyOnly = true)
		{
			Vector3 actorPos = actor.center;
			float halfAngle = (angle > 180f ? 360f - angle : angle) / 2f;
			float halfAngleRad = (90f - halfAngle) * Mathf.Deg2Rad;
			
			float xsecOfCircle = 2 * range * Mathf.Cos(halfAngleRad);
			float circleRadius = Tools.CircleRadiusIsoTriangle(range, xsecOfCircle);
			
			HashSet<Collider> overlaps = new HashSet<Collider>(
				Physics.OverlapSphere(actorPos + dir * circleRadius, circleRadius, targetLayers)
				);
			
			Chr target, result = null;
			float distance, minDistance =
				range / Mathf.Cos(halfAngle * Mathf.Deg2Rad) * Mathf.Cos((90f - halfAngle) * Mathf.Deg2Rad);
			
			foreach (Collider col in overlaps)
			{	
				target = col.GetComponent<Chr>();
				
				if (target == null)
				{
					// A Trigger collider counts as its relatedObject when that object is a Chr.
					Trigger t = col.GetComponent<Trigger>();
					if (t != null)
					{
						target = t.relatedObject as Chr;
					}
				}
				
				if (target == null || target == actor || target.isDead) continue;
				
				// Enmity is tested from the target's side here, while GetBestVisible tests it from
				// the actor's side.
				if (enemyOnly && !target.IsEnemy(actor)) continue;
				
				// Distance from the target center to the segment that runs range units from the
				// actor along dir.
				distance = GetDistanceToVector(actorPos, actorPos + dir.normalized * range, target.center);
				
				// The first visible candidate is taken whatever minDistance holds. Each later one
				// must be nearer to the aim line.
				if (result == null || distance < minDistance)
				{
					if (CheckVisibility(actor, target, obstacleLayers))
					{
						minDistance = distance;
						result = target;
					}
				}
			}
			
			return result;
		}
		
		public static float GetDistanceToVector(Vector3 a, Vector3 b, Vector3 p) {
			// Return minimum distance between line segment ab and point p
			float SqLen_pa = Tools.SquaredDistance(p, a); // |p - a|^2
			float SqLen_pb = Tools.SquaredDistance(p, b); // |p - b|^2
			float SqLen_ab = Tools.SquaredDistance(a, b); // |b - a|^2		
			
			// If the angle at b is right or obtuse, b is the closest point, and the next line does
			// the same for a. When a equals b the first check holds, so the division below never
			// sees zero.
			if (SqLen_pa>=SqLen_pb+SqLen_ab) return Mathf.Sqrt(SqLen_pb);
			if (SqLen_pb>=SqLen_pa+SqLen_ab) return Mathf.Sqrt(SqLen_pa);
			
			
			float x1 = a.x - p.x, y1 = a.y - p.y, z1 = a.z - p.z;
			float x2 = b.x - p.x, y2 = b.y - p.y, z2 = b.z - p.z;
			
			// |(a−p)×(b−p)| is |ab| times the height of p above the line. For a = (0,0,0), b =
			// (2,0,0) and p = (1,1,0), the cross is (0,0,2), giving √(4/4) = 1.
			Vector3 cross = new Vector3(y1*z2 - z1*y2, -(x1*z2 - z1*x2), x1*y2 - x2*y1);
			
			return Mathf.Sqrt(Tools.SquaredDistance(cross, Vector3.zero) / SqLen_ab);
			
		}
		
		public static bool IsHidden(Chr actor, Chr target, int visibleObstacles)
		{
			IHidable hidable = target as IHidable;
			// The result depends only on whether the target implements IHidable and reports itself
			// hidden.
			if (hidable != null && hidable.isHidden)
			{
				return true;
			}
			
			return false;
		}
		
		public static bool CheckVisibility(Chr actor, Chr target, int obstacles)
		{
			if (actor == null || target == null) return false;
			// A target beyond visionDistance fails before any line is cast.
			if (Vector3.Distance(actor.center, target.center) > actor.visionDistance) return false;
			
			Bounds actorBounds = actor.bounds;
			Bounds targetBounds = target.bounds;
			
			Vector3 targetPos = target.center;
			Vector3 actorPos = actor.center;
			Vector3 direction = (targetPos - actorPos).normalized;
			
			Vector3 rightParallel = Consts.Q_RIGHT * direction;
			
			float distZ1 = actorBounds.size.z / 5f;
			float distZ2 = targetBounds.size.z / 5f;
			
			float distY2 = targetBounds.size.y / 2f / 5f;
			
			RaycastHit hit;
			
			// Up to 25 lines are cast, using 5 sideways offsets from +2 to −2 steps and 5 heights.
			// On the target side the rise reaches only 0.4 of its height, since each step is a
			// tenth of its height.
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					Vector3 shiftSelf = actorPos;
					shiftSelf.y += j * distZ1;
					shiftSelf += rightParallel * (2 - i) * distZ1;
					
					Vector3 shiftTarget = targetPos;
					shiftTarget.y += j * distY2;
					shiftTarget += rightParallel * (2 - i) * distZ2;
					
					if (!Physics.Linecast(shiftSelf, shiftTarget, out hit, obstacles))
					{
						// The first clear line decides, leaving only the hidden check.
						return !IsHidden(actor, target, obstacles);
					}
				}
			}
			
			
			return false;
		}
		
		public static BaseEntity GetMovementObstacle(Chr actor, Line path)
		{
			RaycastHit hit;
			// Only the first thing hit counts, so anything else in front of a door gives null.
			if (Physics.SphereCast(path.start, 0.1f, path.end - path.start, out hit, path.distance, Consts.LM_AI_MOVEMENT_OBSTACLES))
			{
				BaseEntity entity = hit.collider.GetComponent<BaseEntity>();
				if (entity != null && entity.type == Types.ENTITY_BASE && entity.subType == Types.BASE_DOOR)
				{
					// The type and subType check stands in for a type test before this cast.
					Door door = entity as Door;
					if (!door.isOpened)
					{
						return entity;
					}
				}
			}
			
			return null;
		}
		
		public static bool CanThrow(Chr actor, ItemInfo info, Vector3 sourcePos, Vector3 destPos, float angle, int obstacleLayer, out ThrowData throwData)
		{
			throwData = new ThrowData();
			
			Vector3 delta = destPos - sourcePos;
			float dist = delta.magnitude;
			
			// Keeps the throw between 1 and throwRange along the same direction, so a target 0.4
			// away is pushed out to 1.
			if (dist > actor.chrInfo.throwRange)
			{
				destPos = sourcePos + delta.normalized * actor.chrInfo.throwRange;
			}
			else if (dist < 1f)
			{
				destPos = sourcePos + delta.normalized * 1f;
			}
			
			// Two steps per unit plus one, so 4 units give 9.
			int steps = Mathf.RoundToInt(Vector3.Distance(sourcePos, destPos) * 2) + 1;
			
			throwData = Trajectory.CalcThrow(info.throwMass, sourcePos, destPos, steps, angle);
			if (!throwData.isValid)
			{
				return false;
			}
			
			Vector3[] trajectory = throwData.trajectory;
			
			int count = trajectory.Length;
			
			RaycastHit hit;
			for (int i = 0; i < trajectory.Length - 1; i++)
			{
				if (Physics.Linecast(trajectory[i], trajectory[i + 1], out hit, obstacleLayer))
				{
					trajectory[i + 1] = hit.point;
					// The trajectory ends at the hit point: points 0..i are kept and the hit
					// replaces i+1, so count is i+2.
					count = i + 2;
					break;
				}
			}
			
			if (count != trajectory.Length)
			{
				throwData.trajectory = new Vector3[count];
				for (int i = 0; i < count; i++)
				{
					throwData.trajectory[i] = trajectory[i];
				}
			}
			
			// A throw cut short by an obstacle still returns true, with the shorter trajectory.
			return true;
		}
		
		public static bool CanPlace(Chr actor, Entity actionActor, Vector3 worldPos, int floorLayer, int obstacleLayer, out Vector3 newActionActorPos, float placeDistance)
		{
			bool canBePlaced = false;
			
			Vector3 pos = worldPos;
			// The target is flattened to the actor's height and its horizontal reach capped at
			// placeDistance.
			pos.y = actor.position.y;
			
			Vector3 delta = pos - actor.position;
			
			if (delta.magnitude > placeDistance)
			{
				pos = actor.position + delta.normalized * placeDistance;
			}
			
			pos.y = actor.position.y;
			
			RaycastHit hit;
			
			// Casts from 1 above down to 2 below to find the floor under the spot.
			if (Physics.Linecast(pos + Vector3.up,
			                     pos + Vector3.down * 1f * 2,
			                     out hit,
			                     floorLayer))
			{
				pos = hit.point;
				// The floor must slope 20° or less and lie within 1 of the actor's height.
				if (Vector3.Angle(Vector3.up, hit.normal) <= 20f)
				{
					if (Mathf.Max(hit.point.y, actor.position.y) - Mathf.Min(hit.point.y, actor.position.y) <= 1f)
					{
						//Можно поставить на пол, т.е. на высоте вытянутой руки
						canBePlaced = true;
					}
				}
			}
			
			if (canBePlaced)
			{
				//Проверяем, можно ли поставить на текущую позицию
				
				Bounds bounds = actionActor.bounds;
				// The bounds are moved to the spot, as the object is checked where it will stand.
				bounds.center += pos - actionActor.position;
				
				Vector3 shift;
				float deltaY = actor.bounds.size.y / 8f;
				for (int i = 0; i < 8; i++)
				{
					// Eight lines from the actor to the spot, starting 0.15 up and spaced by an
					// eighth of the actor's height. Each line must miss both floor and obstacles.
					shift = new Vector3(0, 0.15f + i * deltaY , 0);
					
					if (Physics.Linecast(actor.position + shift, pos + shift, out hit, floorLayer | obstacleLayer))
					{
						canBePlaced = false;
						break;
					}
				}
				
				
				// Проверка на пересечения
				
				float overlapSphereSize = Mathf.Max(Mathf.Max(bounds.size.x, bounds.size.z), bounds.size.y) / 2f;
				
				Collider[] overlaps = Physics.OverlapSphere(pos, overlapSphereSize, obstacleLayer);
				
				for (int i = 0; i < overlaps.Length; i++)
				{
					if (overlaps[i].bounds.Intersects(bounds))
					{
						canBePlaced = false;
						break;
					}
				}
				
			}
			
			// The adjusted spot is returned even when placing fails.
			newActionActorPos = pos;
			return canBePlaced;
			
		}
		
		public static BaseObject GetObjectOnTheLine(Chr actor, Line line, int obstacleLayer)
		{
			BaseObject result = null;
			
			RaycastHit hit;
			// Gives the BaseObject of the first hit along the line, or null.
			if (Physics.Raycast(line.start, line.end - line.start, out hit, line.distance, obstacleLayer))
			{
				result = hit.collider.GetComponent<BaseObject>();
				
			}
			
			return result;
		}
		
		
		public static Faction GetDefaultEnemiesOf(Faction f)
		{
			switch (f)
			{
			// The enemies are combined as flags, and a faction not listed gets None.
			case Faction.Military: return Faction.Survivor | Faction.Monster;
			case Faction.Monster: return Faction.Survivor | Faction.Military | Faction.Animal;
			case Faction.Survivor: return Faction.Monster | Faction.Military;
			case Faction.Animal: return Faction.Survivor | Faction.Monster | Faction.Military;
			}
			
			return Faction.None;
		}
		
		public static bool IsEnemies(Chr chr1, Chr chr2, bool both = false)
		{
			if (both)
			{
				// With both set, enmity must go both ways; by default one side is enough.
				return chr1.IsEnemy(chr2) && chr2.IsEnemy(chr1);
			}
			else
			{
				return chr1.IsEnemy(chr2) || chr2.IsEnemy(chr1);
			}
			
		}
		
		public static float Distance(Chr actor, TargetData target)
		{
			// 0 is also returned for a valid target that has no target and is not a point.
			if (actor == null || target == null || !target.isValid) return 0f;
			
			if (target.hasTarget)
			{
				if (target.entity != null)
				{
					return ObjectTools.Distance2(actor, target.entity);
				}
				else
				{
					return ObjectTools.Distance(actor, target.target);
				}
			}
			else if (target.type == TargetType.Point)
			{
				return Vector3.Distance(actor.center, target.point);
			}
			
			return 0f;
		}
	}
}
