/*
 * The outcome of a recharge attempt: a success flag plus a message describing the result.
 */
using UnityEngine;

namespace fs
{
    public struct RechargeResult
    {
        public bool success;
        public string message;

        public RechargeResult(bool success, string message)
        {
            this.success = success;
            this.message = message;
        }
    }
}
