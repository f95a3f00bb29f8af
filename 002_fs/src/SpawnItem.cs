/*
 * A serializable wrapper that holds one Spawn reference.
 */
using UnityEngine;
using System;

namespace fs
{
    [Serializable]
    public class SpawnItem
    {
        public Spawn spawn;

        public SpawnItem(Spawn spawn)
        {
            this.spawn = spawn;
        }
    }
}
