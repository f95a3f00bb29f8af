using System.Collections.Generic;
using UnityEngine;

namespace fs
{
	public sealed partial class NoiseManager
	{
		/// <summary>
		/// The nearest managed source heard from the actor's position: within the source's own
		/// noise distance and the 50 unit cap, and not in the ignore list.
		/// </summary>
		private bool TryGetNearNoiseSourceInternal(Vector3 actor, List<INoiseSource> ignoreList, out NoiseData source)
		{
			source = NoiseData.none;
			float best = float.MaxValue;
			INoiseSource found = null;

			foreach (var s in m_pNoiseSources)
			{
				if (s == null || (ignoreList != null && ignoreList.Contains(s)))
					continue;
				float distance = Vector3.Distance(actor, s.position);
				if (distance <= Consts.C_MAX_NOISE_DISTANCE && distance <= s.noiseDistance && distance < best)
				{
					best = distance;
					found = s;
				}
			}

			if (found == null)
				return false;
			source = new NoiseData(found);
			return true;
		}
	}
}
