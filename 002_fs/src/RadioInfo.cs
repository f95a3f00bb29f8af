/*
 * Extends props info with audio clip names and energy data. Clips and energy resource are
 * optional, but energy consumption time is required. Prepare turns energy_items ids into item
 * infos, so energyItems is empty until it runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class RadioInfo : PropsInfo
    {
		protected List<string> m_pClips;
		protected float m_pEnergyConsumptionTime;
		protected List<ItemInfo> m_pEnergyItems = new List<ItemInfo>(1);
		protected float m_pEnergyResource = 1;

		public RadioInfo(int id, ValueDictionary parameters) : base(id, parameters)
		{
			// m_pClips stays null when audio_clips is absent; the clips getter turns that into an
			// empty array and otherwise returns a copy.
			ValueList clipsList = m_pParameters.GetValue<ValueList>("audio_clips", null);
			if(clipsList!=null)
			{
			    m_pClips = clipsList.ToList<string>();
			}

			m_pEnergyConsumptionTime = Tools.HoursToSeconds((float)m_pParameters["energy_consumption_time"]);
			m_pEnergyResource = m_pParameters.GetValue<float>("energy_resource", 1.0f);
		}
		
		public override void Prepare()
		{
            base.Prepare();

			// Here energy_items is read by direct indexing with no default, and ids that do not
			// resolve to an ItemInfo are skipped.
			List<int> energyItemsIDs = m_pParameters["energy_items"].ToList().ToList<int>();
			for(int i=0; i<energyItemsIDs.Count; ++i)
			{
			    ItemInfo info = InfoManager.GetInfo(energyItemsIDs[i]) as ItemInfo;
				if(info!=null) 
					m_pEnergyItems.Add(info);
			}
		}

		public float energyConsumptionTime
		{
			get
			{
				return m_pEnergyConsumptionTime;
			}
		}

		public List<ItemInfo> energyItems
		{
			get
			{
				return m_pEnergyItems;
			}
		}

		public float energyResource
		{
			get
			{
				return m_pEnergyResource;
			}
		}
		
		public string[] clips
		{
		    get
		    {
		        if(m_pClips == null)
		            return new string[0];

		        return m_pClips.ToArray();
		    }
		}
	}
}
