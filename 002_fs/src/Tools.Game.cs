using System.Collections.Generic;

using UnityEngine;

namespace fs
{
	/// <summary>
	/// The helpers that read the game's own objects: the floors the player stands on, game time
	/// and surface materials.
	/// </summary>
	public static partial class Tools
	{
		#region Building floors

		/// <summary>
		/// Mean of the floors' ambient colours at the time of day; white without floors.
		/// </summary>
		public static Color CalcAverageBuildingAmbient(HashSet<BuildingFloorArea> floors, float time)
		{
			if (floors == null || floors.Count == 0)
				return Color.white;
			Color sum = Color.clear;
			foreach (BuildingFloorArea f in floors)
				sum += f.ambientColor.Evaluate(time);
			return sum / floors.Count;
		}

		public static float CalcAverageBuildingNoise(HashSet<BuildingFloorArea> floors)
		{
			return Average(floors, f => f.noiseDistanceFactor, 1f);
		}

		public static float CalcAverageBuildingMoveNoise(HashSet<BuildingFloorArea> floors)
		{
			return Average(floors, f => f.moveNoiseDistanceFactor, 1f);
		}

		public static float CalcAverageWindSoundVolumeFactor(HashSet<BuildingFloorArea> floors)
		{
			return Average(floors, f => f.windSoundVolumeFactor, 1f);
		}

		/// <summary>
		/// Mean warmth the floors add; 0 without floors.
		/// </summary>
		public static float CalcAverageTemperature(HashSet<BuildingFloorArea> floors)
		{
			return Average(floors, f => f.temperatureBonus, 0f);
		}

		private static float Average(HashSet<BuildingFloorArea> floors, System.Func<BuildingFloorArea, float> value, float none)
		{
			if (floors == null || floors.Count == 0)
				return none;
			float sum = 0f;
			foreach (BuildingFloorArea f in floors)
				sum += value(f);
			return sum / floors.Count;
		}

		#endregion

		/// <summary>
		/// Splits game time counted in days into calendar fields (12 months of 30 days).
		/// </summary>
		public static GameDateTime ConvertGameTime(float days)
		{
			long s = (long)((double)days * Consts.C_SECONDS_IN_DAY);
			int second = (int)(s % Consts.C_SECONDS_IN_MINUTE); s /= Consts.C_SECONDS_IN_MINUTE;
			int minute = (int)(s % Consts.C_MINUTES_IN_HOUR); s /= Consts.C_MINUTES_IN_HOUR;
			int hour = (int)(s % Consts.C_HOUR_IN_DAY); s /= Consts.C_HOUR_IN_DAY;
			int day = (int)(s % Consts.C_DAY_IN_MONTH); s /= Consts.C_DAY_IN_MONTH;
			int month = (int)(s % Consts.C_MONTH_IN_YEAR); s /= Consts.C_MONTH_IN_YEAR;
			return new GameDateTime((int)s, month, day, hour, minute, second);
		}

		/// <summary>
		/// The surface material of a collider, by its physic material.
		/// </summary>
		public static MaterialInfo GetMaterial(Collider collider, Vector3 point)
		{
			return InfoManager.GetMaterialInfo(collider == null ? null : collider.sharedMaterial);
		}
	}
}
