/*
 * Window bound to one Entity: opening assigns it and closing clears it. Each change swaps the link
 * between window and entity, then calls UpdateSlotsInfo so subclasses refresh their slot display.
 */
using UnityEngine;

namespace fs
{
public class UIEntityWindow : UIWindow
{
    protected Entity m_pSlotsEntity;

    public virtual void Open(Entity e)
    {
        base.Open();
        slotsEntity = e;
    }

    public override void Close()
    {
        slotsEntity = null;
        base.Close();
    }

    #region getters/setters

    public Entity slotsEntity
    {
        get { return m_pSlotsEntity; }
        protected set
        {
            // Assigning the same entity does nothing. Otherwise the old link is destroyed before
            // the new one is made.
            if (m_pSlotsEntity == value)
                return;

            if (m_pSlotsEntity != null)
                Tools.DestroyLink(this, m_pSlotsEntity);

            m_pSlotsEntity = value;

            if (m_pSlotsEntity != null)
                Tools.CreateLink(m_pSlotsEntity, this);

            UpdateSlotsInfo();
        }
    }

    #endregion
}
}
