/*
 * Builds the one-at-a-time HUD windows the server asks for: shop, bank, harbour chart, smithing,
 * ship's hold and trade. Window tears down any open window, builds a frame with a title and a
 * Close button, then keeps a draw delegate that clears and refills the body, so each Open method
 * only describes its rows. Rows come from ItemLine, and every button sends an RPC on the local
 * pirate (_me) naming the counter by its NetworkObjectId, with slot or list indices copied per
 * row. The anchor and range stored here are what the reach check uses.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace GrandLine
{
    /// <summary>The windows the server opens: shop, bank, chart, smithing board, ship's hold and
    /// trade. One at a time; it closes when the pirate walks out of the counter's reach.</summary>
    public partial class HudController
    {
        private VisualElement _window;
        private Action _drawWindow;
        private Transform _windowAnchor;
        private float _windowRange;

        /// <summary>Opens a window drawn by draw now and whenever the pirate's things change.</summary>
        void Window(string name, string title, Component at, float range, Action<VisualElement> draw)
        {
            // Closing first is what keeps windows one at a time; the old frame leaves the
            // hierarchy before the new one is built.
            CloseWindow();
            // This comes after the close, so with no local pirate any open window still goes and
            // nothing new opens.
            if (_me == null) return;
            _window = Box(_windows, name, 440);
            Place(_window, left: 420, top: 90);
            var head = Row(_window);
            Text(head, title, "title", Gold).style.flexGrow = 1;
            // Only the trade window tells the server on Close; the others just vanish locally.
            Btn(head, "Close", () => { if (name == "trade") _me.TradeCancelRpc(); CloseWindow(); }, "close");
            var body = new VisualElement { name = "body" };
            _window.Add(body);
            _windowAnchor = at != null ? at.transform : null;
            // One metre of slack over the caller's range, so the hold's 7 becomes 8.
            _windowRange = range + 1f;
            // Clearing first lets the same delegate run again without stacking duplicate rows.
            _drawWindow = () => { body.Clear(); draw(body); };
            _drawWindow();
        }

        void CloseWindow()
        {
            // This is null-conditional because CloseWindow is also called when nothing is open.
            _window?.RemoveFromHierarchy();
            _window = null;
            // Dropping the delegate releases the closure that holds the removed body.
            _drawWindow = null;
            _windowAnchor = null;
        }

        /// <summary>An item line: icon, name in its grade's colour, a note, then buttons.</summary>
        static VisualElement ItemLine(VisualElement parent, int itemId, string note, params (string label, Action act)[] buttons)
        {
            ItemDef def = Items.Get(itemId);
            var row = Row(parent, "item-" + itemId);
            // An unknown id still yields an empty row, so callers such as smithing can call
            // SetEnabled on it.
            if (def == null) return row;
            Icon(row, ItemIcons.For(itemId), 20);
            Text(row, def.Name, "item", ItemDef.GradeColor(def.Grade)).style.width = 150;
            Text(row, note ?? "", "note", Dim).style.width = 110;
            // Buttons appear in the order given; with none the line is read-only, as for the other
            // side's trade offer.
            foreach (var (label, act) in buttons) Btn(row, label, act);
            return row;
        }

        public void OpenShop(ShopNpc shop)
        {
            if (shop == null) return;
            // The network id is taken once, outside the draw closure, so every redraw's buttons
            // name the same shop.
            ulong id = shop.NetworkObjectId;
            Window("shop", shop.Name.Value.ToString(), shop, 5f, body =>
            {
                Text(body, $"You have ฿{_me.Berries.Value:N0}", "berries");
                Text(body, "For sale", "heading");
                foreach (ItemDef def in Items.All)
                    if (shop.Sells(def.Id)) ItemLine(body, def.Id, $"฿{def.Value}", ("Buy", () => _me.BuyRpc(id, def.Id)));
                Text(body, "Sell from your bag", "heading");
                for (int i = 0; i < _me.Inventory.Count; i++)
                {
                    // Each button needs its own copy of the index; capturing i would give every
                    // lambda the loop's final value.
                    int slot = i;
                    // Slots whose id Items.Get does not know are skipped, so empty bag slots get
                    // no Sell line.
                    if (Items.Get(_me.Inventory[i]) is ItemDef def)
                        ItemLine(body, def.Id, $"pays ฿{shop.BuyPrice(def)}", ("Sell", () => _me.SellRpc(id, slot)));
                }
            });
        }

        public void OpenBank(BankerNpc banker)
        {
            if (banker == null) return;
            ulong id = banker.NetworkObjectId;
            Window("bank", "Bank", banker, 5f, body =>
            {
                Text(body, $"{_me.BankIds.Count}/{Items.BankSize} kinds banked   ฿{_me.BankBerries.Value:N0} banked, ฿{_me.Berries.Value:N0} on you", "berries");
                var money = Row(body);
                var amount = new TextField("Berries") { name = "amount" };
                money.Add(amount);
                Btn(money, "Deposit", () => _me.DepositBerriesRpc(id, Amount(amount)), "deposit-berries");
                Btn(money, "Withdraw", () => _me.WithdrawBerriesRpc(id, Amount(amount)), "withdraw-berries");
                var all = Row(body);
                Btn(all, "Deposit bag", () => _me.DepositAllRpc(id), "deposit-all");
                Btn(all, "Deposit worn", () => _me.DepositWornRpc(id), "deposit-worn");
                Text(body, "In the bank", "heading");
                for (int i = 0; i < _me.BankIds.Count; i++)
                {
                    int index = i;
                    // A count of 0 asks for the whole stack, matching the "all" meaning of a zero
                    // Amount.
                    ItemLine(body, _me.BankIds[i], $"× {_me.BankCounts[i]:N0}", ("Take 1", () => _me.WithdrawRpc(id, index, 1)), ("Take all", () => _me.WithdrawRpc(id, index, 0)));
                }
                Text(body, "In your bag", "heading");
                for (int i = 0; i < _me.Inventory.Count; i++)
                {
                    int slot = i;
                    // Holding filters out empty slots; the slot index passed on is still the real
                    // bag position.
                    if (_me.Holding(i))
                        ItemLine(body, _me.Inventory[i], "", ("Bank 1", () => _me.DepositRpc(id, slot, 1)), ("Bank all", () => _me.DepositRpc(id, slot, 0)));
                }
            });
        }

        /// <summary>A typed amount; blank or unreadable is 0, which the server takes as "all".</summary>
        static int Amount(TextField field) => int.TryParse(field.value.Trim().Replace(",", ""), out int n) && n > 0 ? n : 0;

        /// <summary>Where this harbour sails and for what: -2 is here, -1 closed, else the fare.</summary>
        public void OpenChart(Harbour harbour, int[] fares)
        {
            if (harbour == null || fares == null) return;
            ulong id = harbour.NetworkObjectId;
            Window("chart", $"{harbour.Name.Value}: the chart", harbour, Harbour.ChartRange, body =>
            {
                // A ship's chart also offers its hold; OpenHold replaces the chart, since Window
                // closes first.
                if (harbour is ShipNpc ship) Btn(body, "Open the hold", () => OpenHold(ship), "open-hold");
                // Both bounds are checked, so a fares array of a different length shows only the
                // islands both cover.
                for (int i = 0; i < Islands.All.Length && i < fares.Length; i++)
                {
                    int index = i;
                    IslandDef island = Islands.All[i];
                    var row = Row(body, "island-" + island.Id);
                    Text(row, island.Name, "island").style.width = 150;
                    // For example, -2 reads "you are here", -1 reads "closed", and 150 reads
                    // "฿150" with the island's level band.
                    string note = fares[i] == -2 ? "you are here" : fares[i] < 0 ? "closed" : $"฿{fares[i]}  (Lv {island.LevelFrom}–{island.LevelTo})";
                    Text(row, note, "fare", Dim).style.width = 150;
                    // Only a fare of zero or more gets a Sail button, and the index sent is the
                    // island's position in Islands.All.
                    if (fares[i] >= 0) Btn(row, "Sail", () => _me.SailRpc(id, index));
                }
            });
        }

        public void OpenSmithing(SmithingStation station)
        {
            if (station == null) return;
            ulong id = station.NetworkObjectId;
            // With an InteractRange of 2 the reach becomes 2 + 2 + 1 = 5 metres after Window's
            // slack.
            Window("smithing", station.Furnace ? "Furnace: smelt a bar" : "Anvil: forge a part", station, station.InteractRange + 2f, body =>
            {
                int level = _me.SkillLevel(Skill.Smithing);
                Text(body, $"Smithing level {level}", "level");
                SmithRecipe[] recipes = Smithing.For(station.Furnace);
                for (int i = 0; i < recipes.Length; i++)
                {
                    int index = i;
                    SmithRecipe r = recipes[i];
                    // A recipe is usable only with both the level and the inputs in the bag.
                    bool can = level >= r.Level && SmithingStation.HasInputs(_me, r);
                    // When the level is short the note shows the requirement instead of the
                    // recipe's description.
                    var row = ItemLine(body, r.Product, level < r.Level ? $"needs Lv {r.Level}" : Smithing.Describe(r),
                        ("1", () => _me.SmithRpc(id, index, 1)), ("5", () => _me.SmithRpc(id, index, 5)), ("All", () => _me.SmithRpc(id, index, 0)));
                    // Disabling the row greys out all three buttons together.
                    row.SetEnabled(can);
                }
            });
        }

        public void OpenHold(ShipNpc ship)
        {
            if (ship == null) return;
            ulong id = ship.NetworkObjectId;
            Window("hold", $"{ship.Name.Value}: the hold", ship, 7f, body =>
            {
                Text(body, $"Below decks  {_me.Hold.Count}/{Items.HoldSize}", "heading");
                Btn(body, "Take all", () => _me.TakeAllRpc(id), "take-all");
                for (int i = 0; i < _me.Hold.Count; i++)
                {
                    int index = i;
                    ItemLine(body, _me.Hold[i], "", ("Take", () => _me.TakeRpc(id, index)));
                }
                Text(body, "In your bag", "heading");
                Btn(body, "Stow all", () => _me.StowAllRpc(id), "stow-all");
                for (int i = 0; i < _me.Inventory.Count; i++)
                {
                    int slot = i;
                    if (_me.Holding(i)) ItemLine(body, _me.Inventory[i], "", ("Stow", () => _me.StowRpc(id, slot)));
                }
            });
        }

        /// <summary>The trade as the server has it now: both offers and who has accepted.</summary>
        public void ShowTrade(string other, int[] mine, int myBerries, bool myAccept, int[] theirs, int theirBerries, bool theirAccept)
        {
            // A null anchor means the trade window is not tied to any place.
            Window("trade", $"Trading with {other}", null, 0f, body =>
            {
                Text(body, "Your offer" + (myAccept ? "  (accepted)" : ""), "heading");
                // The index sent is the item's position in the offer, not its bag slot.
                for (int i = 0; i < mine.Length; i++) { int index = i; ItemLine(body, mine[i], "", ("Take back", () => _me.TradeWithdrawRpc(index))); }
                if (myBerries > 0) Text(body, $"฿{myBerries:N0}", "berries");
                Text(body, $"{other}'s offer" + (theirAccept ? "  (accepted)" : ""), "heading");
                foreach (int item in theirs) ItemLine(body, item, "");
                if (theirBerries > 0) Text(body, $"฿{theirBerries:N0}", "berries");
                var money = Row(body);
                var amount = new TextField("Berries") { name = "amount" };
                money.Add(amount);
                // Offering reuses Amount, so a blank or bad entry sends 0.
                Btn(money, "Offer berries", () => _me.TradeBerriesRpc(Amount(amount)), "offer-berries");
                var answer = Row(body);
                Btn(answer, "Accept", () => _me.TradeAcceptRpc(), "accept");
                // Decline only tells the server; the window stays until it is closed here or
                // replaced.
                Btn(answer, "Decline", () => _me.TradeCancelRpc(), "decline");
                Text(body, "Offer from your bag", "heading");
                for (int i = 0; i < _me.Inventory.Count; i++)
                {
                    int slot = i;
                    if (_me.Holding(i)) ItemLine(body, _me.Inventory[i], "", ("Offer", () => _me.TradeOfferRpc(slot)));
                }
            });
        }

        public void CloseTrade()
        {
            // The name check means a trade ending does not close a shop or bank window that
            // replaced the trade window.
            if (_window != null && _window.name == "trade") CloseWindow();
        }
    }
}
