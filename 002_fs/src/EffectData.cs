/*
 * Entity data for effects that only adds a typed view of its info as EffectInfo.
 */
using UnityEngine;


namespace fs {
public class EffectData : BaseEntityData {
    public EffectData(EffectInfo info) : base(info) {}

    public EffectInfo effectInfo {
        get {
            return baseEntityInfo as EffectInfo;
        }
    }
}
}
