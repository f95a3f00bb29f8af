/*
 * Keeps the saved state of an AI-driven character on top of the shared character data: two
 * behaviour flags and a list of personal enemy IDs. Serialize and Deserialize call the base first
 * and then add or read their own keys, so one dictionary carries every level's data.
 * CreateBulletData builds a bullet from a weapon's stats, and Die adds random loot after the base
 * death logic has run.
 */
using System.Collections.Generic;

using UnityEngine;
namespace fs {
public class AIData : ChrData
{
    protected bool m_pAlwaysIdle;
    protected bool m_pAlwaysVisible;
    /// <summary>
    /// IDs are kept unique by AddPersonalEnemy, and personalEnemies hands out only a copy of this
    /// list.
    /// </summary>
    protected List<string> m_pPersonalEnemies = new List<string>();

    public AIData(AIInfo info) : base(info)
    {
        m_pAlwaysIdle = info.alwaysIdle;
        m_pAlwaysVisible = info.alwaysVisible;
    }

    public override Value Serialize()
    {
        ValueDictionary _out = base.Serialize().ToDictionary();
        _out["always_idle"] = m_pAlwaysIdle;
        _out["always_visible"] = m_pAlwaysVisible;
        // The key is written only when the list has entries, so an empty list leaves no
        // personal_enemies entry in the save.
        if( m_pPersonalEnemies.Count > 0 )
        {
        	ValueList _pe = new ValueList();
        	for( int i = 0; i < m_pPersonalEnemies.Count; i++ )
        		_pe.Add( new Value(m_pPersonalEnemies[i]) );
            _out["personal_enemies"] = _pe.ToValue();
        }
        return _out.ToValue();
    }

    public override bool Deserialize(Value value)
    {
        base.Deserialize(value);
        // Missing flags read back as false.
        m_pAlwaysIdle = value.GetValue<bool>("always_idle", false);
        m_pAlwaysVisible = value.GetValue<bool>("always_visible", false);
        
        ValueList _pe = null;
        // If the key is absent, the current list is kept. A saved list replaces it, and clearing
        // first stops entries from being doubled.
        if( value.TryGetValue<ValueList>("personal_enemies",ref _pe) )
        {
            m_pPersonalEnemies.Clear();  
            for( int i = 0; i < _pe.Count; i++ )
        		m_pPersonalEnemies.Add( _pe[i].ToString() );
        }
        
        return true;
    }
    
    public override BulletData CreateBulletData(WeaponItemData weapon)
    {
        WeaponItemInfo _wii = null;
        if (weapon != null)
            _wii = weapon.weaponInfo;

        // Falls back to the AI's own weapon info when no weapon is given or the weapon has no
        // info.
        if (_wii == null)
            _wii = weaponItemInfo;
            
        BulletData _bullet = ObjectTools.CreateBaseEntityData(_wii.bulletInfo) as BulletData;
        // The weapon damage is scaled for AI shots. For example, damage 20 with aiDamageMultiplier
        // 1.5 gives a bullet damage of 30.
        _bullet.damage = _wii.damage * _wii.aiDamageMultiplier;
        _bullet.accuracy = _wii.accuracy;
        _bullet.accuracyMax = _wii.accuracyMax;
        _bullet.range = _wii.range;
        _bullet.speed = _wii.bulletSpeed;
        // Without a weapon, the melee push force from the character info is used. The push radius
        // always comes from the character info.
        _bullet.pushBodyForce = weapon == null ? meleePushBodyForce : weapon.pushBodyForce;
        _bullet.pushBodyRadius = chrInfo.meleePivotHitRadius;
        return _bullet;
    }

    public override bool Die()
    {
        bool _out = base.Die();
        List<ItemData> _droppedItems;
        // Loot is added only when the entity info has a random selector and the roll returns
        // items.
        if (entityInfo.baseRandomSelector != null && ItemTools.GetRandomItems(entityInfo.baseRandomSelector, out _droppedItems))
            inventory.AddImmediately(_droppedItems);

        return _out;
    }

    public bool AddPersonalEnemy( string enemyUID )
    {
        // Null, empty and already listed IDs are refused with false.
        if( string.IsNullOrEmpty(enemyUID) || m_pPersonalEnemies.Contains(enemyUID) )
            return false;
        
        m_pPersonalEnemies.Add( enemyUID );
        return true;
    }
    
    public bool RemovePersonalEnemy( string enemyUID )
    {
        if( string.IsNullOrEmpty(enemyUID) )
            return false;
        
        return m_pPersonalEnemies.Remove( enemyUID );
    }    

    public void ClearPersonalEnemiesList()
    {
        m_pPersonalEnemies.Clear();        
    }
    
    public virtual bool IsPersonalEnemy( string enemyUID )
    {
        if( string.IsNullOrEmpty(enemyUID) )
            return false;
            
        return m_pPersonalEnemies.Contains(enemyUID);    
    }

    public AIInfo aiInfo
    {
        get { return entityInfo as AIInfo; }
    }

    public WeaponItemInfo weaponItemInfo
    {
        get { return aiInfo.weaponItemInfo; }
    }

    public AI ai
    {
        get { return entity as AI; }
    }   
    
    public bool alwaysIdle
    {
        get { return m_pAlwaysIdle; }
        set { m_pAlwaysIdle = value; }
    }
    
    public bool alwaysVisible
    {
        get { return m_pAlwaysVisible; }
        set { m_pAlwaysVisible = value; }
    }
    
    public string[] personalEnemies
    {
        // Returns a new array on each call, so editing it does not change the list.
        get { return m_pPersonalEnemies.ToArray(); }
    }

}
}
