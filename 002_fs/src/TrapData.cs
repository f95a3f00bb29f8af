/*
 * Exposes a trap's damage, bleeding, burns, fractures, poisoning, temperature and lifetime
 * straight from its TrapInfo, adding no saved state beyond PropsData.
 */
using UnityEngine;

namespace fs
{
	public class TrapData : PropsData
	{
		public TrapInfo trapInfo { get { return entityInfo as TrapInfo; } }
		/// <summary>
		/// None of these values are cached or saved; each getter reads TrapInfo at the moment it is
		/// called.
		/// </summary>
		public Vector2 damage { get { return trapInfo.damage; } }
		public Vector2 bleeding { get { return trapInfo.bleeding; } }
		public Vector2 burns { get { return trapInfo.burns; } }
		public Vector2 fractures { get { return trapInfo.fractures; } }
		public Vector2 poisoning { get { return trapInfo.poisoning; } }
		public Vector2 temperature { get { return trapInfo.temperature; } }
		public float lifeTime { get { return trapInfo.lifeTime; } }

		public TrapData(TrapInfo info) : base(info)
		{
		}

		public override Value Serialize()
		{
			return base.Serialize();
		}

		public override bool Deserialize(Value value)
		{
			return base.Deserialize(value);
		}
	}
}
