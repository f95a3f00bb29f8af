/*
 * A game calendar date and clock time held as separate integer fields. Nothing checks their
 * ranges, so the constructor accepts any values it is given.
 */
using UnityEngine;

namespace fs
{
    public struct GameDateTime
    {
        public int year;
        public int month;
        public int day;
        public int hour;
        public int minute;
        public int second;

        public GameDateTime(int year, int month, int day, int hour, int minute, int second)
        {
            this.year = year;
            this.month = month;
            this.day = day;
            this.hour = hour;
            this.minute = minute;
            this.second = second;
        }
    }
}
