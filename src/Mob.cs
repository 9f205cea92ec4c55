using System;
using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// <summary>An enemy, driven by the server.</summary>
    public class Mob : Combatant
    {
        public string DisplayName = "Marine";
        public int Berries;
        public int XpReward;

        public override int DisplayLevel => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");
        public override bool PlateIsPlayer => false;
        public override int PreviewDamage(int amount, bool bypass = false) => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");
        public override void TakeDamage(int amount, Combatant from, bool bypass = false) => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");
        public void SetSelected(bool selected) => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");
        public void Expose(float seconds) => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");
    }

    /// <summary>A mob that grants a story flag to whoever defeats it.</summary>
    public class Boss : Mob
    {
        public string FlagId = "";
        public NetworkVariable<int> Wax = new NetworkVariable<int>();
    }

    /// <summary>An item lying where it fell.</summary>
    public class GroundItem : Interactable
    {
        public override void Interact(PlayerController player) => throw new NotImplementedException("Mobs and bosses, drops and ground items: Mob, Boss, GroundItem, MobSpawner");
    }
}
