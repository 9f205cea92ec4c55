using System;
using UnityEngine;

namespace GrandLine
{
    /// <summary>Sells its stock to pirates and buys what they bring.</summary>
    public class ShopNpc : Interactable
    {
        public override void Interact(PlayerController player) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
        public bool Sells(int itemId) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
        public int BuyPrice(ItemDef item) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
    }

    /// <summary>Keeps a pirate's things safe.</summary>
    public class BankerNpc : Interactable
    {
        public override void Interact(PlayerController player) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
    }

    /// <summary>The crew's own ship.</summary>
    public class ShipNpc : Harbour
    {
        public string OwnerFlag = "merry";
        protected override string GreetingFor(PlayerController player) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
        public override int FareTo(PlayerController player, IslandDef destination) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
        public override string Farewell(IslandDef destination) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
    }

    /// <summary>Someone who joins the crew when asked.</summary>
    public class RecruitNpc : Interactable
    {
        public string CrewId = "";
        public override void Interact(PlayerController player) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
    }

    /// <summary>Posts this island's contract and pays a finished one.</summary>
    public class BountyBoard : Interactable
    {
        public override void Interact(PlayerController player) => throw new NotImplementedException("The world and the people in it: WorldBuilder, MobSpawner's placements, ShopNpc, BankerNpc, ShipNpc, RecruitNpc, BountyBoard");
    }
}
