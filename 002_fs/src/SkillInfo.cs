/*
 * Holds one skill's id, its display text set after construction, and a fixed table of ten prices
 * filled from the prices list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{
    public class SkillInfo
    {
        protected string m_pID;

        protected string m_pName;
        protected string m_pDescription;

        /// <summary>
        /// Ten slots. Entries beyond the supplied list stay 0, and the list must not hold more than
        /// ten items.
        /// </summary>
        protected int[] m_pPrices = new int[10];

        public SkillInfo(string id, ValueDictionary parameters)
        {
            m_pID = id;

            List<int> prices = parameters["prices"].ToList().ToList<int>();
            for (int i = 0; i < prices.Count; ++i)
            {
                m_pPrices[i] = prices[i];
            }
        }

        public string id
        {
            get { return m_pID; }
        }

        /// <summary>
        /// name and description are not set by the constructor and stay null until they are
        /// assigned through the setters.
        /// </summary>
        public string name
        {
            get { return m_pName; }
            set { m_pName = value; }
        }
        public string description
        {
            get { return m_pDescription; }
            set { m_pDescription = value; }
        }

        public int[] prices
        {
            get { return m_pPrices; }
        }
    }
}
