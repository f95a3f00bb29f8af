/*
 * Player subclass that adds no behaviour and reports its own subtype constant.
 */
using UnityEngine;

namespace fs
{
	[AddComponentMenu("Contoso Games/Player/StasMosin")]
	public class StasMosin : Player
	{
		protected override void Awake()
		{
			base.Awake();
		}

		public override int subType				{ get { return Types.PLAYER_STAS; } }
	}
}
