/*
 * Holds a vehicle's movement, fuel and temperature data, all required and read by direct indexing
 * in the constructor. Prepare then looks up the energy_items ids through InfoManager, keeping only
 * ids that resolve to an ItemInfo, so energyItems is empty until Prepare runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class VehicleInfo : EntityInfo
    {
		protected float m_pForwardSpeed;
		protected float m_pBackwardSpeed;
		protected float m_pStopDrag;
		protected float m_pBrakeDrag;
		protected float m_pMoveDrag;
		protected float m_pFuelRate;
		protected float m_pFuel;
		protected float m_pFuelCapacity;
		protected float m_pTemparatureBonus;
		protected List<ItemInfo> m_pEnergyItems = new List<ItemInfo>(1);

		public VehicleInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
			// Every vehicle sets the inherited hide flag to true, regardless of its parameters.
			m_pCanHide = true;
			
			m_pForwardSpeed = (float)m_pParameters["forward_speed"];
			m_pBackwardSpeed = (float)m_pParameters["backward_speed"];
			m_pStopDrag = (float)m_pParameters["stop_drag"];
			m_pBrakeDrag = (float)m_pParameters["brake_drag"];
			m_pMoveDrag = (float)m_pParameters["move_drag"];
			m_pFuelRate = (float)m_pParameters["fuel_rate"];
			m_pFuel = (float)m_pParameters["fuel"];
			m_pFuelCapacity = (float)m_pParameters["fuel_capacity"];
			// The key read here is spelled temparature_bonus, so the data must use that spelling;
			// the getter exposes the value as temperatureBonus.
			m_pTemparatureBonus = (float)m_pParameters["temparature_bonus"];
		}
		
		public override void Prepare()
		{
            base.Prepare();

			// energy_items is required here and read without a default, and unresolved ids are
			// dropped, so the list can be shorter than the data.
			List<int> energyItemsIDs = m_pParameters["energy_items"].ToList().ToList<int>();
			for(int i=0; i<energyItemsIDs.Count; ++i)
			{
			    ItemInfo info = InfoManager.GetInfo(energyItemsIDs[i]) as ItemInfo;
				if(info!=null) 
					m_pEnergyItems.Add(info);
			}
		}

		public float temperatureBonus
		{
			get
			{
				return m_pTemparatureBonus;
			}
		}

		public float forwardSpeed
		{
		    get
		    {
		        return m_pForwardSpeed;
		    }
		}

		public float backwardSpeed
		{
		    get
		    {
		        return m_pBackwardSpeed;
		    }
		}

		public float stopDrag{ 
            get
		    {
		        return m_pStopDrag;
		    }
		 }

		 public float brakeDrag{ 
            get
		    {
		        return m_pBrakeDrag;
		    }
		 }

		 public float moveDrag{ 
            get
		    {
		        return m_pMoveDrag;
		    }
		 }

		 public float fuelRate{ 
            get
		    {
		        return m_pFuelRate;
		    }
		 }

		 public float fuel{ 
            get
		    {
		        return m_pFuel;
		    }
		 }

		 public float fuelCapacity{ 
            get
		    {
		        return m_pFuelCapacity;
		    }
		 }

		public List<ItemInfo> energyItems
		{
			get
			{
				return m_pEnergyItems;
			}
		}
	}
}
