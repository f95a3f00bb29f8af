/*
 * Adds a required integer gadget type to an item record.
 */
using UnityEngine;

namespace fs
{
    public class GadgetItemInfo : ItemInfo
    {
        /// <summary>
        /// This aliases Types.GADGET_FLASHLIGHT so that a gadgetType value can be compared with
        /// GadgetItemInfo.FLASHLIGHT.
        /// </summary>
        public const int FLASHLIGHT = Types.GADGET_FLASHLIGHT;

        protected int m_pGadgetType;

        public GadgetItemInfo(int id,ValueDictionary parameters) : base(id, parameters)
        {
            m_pGadgetType = parameters["gadget_type"].ToInt();
        }

        public int gadgetType
        {
            get { return m_pGadgetType; }
        }
    }
}
