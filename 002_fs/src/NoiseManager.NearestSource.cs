using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	public sealed partial class NoiseManager
	{
		/// <summary>
		/// The nearest managed source the actor can hear: within the source's own noise distance,
		/// within C_MAX_NOISE_DISTANCE and within C_MAX_NOISE_DISTANCE_VERTICAL in height. Sources
		/// in the ignore list and silent sources are skipped.
		/// </summary>
		private bool TryGetNearNoiseSourceInternal(Vector3 actor, List<INoiseSource> ignoreList, out NoiseData source)
		{
			source = NoiseData.none;

			INoiseSource nearest = null;
			float nearestDistance = float.MaxValue;

			foreach (var it in m_pNoiseSources)
			{
				if (ignoreList != null && ignoreList.Contains(it))
					continue;

				float noise = it.noiseDistance;
				if (noise <= 0f)
					continue;

				Vector3 p = it.position;
				if (Mathf.Abs(p.y - actor.y) > Consts.C_MAX_NOISE_DISTANCE_VERTICAL)
					continue;

				float distance = Vector3.Distance(actor, p);
				if (distance <= noise && distance <= Consts.C_MAX_NOISE_DISTANCE && distance < nearestDistance)
				{
					nearest = it;
					nearestDistance = distance;
				}
			}

			if (nearest == null)
				return false;

			source = new NoiseData(nearest);
			return true;
		}
	}

	namespace NoisePool { }
}
