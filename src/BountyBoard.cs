using UnityEngine;

namespace GrandLine
{
    /// <summary>Posts this island's contract and pays a finished one. The poster asks for a
    /// number of the island's ContractTarget; a new poster goes up each time the cooldown runs out.
    /// A contract pays its kills' share of the island's ContractBounty in berries, once, and the
    /// whole ContractBounty on the pirate's head.</summary>
    public class BountyBoard : Interactable
    {
        public const float Cooldown = 15f;
        /// <summary>A poster asks for 3 to 8 kills.</summary>
        private const int Fewest = 3, Kinds = 6;

        private System.Random _rng;
        private int _count;
        private float _nextPoster;

        public override string Verb => "Read";
        public override bool IsObject => true;

        private IslandDef Here => Islands.Nearest(transform.position);

        /// <summary>Berries a finished contract of <paramref name="count"/> kills pays: a fifth of
        /// a thousandth of the island's bounty for each.</summary>
        public static int Reward(IslandDef island, int count) => island.ContractBounty / 5000 * count;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            _rng = new System.Random((int)NetworkObjectId * 4409);
            _count = Fewest + _rng.Next(Kinds);
            _nextPoster = Time.time + Cooldown;
        }

        public override void Interact(PlayerController player)
        {
            if (player.ContractDone) { Pay(player); return; }
            // A new poster, always a different count, once the old one has been up long enough.
            if (Time.time >= _nextPoster)
            {
                _count = Fewest + (_count - Fewest + 1 + _rng.Next(Kinds - 1)) % Kinds;
                _nextPoster = Time.time + Cooldown;
            }
            IslandDef here = Here;
            player.Notify($"WANTED: {here.ContractTarget} x{_count}. Reward {Reward(here, _count)} berries, bounty ฿{here.ContractBounty:N0}.");
            if (player.HasContract)
            {
                player.Notify($"You're still hunting {player.ContractTarget.Value}: {player.ContractProgress.Value} / {player.ContractCount.Value}.");
                return;
            }
            player.SetContract(here, _count);
            player.Notify("You copy down the poster. Contract accepted.");
        }

        /// <summary>Pays for the contract and clears it, so the same one never pays twice.</summary>
        private void Pay(PlayerController player)
        {
            IslandDef island = Islands.Get(player.ContractIslandId) ?? Here;
            int berries = Reward(island, player.ContractCount.Value);
            player.ClearContract();
            player.Berries.Value += berries;
            player.Notify($"Contract paid: {berries} berries.");
            player.AddBounty(island.ContractBounty);
        }
    }
}
