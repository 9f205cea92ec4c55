using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    /// <summary>Sells its stock to pirates and buys what they bring. Buying costs an item's
    /// full Value (BuyRpc); the shop pays back only BuyPrice for anything sold to it (SellRpc).</summary>
    public class ShopNpc : Interactable
    {
        [Tooltip("Item ids for sale: the rum, and the tools the work asks for (\"Shops sell them\").")]
        public List<int> Stock = new() { 2, 56, 57, 70, 72 };

        public override string Verb => "Trade";

        public override void Interact(PlayerController player)
        {
            player.Notify($"{DisplayName}: \"Have a look. Everything's fairly priced.\"");
            player.OpenShop(this);
        }

        public bool Sells(int itemId) => Stock.Contains(itemId);

        /// <summary>What the shop pays for an item: two fifths of its Value, never nothing.</summary>
        public int BuyPrice(ItemDef item) => Mathf.Max(1, item.Value * 2 / 5);
    }

    /// <summary>Keeps a pirate's things safe: the Deposit/Withdraw RPCs check the counter's reach.</summary>
    public class BankerNpc : Interactable
    {
        public override string Verb => "Bank";

        public override void Interact(PlayerController player) => player.OpenBank(this);
    }
}
