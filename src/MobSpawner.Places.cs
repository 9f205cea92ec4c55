using System;
using UnityEngine;

namespace GrandLine
{
    public partial class MobSpawner
    {
        /// <summary>Server start: each island's NPCs, resources, stations and obstacles.</summary>
        private void SpawnPlaces() => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
    }
}
