using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// <summary>An item lying where it fell. Whoever takes it gets it, if their bag has room.</summary>
    public class GroundItem : Interactable
    {
        public NetworkVariable<int> ItemId = new NetworkVariable<int>();
        /// <summary>What the item's model is painted from.</summary>
        [SerializeField] private Material look;

        public override string Verb => "Take";
        public override bool IsObject => true;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            var def = Items.Get(ItemId.Value);
            if (def != null && !Application.isBatchMode) ItemModels.Build(def, transform, look);
        }

        public override void Interact(PlayerController player)
        {
            if (IsSpawned && player.TryPickUp(ItemId.Value)) NetworkObject.Despawn();
        }
    }
}
