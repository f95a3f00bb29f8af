/*
 * Stores a temperature bonus stamped with a logic time and a frame number.
 */
using UnityEngine;

namespace fs
{
    public struct TemperatureHitData
    {
        public float temperatureBonus;
        public float logicTime;
        public int frame;

        public TemperatureHitData(float temperature, float time, int frameNum)
        {
            this.temperatureBonus = temperature;
            this.logicTime = time;
            this.frame = frameNum;
        }
    }
}
