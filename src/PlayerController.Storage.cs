/*
 * Server-side storage actions for the player: moving item ids between the bag (Inventory), the
 * ship's hold (Hold), the bank (BankIds and BankCounts) and shops, plus berries between purse and
 * bank. Each server RPC runs the same guards before changing anything: the throttle check, then
 * the dead check, then index checks and a reach check (ship, shop or banker) that logs when the
 * player is too far away. Empty bag slots hold 0 and empty equipment slots hold -1. Every change
 * is made to networked lists and values, so clients see the results through replication.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace GrandLine
{
    public partial class PlayerController : Combatant
    {
        /// <summary>
        /// Any change to the equipment list, whatever its kind, redraws what the player holds.
        /// </summary>
        void OnEquipmentChanged(NetworkListEvent<int> _) => RefreshHeld();

        /// <summary>Sail to the nearest dock that has somewhere to go.
        /// Set <paramref name="islandIndex"/> to choose where you land.
        /// </summary>
        public void SailFromNearest<T>(int islandIndex) where T : Harbour
        {
            // PendingSail is set before the interaction call, so the chosen island is already in
            // place when the interaction runs.
            PendingSail = islandIndex;
            InteractNearest<T>();
        }

        // --- Hold ---------------------------------------------------------------------------
        //
        // Below-decks: a second inventory, interacted with on the ship.

        /// <summary>The ship you own, if you stand close enough to reach its hold.</summary>
        ShipNpc HoldInReach(ulong shipId)
        {
            ShipNpc ship = Find<ShipNpc>(shipId);
            // The ship must exist and carry an owner flag that this player has. Either failure
            // returns null without a message.
            if (ship == null || !HasFlag(ship.OwnerFlag)) return null;
            // Ships allow 7 units of reach, while shops and bankers allow 5.
            if (Vector3.Distance(transform.position, ship.transform.position) > 7f)
            {
                LogRpc("You've wandered off the dock.");
                return null;
            }
            return ship;
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void StowRpc(ulong shipId, int inventoryIndex)
        {
            // HoldInReach comes last, so its distance message only appears once every cheaper
            // check has passed.
            if (Throttled() || Dead.Value || !Holding(inventoryIndex) || HoldInReach(shipId) == null) return;
            if (Hold.Count >= Items.HoldSize)
            {
                LogRpc("The hold is full.");
                return;
            }
            // The id is copied into the hold before the slot is set to 0, which marks the slot
            // empty.
            Hold.Add(Inventory[inventoryIndex]);
            Inventory[inventoryIndex] = 0;
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void StowAllRpc(ulong shipId)
        {
            if (Throttled() || Dead.Value || HoldInReach(shipId) == null) return;
            int stowed = 0;
            // The loop ends at the end of the bag or as soon as the hold reaches HoldSize,
            // whichever comes first. Slots holding 0 are skipped.
            for (int i = 0; i < Inventory.Count && Hold.Count < Items.HoldSize; i++)
                if (Inventory[i] > 0) { Hold.Add(Inventory[i]); Inventory[i] = 0; stowed++; }
            // The message is chosen by what is left in the bag. For example, 5 items with room for
            // 3 stows 3 and leaves 2, so the full-hold message is shown.
            LogRpc(BagCount > 0
                ? $"You stow {stowed} things. The hold is full."
                : $"You stow {stowed} things below.");
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void TakeRpc(ulong shipId, int holdIndex)
        {
            // holdIndex is range-checked before the ship lookup, so a bad index fails with no
            // message.
            if (Throttled() || Dead.Value || holdIndex < 0 || holdIndex >= Hold.Count
                || HoldInReach(shipId) == null) return;
            if (BagFull) { LogRpc("Your bag is full."); return; }
            // BagFull was checked just above, so the item is added and then removed from the hold.
            // The item is never lost between the two lists.
            AddToBag(Hold[holdIndex]);
            Hold.RemoveAt(holdIndex);
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void TakeAllRpc(ulong shipId)
        {
            if (Throttled() || Dead.Value || HoldInReach(shipId) == null) return;
            // Always taking index 0 works because RemoveAt shifts the rest of the hold down. It
            // stops when the hold is empty or the bag is full.
            while (Hold.Count > 0 && !BagFull) { AddToBag(Hold[0]); Hold.RemoveAt(0); }
            // Items still in the hold mean the loop stopped on a full bag.
            if (Hold.Count > 0) LogRpc("Your bag is full.");
        }

        // --- Shops --------------------------------------------------------------------------

        /// <summary>The shop, if you stand close enough to its counter.</summary>
        ShopNpc ShopInReach(ulong shopId)
        {
            ShopNpc shop = Find<ShopNpc>(shopId);
            if (shop == null) return null;
            if (Vector3.Distance(transform.position, shop.transform.position) > 5f)
            {
                LogRpc("You've wandered away from the counter.");
                return null;
            }
            return shop;
        }

        /// <summary>Buy server-side: coin off your purse, item into the bag.</summary>
        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void BuyRpc(ulong shopId, int itemId)
        {
            if (Throttled() || Dead.Value) return;
            ShopNpc shop = ShopInReach(shopId);
            ItemDef def = Items.Get(itemId);
            // Sells rejects valid items that this shop does not stock.
            if (shop == null || def == null || !shop.Sells(itemId)) return;
            // Buying costs the item's full Value, while selling pays whatever shop.BuyPrice
            // returns.
            int price = def.Value;
            if (Berries.Value < price)
            {
                LogRpc($"You can't afford the {def.Name} ({price} berries).");
                return;
            }
            // Both checks run before any coin is taken, so a failed purchase leaves the purse
            // unchanged.
            if (BagFull) { LogRpc("Your bag is full."); return; }
            Berries.Value -= price;
            AddToBag(itemId);
            LogRpc($"You buy the {def.Name} for {price} berries.");
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void SellRpc(ulong shopId, int inventoryIndex)
        {
            if (Throttled() || Dead.Value || !Holding(inventoryIndex)) return;
            ShopNpc shop = ShopInReach(shopId);
            ItemDef def = Items.Get(Inventory[inventoryIndex]);
            if (shop == null || def == null) return;
            // The slot is cleared before the purse is credited, within this single server call.
            int price = shop.BuyPrice(def);
            Inventory[inventoryIndex] = 0;
            Berries.Value += price;
            LogRpc($"You sell the {def.Name} for {price} berries.");
        }

        // --- Banker: the long-term storage, at the end of your dock -------------------

        /// <summary>Tells the owning client to open the bank window for this banker.</summary>
        public void OpenBank(BankerNpc banker) => OpenBankRpc(banker.NetworkObjectId);

        [Rpc(SendTo.Owner)]
        private void OpenBankRpc(ulong bankerId)
        {
            // This runs on the owning client and does nothing when no HudController instance
            // exists.
            if (HudController.Instance != null) HudController.Instance.OpenBank(Find<BankerNpc>(bankerId));
        }

        /// <summary>The banker, if you stand close enough to the counter.</summary>
        BankerNpc BankInReach(ulong bankerId)
        {
            BankerNpc banker = Find<BankerNpc>(bankerId);
            if (banker == null) return null;
            if (Vector3.Distance(transform.position, banker.transform.position) > 5f)
            {
                LogRpc("You've wandered away from the counter.");
                return null;
            }
            return banker;
        }

        /// <summary>Stacks the item onto its bank entry, or opens a new one.
        /// False when the bank has no room for another kind of item.</summary>
        bool Bank(int itemId, int count)
        {
            // BankIds and BankCounts are parallel lists: the count for BankIds[i] lives at
            // BankCounts[i].
            int i = BankIds.IndexOf(itemId);
            // Adding in long and clamping keeps a stack from wrapping. For example, int.MaxValue -
            // 1 plus 5 stays at int.MaxValue.
            if (i >= 0) { BankCounts[i] = (int)Math.Min((long)BankCounts[i] + count, int.MaxValue); return true; }
            // Only a new kind of item needs a free entry, so stacking onto an existing entry
            // succeeds even when the bank is at BankSize.
            if (BankIds.Count >= Items.BankSize) return false;
            BankIds.Add(itemId);
            BankCounts.Add(count);
            return true;
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void DepositRpc(ulong bankerId, int bagIndex, int count)
        {
            if (Throttled() || Dead.Value || !Holding(bagIndex) || BankInReach(bankerId) == null) return;
            int itemId = Inventory[bagIndex];
            // A count of zero or less becomes Items.BagSize, enough to take every matching slot.
            int left = count <= 0 ? Items.BagSize : count;   // 0 asks for everything of the sort
            // Pass 0 only touches bagIndex, so the clicked slot is deposited first. Pass 1 then
            // takes other matching slots. For example, count 2 with bag [7,3,7,7] and bagIndex 2
            // takes slot 2, then slot 0.
            for (int pass = 0; pass < 2 && left > 0; pass++)
                for (int i = 0; i < Inventory.Count && left > 0; i++)
                    if (Inventory[i] == itemId && (pass == 1 || i == bagIndex))
                    {
                        // Items go in one at a time. When the bank is full the method returns and
                        // keeps whatever was already deposited.
                        if (!Bank(itemId, 1)) { LogRpc("Your bank is full."); return; }
                        Inventory[i] = 0; left--;
                    }
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void DepositAllRpc(ulong bankerId)
        {
            if (Throttled() || Dead.Value || BankInReach(bankerId) == null) return;
            for (int i = 0; i < Inventory.Count; i++)
                if (Inventory[i] > 0) { if (!Bank(Inventory[i], 1)) { LogRpc("Your bank is full."); return; } Inventory[i] = 0; }
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void DepositWornRpc(ulong bankerId)
        {
            if (Throttled() || Dead.Value || BankInReach(bankerId) == null) return;
            for (int i = 0; i < Equipment.Count; i++)
                if (Equipment[i] > 0) { if (!Bank(Equipment[i], 1)) { LogRpc("Your bank is full."); break; } Equipment[i] = -1; }
            RecalculateGear();
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void WithdrawRpc(ulong bankerId, int bankIndex, int count)
        {
            if (Throttled() || Dead.Value || bankIndex < 0 || bankIndex >= BankIds.Count
                || BankInReach(bankerId) == null) return;
            int avail = BankCounts[bankIndex];
            // With avail 10, ask 0 and FreeSlots 4, take is 4. The entry drops to 6 and the
            // full-bag message is logged.
            int ask = count <= 0 ? avail : count;   // 0 asks for everything of the sort
            int take = Mathf.Min(ask, avail, FreeSlots);
            if (take <= 0) { LogRpc("Your bag is full."); return; }
            int itemId = BankIds[bankIndex];
            for (int i = 0; i < take; i++) AddToBag(itemId);
            // Both lists are cut at the same index to keep them aligned, and later bank indexes
            // shift down by one.
            if (take == avail) { BankIds.RemoveAt(bankIndex); BankCounts.RemoveAt(bankIndex); }
            else BankCounts[bankIndex] = avail - take;
            // Reports a short take when the bag ran out of room, not when less was banked than asked.
            if (take < Mathf.Min(ask, avail)) LogRpc("Your bag is full.");
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void DepositBerriesRpc(ulong bankerId, int amount)
        {
            if (Throttled() || Dead.Value || BankInReach(bankerId) == null) return;
            // An amount of zero or less banks the whole purse. Larger amounts are capped at what
            // the purse holds.
            int take = amount <= 0 ? Berries.Value : Mathf.Min(amount, Berries.Value);
            if (take <= 0) return;
            // Caps the deposit so the bank total can't pass int.MaxValue. For example, a bank at
            // int.MaxValue - 100 accepts only 100 of a 500 deposit.
            take = (int)Math.Min(take, (long)int.MaxValue - BankBerries.Value);
            Berries.Value -= take;
            BankBerries.Value += take;
            LogRpc($"You bank {take:N0} berries.");
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void WithdrawBerriesRpc(ulong bankerId, int amount)
        {
            if (Throttled() || Dead.Value || BankInReach(bankerId) == null) return;
            int take = amount <= 0 ? BankBerries.Value : Mathf.Min(amount, BankBerries.Value);
            if (take <= 0) return;
            // This is the same cap as for deposits, applied to the purse so it cannot overflow.
            take = (int)Math.Min(take, (long)int.MaxValue - Berries.Value);
            BankBerries.Value -= take;
            Berries.Value += take;
            LogRpc($"You take out {take:N0} berries.");
        }

        // --- Ground items -------------------------------------------------------------------

        /// <summary>Put a dropped item into the bag; false when it's unknown or the bag is full.</summary>
        public bool TryPickUp(int itemId)
        {
            ItemDef def = Items.Get(itemId);
            if (def == null) return false;
            // A false result from AddToBag is reported as a full bag, and the caller gets false.
            if (!AddToBag(itemId))
            {
                LogRpc("Your bag is full.");
                return false;
            }
            LogRpc($"You pick up the {def.Name}.");
            return true;
        }

        /// <summary>
        /// Equipment[0] decides the attack style, and an empty list passes null to ForItem.
        /// </summary>
        protected override WeaponStyle AttackStyle => WeaponStyles.ForItem(
            Equipment.Count > 0 ? Items.Get(Equipment[0]) : null);

        /// <summary>The item (not the id) in an equipment slot.</summary>
        private ItemDef WornIn(Slot slot) => Equipment.Count > (int)slot ? Items.Get(Equipment[(int)slot]) : null;
    }
}
