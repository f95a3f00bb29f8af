/*
 * Pairs a Unity terrain tree prototype with an integer index.
 */
using UnityEngine;

namespace fs
{
    public class TerrainTreeData
    {
        public TreePrototype prototype;
        public int index;

        public TerrainTreeData(TreePrototype prototype, int index)
        {
            this.prototype = prototype;
            this.index = index;
        }
    }

}
