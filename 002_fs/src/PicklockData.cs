using UnityEngine;

namespace fs
{
    public class PicklockData
    {
        public PicklockMethod picklockMethod;
        public LockedType lockedType;
        public int level;

        /// <summary>
        /// uid and item each serve one kind of attempt, as their comments say.
        /// </summary>
        public string uid;  // Used for object to object picklock attempts
        public InventoryItem item;   // Used for item/container from inventory
    }
}
