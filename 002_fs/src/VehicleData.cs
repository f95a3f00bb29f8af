/*
 * Holds a vehicle's inventory, its fixed driving parameters from VehicleInfo and a startParams
 * dictionary that carries runtime state through saves. Serialize copies velocity, fuel, state,
 * engine timer, pitch and headlights from the live Vehicle into startParams, so it needs an
 * attached vehicle. Deserialize replaces startParams with the saved dictionary.
 */
using UnityEngine;

namespace fs
{
	public class VehicleData : EntityData
	{
		private float m_pFuelCapacity = 1f;
		private ValueDictionary m_pStartParams = new ValueDictionary();

		public Vehicle vehicle { get { return entity as Vehicle; } }
		public VehicleInfo vehicleInfo { get { return entityInfo as VehicleInfo; } }
		public float temperatureBonus { get { return vehicleInfo.temperatureBonus; } }
		public float forwardSpeed { get { return vehicleInfo.forwardSpeed; } }
		public float backwardSpeed { get { return vehicleInfo.backwardSpeed; } }
		public float stopDrag { get { return vehicleInfo.stopDrag; } }
		public float brakeDrag { get { return vehicleInfo.brakeDrag; } }
		public float moveDrag { get { return vehicleInfo.moveDrag; } }
		public float fuelRate { get { return vehicleInfo.fuelRate; } }
		public float fuelCapacity { get { return m_pFuelCapacity; } }
		public ValueDictionary startParams { get { return m_pStartParams; } }

		public VehicleData(VehicleInfo info) : base(info)
		{
			m_pInventory = new Inventory(this);

			m_pFuelCapacity = info.fuelCapacity;

			// A new vehicle knows only its starting fuel; the other keys appear after the first
			// save.
			m_pStartParams["fuel"] = info.fuel;
		}

		public override Value Serialize()
		{
			var res = base.Serialize().ToDictionary();

			res["inventory"] = m_pInventory.Serialize();

			var v = vehicle;

			m_pStartParams["velocity"] = v.GetComponent<Rigidbody>().velocity;
			m_pStartParams["fuel"] = v.fuel;
			m_pStartParams["state"] = (int)v.state;
			m_pStartParams["engine_timer"] = v.engineTimerValue;
			m_pStartParams["pitch"] = v.currentPitch;
			m_pStartParams["headlights_on"] = v.isHeadlightsOn;

			res["vehicle"] = m_pStartParams.ToValue();

			return res;
		}

		public override bool Deserialize(Value value)
		{
			base.Deserialize(value);

			m_pInventory.Deserialize(value["inventory"]);

			// The loaded dictionary replaces the one built in the constructor rather than merging
			// into it.
			m_pStartParams = value["vehicle"].ToDictionary();

			return true;
		}
	}
}
