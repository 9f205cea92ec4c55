/*
 * Runs a player's server-side behaviour each tick and handles the requests its owning client sends
 * for combat, abilities, gear, shops and sailing. ServerTick first runs the health regen and quest
 * timers, then advances at most one activity per call: an agility obstacle, a walk-then-interact,
 * firemaking, a work node, or melee against the current target. A server ability request is
 * validated, starts a cooldown that is mirrored to the owner, and applies its effect from a
 * coroutine once the wind-up delay has passed. Inventory and equipment requests swap integer item
 * ids in networked lists, where 0 or less means empty, while the shop and chart are opened by
 * sending network object ids to the owner, which looks them up itself.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.AI.Navigation;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

namespace GrandLine
{
    public partial class PlayerController : Combatant
    {
        /// <summary>
        /// Each active branch returns early, so the order of the branches is the priority among
        /// activities. Regen and the once-a-second checks come before the Dead check, so their
        /// timers keep running while dead, although regen itself skips dead players.
        /// </summary>
        private void ServerTick()
        {
            UpdateRun(Time.deltaTime);
            // One HP every 6 seconds: at 40 of 50 HP, reaching full takes 60 seconds.
            if (Time.time >= _nextRegen)
            {
                _nextRegen = Time.time + 6f;
                if (!Dead.Value && Hp.Value < MaxHp.Value) Hp.Value++;
            }

            // Once a second: quest progress and standing trade offers.
            if (Time.time >= _nextQuestCheck)
            {
                _nextQuestCheck = Time.time + 1f;
                CheckQuest();
                if (GameBootstrap.Instance != null) GameBootstrap.Instance.Trades.Check(this);
            }

            if (Dead.Value) return;

            if (_obstacle != null) { TickAgility(); return; }

            if (_interact != null)
            {
                // The interactable was despawned mid-walk, so drop it and resume normal ticking on
                // the next call.
                if (!_interact.IsSpawned) { _interact = null; return; }
                if (Vector3.Distance(transform.position, _interact.transform.position) <= _interact.InteractRange)
                {
                    _agent.isStopped = true;
                    Face(_interact.transform.position);
                    var done = _interact;
                    // Clearing the field before calling Interact or UseItem means any new
                    // interaction those calls set on this player is kept rather than wiped.
                    _interact = null;
                    if (_pendingUse >= 0)
                    {
                        // The use set up before walking over. If the item moved or
                        // is gone, arriving does nothing.
                        int i = _pendingUse;
                        _pendingUse = -1;
                        // The slot must still hold the same item id that was queued, so swapping
                        // or using it during the walk cancels the use.
                        if (Holding(i) && Inventory[i] == _pendingUseItem)
                            done.UseItem(this, i);
                    }
                    else done.Interact(this);
                }
                else
                {
                    _agent.isStopped = false;
                    Vector3 goal = _interact.transform.position;
                    // Snaps the goal to the nearest navmesh point within 8 units, because an
                    // interactable can sit off the mesh. If none is found, the raw position is
                    // kept.
                    if (UnityEngine.AI.NavMesh.SamplePosition(goal, out var near, 8f, UnityEngine.AI.NavMesh.AllAreas))
                        goal = near.position;
                    Chase(goal);
                }
                return;
            }

            if (_lighting)
            {
                TickFiremaking();
                return;
            }

            FaceNewFire();

            if (_work != null)
            {
                // Beyond the work range plus a little slack for movement between ticks.
                if (!_work.IsSpawned || Vector3.Distance(transform.position, _work.transform.position) > _work.InteractRange + 1.5f)
                {
                    StopWork();
                    return;
                }
                if (Time.time >= _nextWork)
                {
                    // Reschedules from the current time, so each node's WorkInterval sets the pace
                    // of its actions.
                    _nextWork = Time.time + _work.WorkInterval;
                    Face(_work.transform.position);
                    // Work returns false when nothing more can be done, which ends the activity.
                    if (!_work.Work(this)) StopWork();
                }
                return;
            }

            if (_target == null) return;
            if (!_target.IsAlive) { SetTarget(null); return; }

            float dist = Vector3.Distance(transform.position, _target.transform.position);
            // Melee reach is 1.9 units, and swings are spaced 2.4 seconds apart by _nextAttack,
            // which abilities can also push later.
            if (dist <= 1.9f)
            {
                // Stop where you are, or the agent walks the player on into the mob.
                _agent.isStopped = true;
                Face(_target.transform.position);

                if (Time.time >= _nextAttack)
                {
                    _nextAttack = Time.time + 2.4f;
                    Swing();
                }
            }
            else
            {
                _agent.isStopped = false;
                bool accepted = Chase(_target.transform.position);
                // Stall tracking resets while the agent moves or is within 2.9 units. Otherwise
                // the first still moment is recorded, and after 3 seconds of stalling or a
                // rejected path an error is logged, at most once every 5 seconds.
                if (_agent.velocity.sqrMagnitude > 0.01f || dist <= 2.9f) _stalledSince = 0f;
                else if (_stalledSince == 0f) _stalledSince = Time.time;
                if ((!accepted || (_stalledSince != 0f && Time.time - _stalledSince > 3f))
                    && Time.time >= _nextPathComplaint)
                {
                    _nextPathComplaint = Time.time + 5f;
                    Debug.LogError($"[GrandLine] {Name.Value} is chasing {_target.Name.Value} but not moving. " +
                                   $"accepted={accepted} onMesh={_agent.isOnNavMesh} stopped={_agent.isStopped} " +
                                   $"status={_agent.pathStatus} hasPath={_agent.hasPath} pending={_agent.pathPending} " +
                                   $"remaining={_agent.remainingDistance:0.0} speed={_agent.speed} " +
                                   $"from={transform.position} to={_target.transform.position}");
                }
            }
        }

        private void Swing()
        {
            PlayAttack();
            // Roll uses both the player's and the target's levels. PreviewDamage then reports how
            // much of that roll would actually get through.
            int dmg = CombatMath.Roll(CombatMath.PlayerMaxHit(Level.Value) + AttackBonus, _rng, Level.Value, _target.DisplayLevel);
            string noun = _target.Described; // captured before TakeDamage
            int landed = _target.PreviewDamage(dmg);
            // A roll of 0 or less is a miss. A positive roll that the target fully absorbs gets
            // its own message, distinct from a miss.
            LogRpc(dmg <= 0 ? $"You miss {noun}."
                : landed > 0 ? $"You hit {noun} for {landed}."
                : $"Your blow doesn't land on {noun}.");
            _target.TakeDamage(dmg, this);
        }

        /// <summary>
        /// Re-issues the destination only when the mob has actually moved. This runs every
        /// frame, and restarting the path each frame stops the agent advancing entirely.
        /// </summary>
        private bool Chase(Vector3 destination)
        {
            // Still working out the last one.
            if (_agent.pathPending) return true;
            // A 0.25 squared threshold means the destination is reissued only once the target
            // moves half a unit or more: 0.4 units keeps the path, 0.6 replaces it. Reporting true
            // when nothing is reissued means the caller's accepted flag is false only when
            // SetDestination fails.
            if ((destination - _lastDestination).sqrMagnitude < 0.25f && _agent.hasPath) return true;
            _lastDestination = destination;
            return _agent.SetDestination(destination);
        }

        /// <summary>
        /// Null or empty strings are returned unchanged. Otherwise only the first character is
        /// upper-cased.
        /// </summary>
        private static string Capitalize(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);

        private void SetTarget(Mob mob)
        {
            _target = mob;
            // 0 stands for no target in the synced id.
            TargetId.Value = mob != null ? mob.NetworkObjectId : 0;
        }

        /// <summary>
        /// An out-of-range index yields 0, which compares as already finished against Time.time.
        /// </summary>
        public float CooldownEndsAt(int index) =>
            index >= 0 && index < _abilityReady.Length ? _abilityReady[index] : 0f;

        public bool HasAbility(int index)
        {
            // This is a client-side check of the local player's crew. The server request instead
            // validates with HasCrew.
            AbilityDef a = Abilities.Get(index);
            if (a == null) return false;
            return string.IsNullOrEmpty(a.RequiresCrew) || HasCrewClient(a.RequiresCrew);
        }

        private bool HasCrewClient(string crewId)
        {
            // Scans every Crewmate in the scene on each call and matches the synced crew id as a
            // string.
            foreach (Crewmate c in Object.FindObjectsByType<Crewmate>(FindObjectsSortMode.None))
                if (c.BelongsToLocalPlayer && c.CrewIdSynced.Value.ToString() == crewId)
                    return true;
            return false;
        }

        // --- Abilities (server) ---------------------------------------------

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void UseAbilityRpc(int index)
        {
            if (Throttled()) return;
            if (Dead.Value) return;
            AbilityDef def = Abilities.Get(index);
            if (def == null) return;
            // Abilities tied to a crew member are refused without any message if that crew member
            // is missing.
            if (!string.IsNullOrEmpty(def.RequiresCrew) && !HasCrew(def.RequiresCrew)) return;

            // _abilityReady holds the Time.time at which each ability becomes usable again.
            if (Time.time < _abilityReady[index]) { LogRpc($"{def.Name} isn't ready."); return; }

            // A ranged ability with no target picks the nearest living mob in range.
            Mob target = _target;
            if (def.Kind == AbilityKind.Ranged && target == null)
            {
                // An auto-picked target also becomes the player's melee target.
                target = NearestLivingMobWithin(def.Range);
                if (target != null) SetTarget(target);
            }
            if (def.Kind != AbilityKind.Mend && (target == null || !target.IsAlive))
            { LogRpc($"{def.Name} needs a target."); return; }

            // Non-ranged abilities reach 2.5 units, a little past the 1.9 melee swing range; Mend
            // reaches no one.
            float reach = def.Kind == AbilityKind.Ranged ? def.Range : 2.5f;
            // Mend skips the reach check entirely, since it may have no target.
            if (def.Kind != AbilityKind.Mend && target != null && Vector3.Distance(transform.position, target.transform.position) > reach)
            { LogRpc($"You're too far away for {def.Name}."); return; }

            // The owner is sent the duration rather than the server timestamp, so its copy is
            // rebuilt against its own clock.
            _abilityReady[index] = Time.time + def.Cooldown;
            AbilityCooldownRpc(index, def.Cooldown);

            if (target != null) Face(target.transform.position);
            PlaySpecial(def.Motion, target);

            // Melee swings wait out the animation, and Max keeps any later swing time that was
            // already set.
            _nextAttack = Mathf.Max(_nextAttack, Time.time + SpecialMoves.Seconds(def.Motion));
            StartCoroutine(LandAbility(def, target, SpecialMoves.LandsAfter(def.Motion)));
        }

        /// <summary>Applies the ability once the wind-up has played out.</summary>
        private IEnumerator LandAbility(AbilityDef def, Mob target, float delay)
        {
            yield return new WaitForSeconds(delay);
            // State may change during the delay, so death, despawn and a dead target are checked
            // again here. Mend needs no target.
            if (!IsSpawned || Dead.Value) yield break;
            if (def.Kind != AbilityKind.Mend
                && (target == null || !target.IsAlive))
                yield break;

            int baseHit = CombatMath.PlayerMaxHit(Level.Value) + AttackBonus;

            switch (def.Kind)
            {
                case AbilityKind.Strike:
                case AbilityKind.Ranged:
                    {
                        // Damage is max(1, round(roll × Power)). A roll of 10 with Power 1.5 gives
                        // 15, and a roll of 0 still deals 1, so a landed ability always rolls at
                        // least 1.
                        int dmg = Mathf.Max(1, Mathf.RoundToInt(CombatMath.Roll(baseHit, _rng) * def.Power));
                        int landed = target.PreviewDamage(dmg, ability: true);
                        // A landed amount of 0 against a boss with wax left is reported as melting
                        // into the wax.
                        LogRpc(landed == 0 && target is Boss boss && boss.Wax.Value > 0
                            ? $"{def.Name}! It melts into {target.Described}'s wax."
                            : $"{def.Name}! You hit {target.Described} for {landed}.");
                        target.TakeDamage(dmg, this, ability: true);
                        break;
                    }
                case AbilityKind.Burst:
                    {
                        // The origin is the targeted foe, not you.
                        int hit = 0;
                        // The target's position is captured once. Every living mob within Range of
                        // it, including the target, takes its own separate roll, and hit counts
                        // them.
                        Vector3 mark = target.transform.position;
                        foreach (Mob m in Object.FindObjectsByType<Mob>(FindObjectsSortMode.None))
                        {
                            if (!m.IsAlive || Vector3.Distance(m.transform.position, mark) > def.Range) continue;
                            int dmg = Mathf.Max(1, Mathf.RoundToInt(CombatMath.Roll(baseHit, _rng) * def.Power));
                            m.TakeDamage(dmg, this, ability: true);
                            hit++;
                        }
                        LogRpc($"{def.Name}! The sky opens on {hit} of them.");
                        break;
                    }
                case AbilityKind.Expose:
                    {
                        int dmg = Mathf.Max(1, Mathf.RoundToInt(CombatMath.Roll(baseHit, _rng) * def.Power));
                        LogRpc($"{def.Name}! You hit {target.Described} for {target.PreviewDamage(dmg, ability: true)}, and it's wide open.");
                        target.TakeDamage(dmg, this, ability: true);
                        // The target is exposed for 10 seconds, applied after this hit's damage.
                        target.Expose(10f);
                        break;
                    }
                case AbilityKind.Mend:
                    {
                        // Healing is capped by missing HP: at 45 of 50 HP, a base hit of 8 and
                        // Power 1 give min(5, 8) = 5.
                        int cured = Mathf.Min(MaxHp.Value - Hp.Value, Mathf.RoundToInt(baseHit * def.Power));
                        Hp.Value += cured;
                        LogRpc($"{def.Name}. +{cured} HP.");
                        break;
                    }
            }
        }

        /// <summary>Mirrors a spent cooldown on the owning client.</summary>
        [Rpc(SendTo.Owner)]
        private void AbilityCooldownRpc(int index, float seconds)
        {
            // The bounds check guards against indexes the server accepted but this array does not
            // cover.
            if (index >= 0 && index < _abilityReady.Length)
                _abilityReady[index] = Time.time + seconds;
        }

        private Mob NearestLivingMobWithin(float range)
        {
            Mob best = null;
            // Starting from range squared lets only mobs strictly inside range win. Comparing
            // squared distances avoids a square root per mob.
            float bestSqr = range * range;
            foreach (Mob m in Object.FindObjectsByType<Mob>(FindObjectsSortMode.None))
            {
                if (!m.IsAlive) continue;
                float sqr = (m.transform.position - transform.position).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = m; }
            }
            return best;
        }


        // --- Equipment --------------------------------------------------------

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void EquipRpc(int inventoryIndex)
        {
            if (Throttled()) return;
            if (Dead.Value || !Holding(inventoryIndex)) return;
            var item = Items.Get(Inventory[inventoryIndex]);
            if (item == null || !item.Equippable) return;
            int slot = (int)item.Slot;
            // The previous slot item goes into the freed bag slot. Any empty marker, including -1,
            // becomes 0 in the bag.
            int was = Equipment[slot];
            Equipment[slot] = item.Id;
            Inventory[inventoryIndex] = was > 0 ? was : 0;
            RecalculateGear();
            LogRpc(item.Slot == Slot.Weapon ? $"You wield the {item.Name}." : $"You put on the {item.Name}.");
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void UnequipRpc(int slot)
        {
            if (Throttled()) return;
            if (Dead.Value || slot < 0 || slot >= Equipment.Count || Equipment[slot] <= 0) return;
            // The bag is checked first, so a full bag leaves the item equipped.
            if (BagFull) { LogRpc("Your bag is full."); return; }
            var removed = Items.Get(Equipment[slot]);
            AddToBag(Equipment[slot]);
            // Unequipped slots are marked -1, while EquipRpc treats anything at or below 0 as
            // empty.
            Equipment[slot] = -1;
            RecalculateGear();
            if (removed != null) LogRpc($"You take off the {removed.Name}.");
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void MoveItemRpc(int from, int to)
        {
            if (Throttled()) return;
            // This is a plain swap, so moving onto an empty slot just swaps in the 0.
            if (from == to || from < 0 || to < 0 || from >= Inventory.Count || to >= Inventory.Count) return;
            int was = Inventory[from];
            Inventory[from] = Inventory[to];
            Inventory[to] = was;
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void DropRpc(int inventoryIndex)
        {
            if (Throttled()) return;
            if (Dead.Value || !Holding(inventoryIndex)) return;
            int id = Inventory[inventoryIndex];
            // The slot is cleared before spawning, so the item leaves the bag even if no spawner
            // exists. The drop lands one unit in front of the player.
            Inventory[inventoryIndex] = 0;
            var onGround = MobSpawner.Instance != null
                ? MobSpawner.Instance.DropItem(id, transform.position + transform.forward) : null;
            if (onGround != null) LogRpc($"You drop the {onGround.DisplayName}.");
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void UseRpc(int inventoryIndex)
        {
            if (Throttled()) return;
            if (Dead.Value || !Holding(inventoryIndex)) return;
            var def = Items.Get(Inventory[inventoryIndex]);
            if (def == null || !def.Usable) return;
            // Refusing at full health keeps the item from being spent for nothing.
            if (Hp.Value >= MaxHp.Value) { LogRpc("You're not hurt."); return; }

            Inventory[inventoryIndex] = 0;
            int was = Hp.Value;
            // Healing is capped at MaxHp, and the message shows the real gain: at 48 of 50 with
            // Heal 10, it reports +2.
            Hp.Value = Mathf.Min(MaxHp.Value, Hp.Value + def.Heal);
            LogRpc($"You use the {def.Name}. +{Hp.Value - was} HP.");
        }

        // --- Shops, and the chart room --------------------------------------

        public void OpenShop(ShopNpc shop)
        {
            // Only the id is sent, and the owner resolves the shop locally with Find.
            OpenShopRpc(shop.NetworkObjectId);
        }

        [Rpc(SendTo.Owner)]
        private void OpenShopRpc(ulong shopId)
        {
            if (HudController.Instance != null) HudController.Instance.OpenShop(Find<ShopNpc>(shopId));
        }

        /// <summary>
        /// What this player would pay to sail to each island from here, in the same order
        /// as Islands.All; the current island is marked with -2.
        /// </summary>
        public void OpenChart(Harbour harbour)
        {
            IslandDef here = harbour.Here;
            int[] fares = new int[Islands.All.Length];
            for (int i = 0; i < fares.Length; i++)
                fares[i] = Islands.All[i] == here ? -2 : harbour.FareTo(this, Islands.All[i]);

            OpenChartRpc(harbour.NetworkObjectId, fares);
        }

        [Rpc(SendTo.Owner)]
        private void OpenChartRpc(ulong harbourId, int[] fares)
        {
            // If the owner already chose an island, the chart is skipped and the sail request goes
            // straight back to the server.
            if (PendingSail >= 0)
            {
                int islandIndex = PendingSail;
                PendingSail = -1;
                SailRpc(harbourId, islandIndex);
                return;
            }
            if (HudController.Instance != null) HudController.Instance.OpenChart(Find<Harbour>(harbourId), fares);
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void SailRpc(ulong harbourId, int islandIndex)
        {
            if (Throttled()) return;
            if (Dead.Value || islandIndex < 0 || islandIndex >= Islands.All.Length) return;
            var harbour = Find<Harbour>(harbourId);
            if (harbour == null) return;
            // The server checks the dock distance again itself before charging anything.
            if (Vector3.Distance(transform.position, harbour.transform.position) > Harbour.ChartRange)
            { LogRpc("You've wandered off the dock."); return; }
            var dest = Islands.All[islandIndex];
            if (dest == harbour.Here) return;

            int fare = harbour.FareTo(this, dest);
            if (fare < 0)
            {
                LogRpc(harbour.ClosedLine(dest));
                return;
            }
            if (Berries.Value < fare)
            {
                LogRpc($"Passage to {dest.Name} is {fare} berries. Come back when you have it.");
                return;
            }

            // Berries are deducted only after every check passes, and just before SailTo.
            Berries.Value -= fare;
            LogRpc(harbour.Farewell(dest));
            SailTo(dest);
        }

    }
}
