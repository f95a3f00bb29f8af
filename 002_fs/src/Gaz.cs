/*
 * Declares the vehicle component whose subtype is the GazM20 vehicle type.
 */
namespace fs
{
	[UnityEngine.AddComponentMenu( "Frostline Games/Vehicle/GazM20" )]
	public class Gaz : Vehicle
	{
		public override int subType { get { return Types.VEHICLE_GAZM20; } }
	}
}
