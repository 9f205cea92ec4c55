using System.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;

namespace GrandLine
{
    /// <summary>
    /// An enemy, driven by the server: it stands at its camp, goes for whoever comes within
    /// AggroRange or hits it, chases them while they stay near its home, and pays its killer's
    /// player. Everyone else just renders it.
    /// </summary>
    [RequireComponent(typeof(NetworkObject), typeof(NavMeshAgent), typeof(NetworkTransform))]
    public class Mob : Combatant
    {
        /// <summary>What contracts and kill quests match; copied into the synced Name at spawn.</summary>
        public string DisplayName = "Marine";
        public int Berries;
        public int XpReward;
        public DropEntry[] Drops = new DropEntry[0];
        /// <summary>Where it lives and its level band; set by MobSpawner before the spawn.</summary>
        public IslandDef Island;
        public float AggroRange = 4f;
        /// <summary>It gives up a chase this far from home and walks back.</summary>
        public float Leash = 20f;
        public float RespawnSeconds = 30f;
        public float AttackSeconds = 2.4f;
        [SerializeField] private GameObject ring;

        public NetworkVariable<int> Level = new NetworkVariable<int>(1);

        /// <summary>Hits on an exposed mob land half as hard again.</summary>
        public const float ExposedScale = 1.5f;

        protected NavMeshAgent Agent;
        protected System.Random Rng;
        protected Combatant Target;
        protected Vector3 Home;
        private NetworkTransform _netTransform;
        private float _nextAttack;
        private float _nextLook;
        private float _exposedUntil;

        public override int DisplayLevel => Level.Value;
        public override bool PlateIsPlayer => false;
        public override bool ProperName => false;
        /// <summary>How many mobs' worth of HP and reward it is.</summary>
        protected virtual int Rank => 1;
        protected bool Exposed => Time.time < _exposedUntil;

        void Awake()
        {
            Agent = GetComponent<NavMeshAgent>();
            _netTransform = GetComponent<NetworkTransform>();
            Agent.enabled = false; // enabled once the network spawn lands
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer) return;
            Rng = new System.Random((int)NetworkObjectId * 7919 + 3);
            Name.Value = DisplayName;
            Home = transform.position;
            Agent.enabled = true;
            Agent.Warp(Home);
            Revive();
        }

        /// <summary>Server: a fresh life at a level rolled in the island's band.</summary>
        protected virtual void Revive()
        {
            int from = Island != null ? Island.LevelFrom : Level.Value, to = Island != null ? Island.LevelTo : Level.Value;
            Level.Value = Rng.Next(from, to + 1);
            MaxHp.Value = CombatMath.MaxHp(Level.Value) * Rank;
            Hp.Value = MaxHp.Value;
            // XP grows a little faster than the level, berries in step with it: a level 4 marine
            // is worth 36 XP and 16 to 24 berries.
            XpReward = Level.Value * (Level.Value + 5) * Rank;
            Berries = Level.Value * 4 * Rank;
            _exposedUntil = 0f;
            Target = null;
            Dead.Value = false;
        }

        void Update()
        {
            if (!IsServer || !IsSpawned || Dead.Value) return;
            ServerTick();
        }

        protected virtual void ServerTick()
        {
            if (Target != null && (!Target.IsAlive || Vector3.Distance(Target.transform.position, Home) > Leash)) Target = null;
            // Looking round is a scan of every fighter, so it is done twice a second, not each frame.
            if (Target == null && Time.time >= _nextLook) { _nextLook = Time.time + 0.5f; Target = Nearest(); }
            if (Target == null)
            {
                Agent.isStopped = false;
                if ((transform.position - Home).sqrMagnitude > 0.25f && (Agent.destination - Home).sqrMagnitude > 0.01f) Agent.SetDestination(Home);
                return;
            }
            if (Vector3.Distance(transform.position, Target.transform.position) > 1.9f)
            {
                Agent.isStopped = false;
                if ((Agent.destination - Target.transform.position).sqrMagnitude > 0.25f) Agent.SetDestination(Target.transform.position);
                return;
            }
            Agent.isStopped = true;
            Face(Target.transform.position);
            if (Time.time < _nextAttack) return;
            _nextAttack = Time.time + AttackSeconds;
            PlayAttack();
            Target.TakeDamage(HitFor(CombatMath.Roll(CombatMath.PlayerMaxHit(Level.Value), Rng, Level.Value, Target.DisplayLevel)), this);
        }

        /// <summary>The damage of a blow it rolled.</summary>
        protected virtual int HitFor(int rolled) => rolled;

        /// <summary>The nearest living player or crewmate within aggro range.</summary>
        private Combatant Nearest()
        {
            Combatant best = null;
            float bestSq = AggroRange * AggroRange;
            void Consider(Combatant c)
            {
                if (c == null || !c.IsAlive) return;
                float sq = (c.transform.position - transform.position).sqrMagnitude;
                if (sq < bestSq) { bestSq = sq; best = c; }
            }
            foreach (var client in NetworkManager.ConnectedClientsList)
            {
                var player = client.PlayerObject != null ? client.PlayerObject.GetComponent<PlayerController>() : null;
                if (player == null) continue;
                Consider(player);
                foreach (var mate in player.Crew) Consider(mate);
            }
            return best;
        }

        /// <summary>What a blow of this size would take off, without taking it.</summary>
        public override int PreviewDamage(int amount, bool ability = false) =>
            Exposed ? Mathf.RoundToInt(amount * ExposedScale) : amount;

        /// <summary>Server: the blow lands; whoever struck it becomes its quarry if it had none.</summary>
        public override void TakeDamage(int amount, Combatant from, bool ability = false)
        {
            if (!IsServer || Dead.Value) return;
            int landed = Mathf.Clamp(Absorb(amount, ability), 0, Hp.Value);
            Hp.Value -= landed;
            ShowHitRpc(landed);
            if (Target == null && from != null && from.IsAlive) Target = from;
            if (Hp.Value == 0) Die(from != null ? from.KillCredit : null);
        }

        /// <summary>Server: what actually lands of a blow, spending whatever it spends.</summary>
        protected virtual int Absorb(int amount, bool ability) => PreviewDamage(amount, ability);

        /// <summary>Server: down, the killer's player paid (shared with the party), the drops
        /// rolled, and back to life after RespawnSeconds.</summary>
        protected virtual void Die(PlayerController credit)
        {
            Dead.Value = true;
            Target = null;
            Agent.isStopped = true;
            if (credit != null) credit.OnKill(this);
            if (MobSpawner.Instance != null)
                foreach (var drop in Drops)
                    if (Rng.NextDouble() < drop.Chance)
                        MobSpawner.Instance.DropItem(drop.ItemId, transform.position + new Vector3((float)Rng.NextDouble() - 0.5f, 0f, (float)Rng.NextDouble() - 0.5f), credit);
            StartCoroutine(Respawn());
        }

        private IEnumerator Respawn()
        {
            yield return new WaitForSeconds(RespawnSeconds);
            if (!IsSpawned) yield break;
            Agent.enabled = false;
            transform.position = Home;
            Agent.enabled = true;
            Agent.Warp(Home);
            Agent.ResetPath();
            _netTransform.Teleport(Home, transform.rotation, transform.localScale);
            Revive();
        }

        /// <summary>Owner: the ring under the mob the local player has targeted.</summary>
        public void SetSelected(bool selected) { if (ring != null) ring.SetActive(selected); }

        /// <summary>Server: marked by an Expose special, it takes more for a while.</summary>
        public void Expose(float seconds) => _exposedUntil = Mathf.Max(_exposedUntil, Time.time + seconds);
    }
}
