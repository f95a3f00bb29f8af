/*
 * Reports one build step: whether it succeeded, whether it finished the construction, and a
 * message that UnderConstructionObject logs for the player.
 */
using UnityEngine;

namespace fs
{
    public struct BuildIterationResult
    {
        public bool success;
        public bool constructed;
        public string message;

        public BuildIterationResult(bool success, bool constructed, string message)
        {
            this.success = success;
            this.constructed = constructed;
            this.message = message;
        }
    }
}
