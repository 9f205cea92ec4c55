/*
 * Maps items to attack styles and per-style timings, defines companions and the catalog that lists
 * them, and runs a companion that is driven only on the server. WeaponStyles turns an item's
 * shape, or for the default shape its name, into a WeaponStyle and gives each style's duration,
 * strike value and lunge depth. CrewCatalog holds definitions looked up by id. Crewmate.Init fills
 * network variables from a definition and an optional save, and OnNetworkSpawn enables the nav
 * agent on the server. From then on Update ticks each frame to regenerate, follow or fight the
 * leader's target, and a downed crewmate rises later beside its leader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;

namespace GrandLine
{
    public static class WeaponStyles
    {
        /// <summary>
        /// A null item means bare hands, so Punch. Otherwise the item's shape decides, and any
        /// shape not listed falls to a name check where "Jitte" or "Trident" gives Thrust and
        /// everything else gives Slash.
        /// </summary>
        public static WeaponStyle ForItem(ItemDef def)
        {
            if (def == null) return WeaponStyle.Punch;
            switch (ItemLooks.For(def).Shape)
            {
                case ItemShape.Gun: return WeaponStyle.Shoot;
                case ItemShape.Axe:
                case ItemShape.Pick: return WeaponStyle.Heavy;
                case ItemShape.Claws: return WeaponStyle.Claws;
                default:
                    // Long thrusting weapons default to a thrust, the rest to a slash.
                    return def.Name.Contains("Jitte") || def.Name.Contains("Trident")
                        ? WeaponStyle.Thrust
                        : WeaponStyle.Slash;
            }
        }

        /// <summary>
        /// Any string that is not a WeaponStyle name, null included, falls back to Slash instead of
        /// throwing. Enum.TryParse also accepts numeric strings.
        /// </summary>
        public static WeaponStyle Parse(string s)
        {
            return System.Enum.TryParse(s, out WeaponStyle v) ? v : WeaponStyle.Slash;
        }

        /// <summary>
        /// Slash, and any style not listed here, takes 0.42 seconds.
        /// </summary>
        public static float Seconds(WeaponStyle s)
        {
            switch (s)
            {
                case WeaponStyle.Punch: return 0.32f;
                case WeaponStyle.Thrust: return 0.40f;
                case WeaponStyle.Heavy: return 0.62f;
                case WeaponStyle.Claws: return 0.50f;
                case WeaponStyle.Shoot: return 0.60f;
                case WeaponStyle.Kick: return 0.45f;
                default: return 0.42f;
            }
        }

        /// <summary>
        /// Heavy strikes latest at 0.50 and Kick at 0.35. Every other style, Claws, Shoot and Slash
        /// included, returns 0.30.
        /// </summary>
        public static float StrikeAt(WeaponStyle s)
        {
            switch (s)
            {
                case WeaponStyle.Punch:
                case WeaponStyle.Thrust: return 0.30f;
                case WeaponStyle.Heavy: return 0.50f;
                case WeaponStyle.Kick: return 0.35f;
                default: return 0.30f;
            }
        }

        /// <summary>Lunge depth as a fraction of the standard lunge.</summary>
        public static float Lunge(WeaponStyle s)
        {
            // Shoot returns 0, so a gunner does not step in at all.
            switch (s)
            {
                case WeaponStyle.Shoot: return 0f;
                case WeaponStyle.Heavy: return 1.4f;
                case WeaponStyle.Punch: return 0.8f;
                case WeaponStyle.Thrust: return 1.2f;
                default: return 1.0f;
            }
        }
    }

    /// <summary>A companion's kit: stat block and look. The crew is listed in
    /// CrewCatalog.</summary>
    [System.Serializable]
    public class CrewDefinition
    {
        /// <summary>
        /// CrewCatalog.Get matches this by exact, case-sensitive string comparison.
        /// </summary>
        public string Id;            // stable; stored in saves (e.g. "luffy")
        public string DisplayName;
        public int BonusHp;
        public GameObject Prefab;
        [Tooltip("Story flag at which this crewmate leaves for good (Vivi stays in Alabasta once Crocodile falls). Empty: never.")]
        public string LeavesAfterFlag;

        [TextArea]
        public string FarewellLine;

        /// <summary>
        /// An empty or null LeavesAfterFlag short-circuits to false, so the player's flags are
        /// never checked.
        /// </summary>
        public bool HasLeft(PlayerController player) =>
            !string.IsNullOrEmpty(LeavesAfterFlag) && player.HasFlag(LeavesAfterFlag);
    }

    /// <summary>Everyone who can ever join.</summary>
    public class CrewCatalog : MonoBehaviour
    {
        public static CrewCatalog Instance { get; private set; }

        public List<CrewDefinition> Crew = new List<CrewDefinition>();

        /// <summary>
        /// Each Awake overwrites Instance, so with several catalogs the last one awakened wins.
        /// </summary>
        private void Awake() => Instance = this;

        public CrewDefinition Get(string id)
        {
            // Linear scan that returns the first match, so a duplicate id shadows later entries.
            // An unknown or null id returns null.
            foreach (var d in Crew) if (d.Id == id) return d;
            return null;
        }
    }

    /// <summary>Networked companion that fights beside its leader. Driven entirely
    /// from the server; everyone else just renders.</summary>
    [RequireComponent(typeof(NetworkObject), typeof(UnityEngine.AI.NavMeshAgent),
        typeof(Unity.Netcode.Components.NetworkTransform))]
    public class Crewmate : Combatant
    {
        public NetworkVariable<int> Level = new NetworkVariable<int>(1);
        public NetworkVariable<int> Xp = new NetworkVariable<int>(0);
        /// <summary>
        /// Holds the leader's NetworkObjectId. Clients compare it in BelongsToLocalPlayer because
        /// Leader is only assigned on the server.
        /// </summary>
        public NetworkVariable<ulong> LeaderId = new NetworkVariable<ulong>(0);
        /// <summary>
        /// CrewId is set only in Init, so clients read the replicated copy here instead, as
        /// AttackStyle does.
        /// </summary>
        public NetworkVariable<FixedString32Bytes> CrewIdSynced = new NetworkVariable<FixedString32Bytes>();

        private const float FollowDistance = 2.2f;
        private const float LostDistance = 28f;
        private float _baseSpeed;
        private const float EngageRange = 14f;
        private const float DownSeconds = 10f;

        private UnityEngine.AI.NavMeshAgent _agent;
        private Unity.Netcode.Components.NetworkTransform _netTransform;
        private float _nextAttack;
        private float _nextRegen;
        private float _side;
        private System.Random _rng;
        /// <summary>
        /// Starts far from any real point, so the first Chase always issues a destination.
        /// </summary>
        private Vector3 _lastDestination = new Vector3(float.MaxValue, 0f, float.MaxValue);

        public PlayerController Leader { get; private set; }

        public override int DisplayLevel => Level.Value;
        public override bool PlateIsPlayer => true;
        // Kills made by a crewmate are credited to its leader.
        public override PlayerController KillCredit => Leader;
        public string CrewId { get; private set; }
        protected override WeaponStyle AttackStyle =>
            CrewIdSynced.Value.ToString() == "sanji" ? WeaponStyle.Kick : base.AttackStyle;

        public bool BelongsToLocalPlayer => PlayerController.Local != null &&
            LeaderId.Value == PlayerController.Local.NetworkObjectId;

        private void Awake()
        {
            _agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            _netTransform = GetComponent<Unity.Netcode.Components.NetworkTransform>();
            _agent.enabled = false; // enabled once the network spawn lands
        }

        public void Init(PlayerController leader, CrewDefinition def, CrewSave save)
        {
            Leader = leader;
            CrewId = def.Id;
            CrewIdSynced.Value = def.Id;
            Name.Value = def.DisplayName;
            Xp.Value = save != null ? save.Xp : 0;
            Level.Value = CombatMath.LevelFor(Xp.Value);
            MaxHp.Value = CombatMath.MaxHp(Level.Value) + def.BonusHp;
            // A missing save, or saved Hp of 0 or less, starts at full health. Otherwise the saved
            // value is clamped to the new MaxHp.
            Hp.Value = save != null && save.Hp > 0 ? Mathf.Min(save.Hp, MaxHp.Value) : MaxHp.Value;
            LeaderId.Value = leader.NetworkObjectId;
            // Alternates sides and widens with integer division: with 0, 1, 2 or 3 crew already
            // present, _side is 1, -1, 2 or -2.
            _side = (leader.Crew.Count % 2 == 0 ? 1f : -1f) * (1f + leader.Crew.Count / 2);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer) return;
            // The unchecked cast and multiply may wrap, but the seed is still fixed for a given
            // object id.
            _rng = new System.Random((int)NetworkObjectId * 31337);
            _agent.enabled = true;
            _agent.Warp(transform.position);
            _nextRegen = Time.time + 6f;
        }

        public void WriteTo(CrewSave save)
        {
            save.Id = CrewId;
            save.Level = Level.Value;
            save.Xp = Xp.Value;
            // A crewmate saved while down is stored at full health.
            save.Hp = Dead.Value ? MaxHp.Value : Hp.Value;
        }

        private void Update()
        {
            if (!IsServer) return;
            if (Leader == null || !Leader.IsSpawned)
            {
                // Despawn(true) also destroys the object, so a crewmate never outlives its leader.
                if (IsSpawned) NetworkObject.Despawn(true);
                return;
            }
            ServerTick();
        }

        private void ServerTick()
        {
            // The regen timer runs before the Dead check, so it keeps advancing while down, but
            // only a living, hurt crewmate gains 1 Hp per 6 seconds.
            if (Time.time >= _nextRegen)
            {
                _nextRegen = Time.time + 6f;
                if (!Dead.Value && Hp.Value < MaxHp.Value) Hp.Value++;
            }
            if (Dead.Value) return;

            // The agent's configured speed is captured once, on the first living tick, and then
            // scaled by 1.85 while the leader runs.
            if (_baseSpeed <= 0f) _baseSpeed = _agent.speed;
            _agent.speed = Leader.Running.Value ? _baseSpeed * 1.85f : _baseSpeed;

            Vector3 home = Leader.transform.position;
            // Beyond 28 units the crewmate jumps beside the leader and skips the rest of this
            // tick.
            if (Vector3.Distance(transform.position, home) > LostDistance)
            {
                Teleport(BesideLeader());
                return;
            }

            Combatant target = Leader.CurrentTarget;
            // Range is measured from the leader, not the crewmate, so the crewmate only joins
            // fights within 14 units of its leader.
            bool fighting = target != null && target.IsAlive &&
                            Vector3.Distance(home, target.transform.position) <= EngageRange;
            if (fighting)
            {
                float dist = Vector3.Distance(transform.position, target.transform.position);
                // Within 1.9 units it stops and faces the target, striking at most once every 2.4
                // seconds.
                if (dist <= 1.9f)
                {
                    _agent.isStopped = true;
                    Face(target.transform.position);
                    if (Time.time >= _nextAttack)
                    {
                        _nextAttack = Time.time + 2.4f;
                        PlayAttack();
                        int hit = CombatMath.Roll(CombatMath.PlayerMaxHit(Level.Value), _rng,
                            Level.Value, target.DisplayLevel);
                        target.TakeDamage(hit, this);
                    }
                }
                else
                {
                    _agent.isStopped = false;
                    Chase(target.transform.position);
                }
                return;
            }

            // The resting post is 2.2 units behind the leader, offset sideways by _side. Within
            // 1.2 units of it the agent stops, so it is not re-pathed constantly.
            Vector3 post = home - Leader.transform.forward * FollowDistance +
                           Leader.transform.right * _side;
            if (Vector3.Distance(transform.position, post) > 1.2f)
            {
                _agent.isStopped = false;
                Chase(post);
            }
            else _agent.isStopped = true;
        }

        /// <summary>Server: apply incoming damage; at zero the crewmate goes down
        /// and gets up again beside its leader.</summary>
        public override void TakeDamage(int amount, Combatant from, bool ability = false)
        {
            // Clients and already-downed crewmates ignore damage, so a body cannot be hit twice.
            if (!IsServer || Dead.Value) return;
            Hp.Value = Mathf.Max(0, Hp.Value - amount);
            ShowHitRpc(amount);
            if (Hp.Value == 0)
            {
                Dead.Value = true;
                _agent.isStopped = true;
                Leader.Notify($"{Name.Value} is down!");
                // The GetUp coroutine restores the crewmate after DownSeconds.
                StartCoroutine(GetUp());
            }
        }

        public void GainXp(int amount)
        {
            Xp.Value += amount;
            // The loop lets one large award cross several levels, and it stops at MaxLevel.
            while (Level.Value < CombatMath.MaxLevel && Xp.Value >= CombatMath.XpForLevel(Level.Value + 1))
            {
                Level.Value++;
                // Keeps the bonus on top of the new base. If the previous level's base were 50 and
                // MaxHp were 60, the 10 extra is added to the next level's base.
                MaxHp.Value = CombatMath.MaxHp(Level.Value) + (MaxHp.Value - CombatMath.MaxHp(Level.Value - 1));
                Hp.Value = MaxHp.Value;
                Leader.Notify($"{Name.Value} reached level {Level.Value}!");
            }
        }

        private IEnumerator GetUp()
        {
            yield return new WaitForSeconds(DownSeconds);
            // If the crewmate or leader is gone after the wait, it stays down and nothing is
            // restored.
            if (!IsSpawned || Leader == null || !Leader.IsSpawned) yield break;
            Teleport(BesideLeader());
            Hp.Value = MaxHp.Value;
            Dead.Value = false;
            _agent.isStopped = false;
        }

        private void Chase(Vector3 destination)
        {
            // A path still being computed is left alone. A destination that moved less than 0.5
            // units (squared 0.25) keeps the current path, which limits SetDestination calls.
            if (_agent.pathPending) return;
            if ((destination - _lastDestination).sqrMagnitude < 0.25f && _agent.hasPath) return;
            _lastDestination = destination;
            _agent.SetDestination(destination);
        }

        public void TeleportBeside() => Teleport(BesideLeader());

        private Vector3 BesideLeader()
        {
            // The spot is one unit behind the leader and _side units to its right. It is snapped
            // onto the NavMesh within 3 units when possible, otherwise used as is.
            Vector3 p = Leader.transform.position + Leader.transform.right * _side -
                        Leader.transform.forward;
            if (UnityEngine.AI.NavMesh.SamplePosition(p, out UnityEngine.AI.NavMeshHit hit, 3f,
                UnityEngine.AI.NavMesh.AllAreas))
            {
                p = hit.position;
            }
            return p;
        }

        private void Teleport(Vector3 point)
        {
            // The agent is disabled so the transform can move freely, then re-enabled, warped and
            // cleared of its old path. NetworkTransform.Teleport then sends the jump to clients as
            // a teleport rather than an interpolated move.
            _agent.enabled = false;
            transform.position = point;
            _agent.enabled = true;
            _agent.Warp(point);
            _agent.ResetPath();
            _netTransform.Teleport(point, transform.rotation, transform.localScale);
        }
    }
}
