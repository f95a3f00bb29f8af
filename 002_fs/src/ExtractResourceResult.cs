/*
 * Carries one extraction outcome: resource items, success flag and message.
 */
using System.Collections.Generic;

namespace fs
{
    public struct ExtractResourceResult
    {
        public List<ItemData> resources;
        public bool success;
        public string message;
    }
}
