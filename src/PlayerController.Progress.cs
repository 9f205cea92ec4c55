/*
 * Handles a player's progression and belongings: equipped gear and its visuals and stats, the
 * backpack slots, skill XP, work spots, relaying trade requests to the trade manager, bounty, kill
 * contracts, a chained quest, story flags, the crew, kill rewards, and death with a timed respawn.
 * Kill rewards flow through TakeKill, which adds XP and berries, passes the XP to each live
 * crewmate, runs CheckLevelUps, then counts the kill for the quest and the contract, and finally
 * checks whether the current quest is met. The backpack is a list of item ids where zero or less
 * marks an empty slot, and every bag helper keeps to that rule.
 */
using System.Collections.Generic;
using GrandLine.Audio;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;

namespace GrandLine
{
    public partial class PlayerController : Combatant
    {
        /// <summary>
        /// Redresses the worn outfit and then swaps the hand-held weapon model. It adds an Outfit
        /// component the first time. If no right hand is found, it returns before RefreshLimbs
        /// runs.
        /// </summary>
        void RefreshHeld()
        {
            if (body == null) return;
            var outfit = body.GetComponent<Outfit>();
            if (outfit == null) outfit = body.gameObject.AddComponent<Outfit>();
            outfit.Dress(WornIn(Slot.Hat), WornIn(Slot.Body), WornIn(Slot.Boots), WornIn(Slot.Trinket));

            var hand = BodyShape.Hand(body.Find("ArmR"));
            if (hand == null) return;

            // Removes the previous weapon model, matched by the "Held:" prefix set below, so that
            // re-equipping does not stack models. Unity's Destroy is deferred to the end of the
            // frame, so removing children inside this loop does not disturb it.
            foreach (Transform child in hand)
                if (child.name.StartsWith("Held:")) Destroy(child.gameObject);

            // The first equipment entry counts as the weapon. An empty list or an unknown id means
            // nothing is held.
            var weapon = Equipment.Count > 0 ? Items.Get(Equipment[0]) : null;
            if (weapon != null)
            {
                // The model reuses the hand's shared material, so it takes on the same look as the
                // hand.
                var mat = hand.GetComponentInChildren<Renderer>().sharedMaterial;
                var model = ItemModels.Build(weapon, hand, mat);
                // This prefix is what the cleanup loop above looks for, so renaming it would leave
                // old models behind.
                model.name = "Held:" + WeaponStyles.ForItem(weapon);
                model.localScale = Vector3.one;

                var style = WeaponStyles.ForItem(weapon);
                // Shoot, thrust and claw styles are pitched 90 degrees about X; all other styles
                // tilt 40 degrees.
                var aim = Quaternion.Euler(style == WeaponStyle.Shoot || style == WeaponStyle.Thrust
                                           || style == WeaponStyle.Claws ? 90f : 40f, 0f, 0f);
                model.localRotation = aim;
                // The hilt centre is well under the hand — in the grip up to the knuckles.
                float reach = ItemLooks.For(weapon).Shape == ItemShape.Gun ? 0.20f
                              : ItemLooks.For(weapon).Shape == ItemShape.Axe ? 0.20f
                              : ItemLooks.For(weapon).Shape == ItemShape.Pick ? 0.20f
                              : ItemLooks.For(weapon).Shape == ItemShape.Claws ? 0.10f : 0.32f;
                // The reach is pushed out along the rotated forward axis. For a 90 degree style
                // with a reach of 0.20, forward (0,0,0.20) turns into (0,-0.20,0), which gives a
                // local position of (0,-0.82,0.02).
                model.localPosition = new Vector3(0f, -0.62f, 0.02f) + aim * new Vector3(0f, 0f, reach);
            }
            RefreshLimbs();
        }

        /// <summary>
        /// Sums attack and HP from every equipped item and skips ids that Items does not know. It
        /// then rebuilds MaxHp from the level plus the bonus. Hp is only clamped down, never
        /// raised, so taking gear off can lower current HP, but putting it on does not heal.
        /// </summary>
        void RecalculateGear()
        {
            int attack = 0, hp = 0;
            foreach (int id in Equipment)
            {
                var it = Items.Get(id);
                if (it == null) continue;
                attack += it.Attack;
                hp += it.Hp;
            }
            AttackBonus = attack;
            HpBonus = hp;
            MaxHp.Value = CombatMath.MaxHp(Level.Value) + HpBonus;
            if (Hp.Value > MaxHp.Value) Hp.Value = MaxHp.Value;
        }

        public int SkillLevel(Skill skill)
        {
            int index = (int)skill;
            // A skill with no entry in SkillXp is treated as zero XP rather than throwing.
            return Skills.LevelFor(index < SkillXp.Count ? SkillXp[index] : 0);
        }

        // --- Backpack ---------------------------------------------------------

        public bool BagFull => FirstFreeSlot() < 0;

        /// <summary>
        /// Counts occupied slots, meaning those with an id above zero.
        /// </summary>
        public int BagCount
        {
            get
            {
                int n = 0;
                foreach (int id in Inventory) if (id > 0) n++;
                return n;
            }
        }

        /// <summary>
        /// Empty slots are the list length minus the occupied ones.
        /// </summary>
        public int FreeSlots => Inventory.Count - BagCount;

        /// <summary>
        /// Returns -1 when every slot holds an item; BagFull relies on this.
        /// </summary>
        public int FirstFreeSlot()
        {
            for (int i = 0; i < Inventory.Count; i++) if (Inventory[i] <= 0) return i;
            return -1;
        }

        public bool Holding(int index) =>
            index >= 0 && index < Inventory.Count && Inventory[index] > 0;

        /// <summary>
        /// Ids of zero or less are rejected so that empty slots are never counted as items.
        /// </summary>
        public int CountInBag(int itemId)
        {
            int n = 0;
            if (itemId <= 0) return n;
            foreach (int id in Inventory) if (id == itemId) n++;
            return n;
        }

        /// <summary>
        /// Fails without changing anything when the bag is full or the id is not a known item.
        /// </summary>
        public bool AddToBag(int itemId)
        {
            int slot = FirstFreeSlot();
            if (slot < 0 || Items.Get(itemId) == null) return false;
            Inventory[slot] = itemId;
            return true;
        }

        public bool TakeFromBag(int itemId)
        {
            // IndexOf finds the first slot holding this id. Ids of zero or less are refused so
            // that an empty slot is never "taken".
            int slot = Inventory.IndexOf(itemId);
            if (itemId <= 0 || slot < 0) return false;
            Inventory[slot] = 0;
            return true;
        }

        public void ReplaceInBag(int index, int itemId)
        {
            // Writes any id without checking it, so passing 0 empties the slot. Indexes out of
            // range are ignored silently.
            if (index >= 0 && index < Inventory.Count) Inventory[index] = itemId;
        }

        /// <summary>
        /// Ignores unknown skills and non-positive amounts. The level is compared before and after,
        /// so a gain that jumps several levels gives a single message with the final level.
        /// </summary>
        public void GainSkillXp(Skill skill, int amount)
        {
            int index = (int)skill;
            if (index >= SkillXp.Count || amount <= 0) return;
            int before = SkillLevel(skill);
            SkillXp[index] += amount;
            int after = SkillLevel(skill);
            if (after > before)
                LogRpc($"Congratulations, your {Skills.Names[index]} level is now {after}!");
        }

        public void StartWork(WorkSpot spot)
        {
            // Nothing changes when the player is dead or the spot refuses to begin.
            if (Dead.Value || !spot.Begin(this)) return;
            _work = spot;
            // The first work beat is due one interval from now, and movement stops so the player
            // stays at the spot.
            _nextWork = Time.time + spot.WorkInterval;
            _agent.isStopped = true;
            Face(spot.transform.position);
            CurrentActivity.Value = spot.Kind;
        }

        /// <summary>
        /// Local work state is cleared on any peer, but only the server writes the networked
        /// activity, and only when it has actually changed.
        /// </summary>
        void StopWork()
        {
            _work = null;
            _lighting = false;
            if (IsServer && CurrentActivity.Value != Activity.None)
                CurrentActivity.Value = Activity.None;
        }

        protected override Activity BusyWith => CurrentActivity.Value;

        // --- Trading ----------------------------------------------------------

        public void ShowWorkBeat(int itemId)
        {
            WorkBeatRpc(itemId);
        }

        /// <summary>
        /// Sent to every peer, including the host, so each one plays the work beat.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        void WorkBeatRpc(int itemId) => OnWorkBeat(itemId);

        /// <summary>
        /// Null when the bootstrap is missing, so the trade RPCs below become no-ops through ?.
        /// </summary>
        static TradeManager Trades => GameBootstrap.Instance != null ? GameBootstrap.Instance.Trades : null;

        /// <summary>
        /// Each trade RPC runs on the server, may be called only by the owning client, and is
        /// dropped while throttled.
        /// </summary>
        [Rpc(SendTo.Server, RequireOwnership = true)] public void TradeOfferRpc(int inventoryIndex)
        { if (Throttled()) return; Trades?.Offer(this, inventoryIndex); }

        [Rpc(SendTo.Server, RequireOwnership = true)] public void TradeWithdrawRpc(int offerIndex)
        { if (Throttled()) return; Trades?.Withdraw(this, offerIndex); }

        [Rpc(SendTo.Server, RequireOwnership = true)] public void TradeBerriesRpc(int amount)
        { if (Throttled()) return; Trades?.SetBerries(this, amount); }

        [Rpc(SendTo.Server, RequireOwnership = true)] public void TradeAcceptRpc()
        { if (Throttled()) return; Trades?.Accept(this); }

        [Rpc(SendTo.Server, RequireOwnership = true)] public void TradeCancelRpc()
        { if (Throttled()) return; Trades?.Cancel(this); }

        public void TradeUpdate(string other, List<int> mine, int myBerries, bool myAccept,
                                List<int> theirs, int theirBerries, bool theirAccept)
        {
            // The lists are turned into arrays so they can be sent in the RPC. The other trader's
            // name goes over as a FixedString32Bytes.
            TradeUpdateRpc(other, mine.ToArray(), myBerries, myAccept,
                           theirs.ToArray(), theirBerries, theirAccept);
        }

        /// <summary>
        /// Runs only on this player's owning client, which draws the trade window if a HUD exists.
        /// </summary>
        [Rpc(SendTo.Owner)]
        void TradeUpdateRpc(FixedString32Bytes other, int[] mine, int myBerries, bool myAccept,
                            int[] theirs, int theirBerries, bool theirAccept)
        {
            if (HudController.Instance != null)
                HudController.Instance.ShowTrade(other.ToString(), mine, myBerries, myAccept,
                                                 theirs, theirBerries, theirAccept);
        }

        public void TradeClosed() { TradeClosedRpc(); }

        [Rpc(SendTo.Owner)]
        void TradeClosedRpc()
        {
            if (HudController.Instance != null) HudController.Instance.CloseTrade();
        }

        /// <summary>Above their head: name, level, and a standing bounty if a wanted pirate.</summary>
        public override string PlateName =>
            Bounty.Value > 0 ? $"{Name.Value}  (Lv {Level.Value})  ฿{ShortBerries(Bounty.Value)}"
                             : base.PlateName;

        /// <summary>
        /// Shortens amounts for the name plate: 999 stays "999", 1500 becomes "1.5K", and 2500000
        /// becomes "2.5M".
        /// </summary>
        public static string ShortBerries(int b) =>
            b < 1000 ? b.ToString()
            : b < 1000000 ? $"{b / 1000f:0.#}K"
            : $"{b / 1000000f:0.#}M";

        /// <summary>Raise a wanted pirate's bounty. Server only.</summary>
        public void AddBounty(int amount)
        {
            // Non-positive amounts are ignored, so the bounty only grows here.
            if (amount <= 0) return;
            Bounty.Value += amount;
            LogRpc($"Your bounty rises to ฿{Bounty.Value:N0}!");
        }

        public void GrantXp(int amount)
        {
            // Non-positive amounts are ignored. Any levels earned are applied straight away.
            if (amount <= 0) return;
            Xp.Value += amount;
            CheckLevelUps();
        }

        public string ContractIslandId => _contractIsland;
        public bool HasContract => ContractCount.Value > 0;
        /// <summary>
        /// Done once the progress reaches the required count. It is false when there is no
        /// contract.
        /// </summary>
        public bool ContractDone => HasContract && ContractProgress.Value >= ContractCount.Value;

        /// <summary>
        /// Starts a fresh contract. The island's target name is copied into the networked value and
        /// the progress is reset to zero.
        /// </summary>
        public void SetContract(IslandDef island, int count)
        {
            _contractIsland = island.Id;
            ContractTarget.Value = island.ContractTarget;
            ContractProgress.Value = 0;
            ContractCount.Value = count;
        }

        public void ClearContract()
        {
            _contractIsland = null;
            ContractTarget.Value = default;
            ContractCount.Value = 0;
            ContractProgress.Value = 0;
        }

        /// <summary>
        /// A kill counts only when the mob's display name equals the contract target. Once the
        /// contract is done, further kills return early, so the completion message shows only once.
        /// </summary>
        void CountContract(Mob mob)
        {
            if (!HasContract || ContractDone) return;
            if (mob.DisplayName != ContractTarget.Value.ToString()) return;
            ContractProgress.Value++;
            if (ContractDone) LogRpc("Contract complete. Collect at any bounty board.");
        }

        // --- Quest chain ------------------------------------------------------

        void SyncQuest(bool announce = false)
        {
            // The id is empty when no quest remains. Progress is reset only when the current quest
            // actually changes, so calling this again is harmless.
            var current = Quests.Current(_questsDone);
            string id = current != null ? current.Id : "";
            if (QuestId.Value.ToString() == id) return;
            QuestId.Value = id;
            QuestProgress.Value = 0;
            if (announce && current != null)
                LogRpc($"New task — {current.Title}: {current.Detail}");
        }

        /// <summary>
        /// Pays out the current quest if its objective is met. Reach compares the nearest island to
        /// the target, so the player only has to be closest to that island.
        /// </summary>
        void CheckQuest()
        {
            var q = Quests.Current(_questsDone);
            if (q == null) return;

            bool met = q.Objective switch
            {
                Objective.Kill    => QuestProgress.Value >= q.Count,
                Objective.Flag    => _flags.Contains(q.Target),
                Objective.Recruit => HasCrew(q.Target),
                Objective.Reach   => Islands.Nearest(transform.position).Id == q.Target,
                _ => false
            };
            if (!met) return;

            // The quest is recorded as done before SyncQuest so that Quests.Current moves on to
            // the next one.
            _questsDone.Add(q.Id);
            Xp.Value += q.Xp;
            Berries.Value += q.Berries;
            LogRpc($"{q.Done}  (+{q.Xp} XP, +{q.Berries} berries)");
            CheckLevelUps();
            SyncQuest(announce: true);
            // Recursing lets a run of quests whose objectives are already met (for example, a flag
            // set earlier) finish in one go; the recursion stops at the first unmet or missing
            // quest.
            CheckQuest();
        }

        /// <summary>
        /// Counts a kill toward a Kill quest when the display name matches. The last kill prints no
        /// tally, because CheckQuest announces the completion right after.
        /// </summary>
        void CountKill(Mob mob)
        {
            var q = Quests.Current(_questsDone);
            if (q == null || q.Objective != Objective.Kill) return;
            if (mob.DisplayName != q.Target) return;
            QuestProgress.Value++;
            if (QuestProgress.Value < q.Count)
                LogRpc($"{q.Title}: {QuestProgress.Value} / {q.Count}");
        }

        // --- Story state ------------------------------------------------------

        public bool HasFlag(string id) => _flags.Contains(id);

        /// <summary>
        /// An empty id or a flag that is already set returns early, so the message and the crew
        /// check happen only once per flag.
        /// </summary>
        public void GrantFlag(string id, string message)
        {
            if (string.IsNullOrEmpty(id) || !_flags.Add(id)) return;
            if (!string.IsNullOrEmpty(message)) LogRpc(message);
            PartWays();
        }

        /// <summary>Crewmates whose story has them leave now part ways with the captain.</summary>
        void PartWays()
        {
            if (CrewCatalog.Instance == null) return;
            // Walks backwards so that RemoveAt does not skip the next crewmate.
            for (int i = Crew.Count - 1; i >= 0; i--)
            {
                var crewmate = Crew[i];
                var def = crewmate != null ? CrewCatalog.Instance.Get(crewmate.CrewId) : null;
                if (def == null || !def.HasLeft(this)) continue;

                if (!string.IsNullOrEmpty(def.FarewellLine)) LogRpc(def.FarewellLine);
                Crew.RemoveAt(i);
                // The crewmate is removed from the list before it is despawned, and only if it is
                // still spawned.
                if (crewmate.IsSpawned) crewmate.NetworkObject.Despawn();
            }
        }

        // --- Crew -------------------------------------------------------------

        public bool HasCrew(string crewId)
        {
            foreach (var c in Crew)
                if (c != null && c.CrewId == crewId) return true;
            return false;
        }

        /// <summary>
        /// Refuses duplicates, unknown ids, definitions with no prefab, and crew who have already
        /// left. A recruit starts two levels below the captain, but never below level 1: a level 10
        /// captain gives level 8 XP, and a level 2 captain gives level 1.
        /// </summary>
        public bool Recruit(string crewId)
        {
            if (HasCrew(crewId)) return false;
            var def = CrewCatalog.Instance != null ? CrewCatalog.Instance.Get(crewId) : null;
            if (def == null || def.Prefab == null)
            {
                Debug.LogWarning($"[GrandLine] No crew definition for '{crewId}'");
                return false;
            }
            // Those who have left don't come back asking to join you.
            if (def.HasLeft(this)) return false;

            // Recruits gather around the captain; they catch up over time.
            var save = new CrewSave { Id = crewId, Xp = CombatMath.XpForLevel(Mathf.Max(1, Level.Value - 2)) };
            SpawnCrewmate(crewId, save);
            return true;
        }

        public void SailTo(IslandDef island)
        {
            // Targeting, interaction and work are cleared before the teleport so that none of them
            // carries over to the new island.
            SetTarget(null);
            _interact = null;
            StopWork();
            Teleport(SpawnPoint(_rng, island));
            foreach (var crewmate in Crew)
            {
                if (crewmate == null || !crewmate.IsSpawned) continue;
                // Only live, spawned crewmates follow the captain to the new island.
                crewmate.TeleportBeside();
            }
            LogRpc($"You arrive at {island.Name}.");
            SailedRpc();
        }

        void SpawnCrewmate(string crewId, CrewSave save)
        {
            var def = CrewCatalog.Instance != null ? CrewCatalog.Instance.Get(crewId) : null;
            if (def == null || def.Prefab == null) return;

            // Places the recruit 1.5 units behind the captain, shifted one unit to the right or
            // the left depending on whether the crew count is even or odd, so recruits alternate
            // sides.
            Vector3 spot = transform.position - transform.forward * 1.5f +
                           transform.right * (Crew.Count % 2 == 0 ? 1f : -1f);
            // Snaps to the nearest NavMesh point within 3 units. If none is found, the raw spot is
            // kept.
            if (NavMesh.SamplePosition(spot, out var hit, 3f, NavMesh.AllAreas)) spot = hit.position;

            var go = Instantiate(def.Prefab, spot, transform.rotation);
            var crewmate = go.GetComponent<Crewmate>();
            crewmate.Init(this, def, save);
            Crew.Add(crewmate);
            // The crewmate is added to Crew before it is spawned over the network.
            go.GetComponent<NetworkObject>().Spawn(false);
        }

        // --- Combat & rewards (server) ----------------------------------------

        public override void TakeDamage(int amount, Combatant from, bool ability = false)
        {
            // Runs only on the server and only while alive. HP is clamped at zero, and reaching
            // zero triggers Die.
            if (!IsServer || Dead.Value) return;
            Hp.Value = Mathf.Max(0, Hp.Value - amount);
            ShowHitRpc(amount);
            string attacker = from != null ? from.Described : "something";
            LogRpc(amount > 0 ? $"{Capitalize(attacker)} hits you for {amount}." : $"{Capitalize(attacker)} misses you.");
            if (Hp.Value == 0) Die();
        }

        /// <summary>Who actually killed it, shared out across a party. Server only.</summary>
        public void OnKill(Mob mob)
        {
            // Berries are the base amount plus a random bonus of up to half of it: a base of 10
            // gives 10 to 15. Party mates receive the same XP and berries, not a split.
            int berries = mob.Berries + _rng.Next(0, mob.Berries / 2 + 1);
            TakeKill(mob, mob.XpReward, berries);
            if (_target == mob) SetTarget(null);

            var parties = GameBootstrap.Instance != null ? GameBootstrap.Instance.Parties : null;
            if (parties == null) return;

            foreach (ulong id in parties.MembersOf(OwnerClientId))
            {
                if (id == OwnerClientId) continue;
                var mate = PartyManager.Find(id);
                if (mate == null || !mate.IsSpawned || mate.Dead.Value) continue;
                // A mate farther than ShareRange from the mob gets nothing.
                if (Vector3.Distance(mate.transform.position, mob.transform.position) > PartyManager.ShareRange) continue;
                mate.TakeKill(mob, mob.XpReward, berries, shared: true);
            }
        }

        /// <summary>
        /// The order matters: level-ups are applied first, then the kill is counted for the quest
        /// and the contract, and only then is the quest checked, so a kill that finishes a quest
        /// pays out at once.
        /// </summary>
        public void TakeKill(Mob mob, int xp, int berries, bool shared = false)
        {
            Xp.Value += xp;
            Berries.Value += berries;
            LogRpc(shared
                ? $"Your party defeats {mob.Described}. +{xp} XP, +{berries} berries."
                : $"You defeat {mob.Described}. +{xp} XP, +{berries} berries.");

            foreach (var crewmate in Crew)
            {
                if (crewmate != null && crewmate.IsSpawned) crewmate.GainXp(xp);
            }

            CheckLevelUps();
            CountKill(mob);
            CountContract(mob);
            CheckQuest();
        }

        void CheckLevelUps()
        {
            // A while loop so that one large XP gain can raise several levels, each with a full
            // heal, up to MaxLevel.
            while (Level.Value < CombatMath.MaxLevel && Xp.Value >= CombatMath.XpForLevel(Level.Value + 1))
            {
                Level.Value++;
                // Captain: full heal on level up
                MaxHp.Value = CombatMath.MaxHp(Level.Value) + HpBonus;
                Hp.Value = MaxHp.Value;
                LogRpc($"Congratulations, you've reached level {Level.Value}!");
            }
        }

        /// <summary>
        /// Stops all activity and drops a share of the berries, rounded down, so small purses may
        /// lose nothing. The respawn is then scheduled.
        /// </summary>
        void Die()
        {
            Dead.Value = true;
            SetTarget(null);
            _interact = null;
            StopWork();
            _agent.isStopped = true;
            int lost = Mathf.FloorToInt(Berries.Value * DeathBerryLoss);
            if (lost > 0)
            {
                Berries.Value -= lost;
                LogRpc($"Oh dear, you are dead! You scatter {lost} berries where you fell.");
            }
            else
            {
                LogRpc("Oh dear, you are dead!");
            }
            StartCoroutine(Respawn());
        }

        System.Collections.IEnumerator Respawn()
        {
            yield return new WaitForSeconds(RespawnSeconds);
            // The coroutine stops early if the player object was despawned during the wait.
            if (!IsSpawned) yield break; // captain quit while dead
            // Respawns at the island nearest to where the player died, at full HP.
            Teleport(SpawnPoint(_rng, Islands.Nearest(transform.position)));
            Hp.Value = MaxHp.Value;
            Dead.Value = false;
            _agent.isStopped = false;
        }

        /// <summary>A random spot near the island's spawn, Shells Town when none is given.</summary>
        public static Vector3 SpawnPoint(System.Random rng, IslandDef island = null)
        {
            // Without an island, the spawn falls back to ShellsTown. A random offset of up to 1.5
            // units on X and Z is added, then the spot is snapped to the NavMesh within 3 units
            // when possible.
            var spot = (island ?? Islands.ShellsTown).Spawn;
            spot += new Vector3((float)rng.NextDouble() * 3f - 1.5f, 0f, (float)rng.NextDouble() * 3f - 1.5f);
            if (NavMesh.SamplePosition(spot, out var hit, 3f, NavMesh.AllAreas)) spot = hit.position;
            return spot;
        }
    }
}
