using System;
using UnityEngine;

namespace GrandLine
{
    /// <summary>One row of a mob's drop table.</summary>
    [Serializable]
    public class DropEntry
    {
        public int ItemId;
        /// <summary>
        /// Independent probability per kill, from 0 to 1. The default 0.10 is a one-in-ten drop.
        /// </summary>
        [Range(0f, 1f)] public float Chance = 0.10f;
    }
}
