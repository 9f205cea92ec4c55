using UnityEngine;
using Unity.Collections;
using Unity.Netcode;

namespace GrandLine
{
    /// <summary>Anything a player can press E on.</summary>
    [RequireComponent(typeof(NetworkObject))]
    public abstract class Interactable : NetworkBehaviour, INameplate
    {
        public string DisplayName = "Someone";
        public float InteractRange = 2.6f;

        public NetworkVariable<FixedString32Bytes> Name = new NetworkVariable<FixedString32Bytes>();

        public abstract void Interact(PlayerController player);

        // INameplate: interactables show a name plate like NPCs.
        public Transform PlateAnchor => transform;
        public string PlateName => Name.Value.ToString();
        /// <summary>
        /// Plate HP of 0 of 0 marks this as having no health bar.
        /// </summary>
        public int PlateHp => 0;
        public int PlateMaxHp => 0;
        public bool PlateDead => false;
        public bool PlateIsPlayer => false;
        public string PlateBubble => null;
        /// <summary>The verb for pressing E here.</summary>
        public virtual string Verb => "Talk-to";
        /// <summary>Whether this is an object rather than a person.</summary>
        public virtual bool IsObject => false;

        /// <summary>Use an inventory item on this. The base answer is flavor.</summary>
        public virtual void UseItem(PlayerController player, int bagIndex)
        {
            player.Notify("Nothing interesting happens.");
        }

        public override void OnNetworkSpawn()
        {
            // Only the server writes the synced name. Clients read it once it replicates.
            if (IsServer) Name.Value = DisplayName;
            // Every peer registers its own plate, server and clients alike.
            if (OverlayController.Instance != null) OverlayController.Instance.Register(this);
        }

        public override void OnNetworkDespawn()
        {
            if (OverlayController.Instance != null) OverlayController.Instance.Unregister(this);
        }
    }

    /// <summary>Travel between islands: pressing E greets the player and opens the
    /// chart, where a destination is picked for a fare.</summary>
    public abstract class Harbour : Interactable
    {
        public const float ChartRange = 7f;

        /// <summary>What the harbour NPC says when hailed.</summary>
        protected abstract string GreetingFor(PlayerController player);

        /// <summary>The charge for a destination from this harbour, or -1 when it is
        /// closed.</summary>
        public abstract int FareTo(PlayerController player, IslandDef destination);

        /// <summary>What the harbour NPC says as you board for a destination.</summary>
        public abstract string Farewell(IslandDef destination);

        /// <summary>The island this harbour stands on: the nearest one.</summary>
        public IslandDef Here => Islands.Nearest(transform.position);

        public override string Verb => "Travel";

        public override void Interact(PlayerController player)
        {
            if (!MayUse(player)) return;
            player.Notify(GreetingFor(player));
            player.OpenChart(this);
        }

        /// <summary>Whether the player may use this harbour at all.</summary>
        protected virtual bool MayUse(PlayerController player)
        {
            return true;
        }

        /// <summary>Why the destination is closed, in the harbour NPC's voice.</summary>
        public virtual string ClosedLine(IslandDef destination) =>
            $"{DisplayName}: \"{destination.LockedLine ?? "Not today."}\"";

        /// <summary>
        /// An empty RequiredFlag means the destination is open to everyone.
        /// </summary>
        protected static bool Open(PlayerController player, IslandDef destination) =>
            string.IsNullOrEmpty(destination.RequiredFlag) || player.HasFlag(destination.RequiredFlag);
    }

    /// <summary>The ferry captain NPC.</summary>
    public class FerryNpc : Harbour
    {
        private const int FlatFare = 20;

        protected override string GreetingFor(PlayerController player) => $"{DisplayName}: \"Where to?\"";

        public override int FareTo(PlayerController player, IslandDef destination)
        {
            // A destination gated behind a story flag the player lacks is reported as closed (-1)
            // rather than priced.
            if (!Open(player, destination)) return -1;
            // A destination fare of zero or less falls back to the flat 20.
            return destination.Fare > 0 ? destination.Fare : FlatFare;
        }

        public override string Farewell(IslandDef destination) =>
            $"{DisplayName}: \"{destination.Name} it is. Mind the gulls.\"";
    }

    /// <summary>A character who grants a story flag (GrantsFlag), optionally
    /// handing over an item (GiftItemId) and optionally needing a flag first.</summary>
    public class FlagNpc : Interactable
    {
        public string GrantsFlag = "merry";

        [Tooltip("Item handed over with the flag, if any. The flag waits until there's room in the bag.")]
        public int GiftItemId;

        [TextArea] public string Greeting = "Thank you. Take this.";
        [TextArea] public string GrantLine = "";
        [TextArea] public string AlreadyLine = "Look after her.";

        [Header("Requirement")]
        public string RequiredFlag = "";
        [TextArea] public string LockedLine = "Not now.";

        public override void Interact(PlayerController player)
        {
            // The already-granted check comes first, so a player who has the flag is never told it
            // is locked or that the bag is full.
            if (player.HasFlag(GrantsFlag))
            {
                player.Notify($"{DisplayName}: \"{AlreadyLine}\"");
                return;
            }
            if (!string.IsNullOrEmpty(RequiredFlag) && !player.HasFlag(RequiredFlag))
            {
                player.Notify($"{DisplayName}: \"{LockedLine}\"");
                return;
            }
            // The flag is withheld while the bag is full, so the gift cannot be lost; talking
            // again after making room grants both.
            if (GiftItemId > 0 && player.BagFull)
            {
                player.Notify($"{DisplayName} has something for you, but your bag is full.");
                return;
            }
            player.Notify($"{DisplayName}: \"{Greeting}\"");
            // The item is given before the flag so its pickup notice shows first.
            if (GiftItemId > 0) player.TryPickUp(GiftItemId); // arrives before the flag notice
            player.GrantFlag(GrantsFlag, GrantLine);
        }
    }

}
