using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// <summary>What makes a boss more than a big mob: the one thing its quest text warns of.</summary>
    public enum BossRule
    {
        None,
        Guarded,   // can't be touched while his crew stand around him
        Fast,      // faster on his feet and with his blows than anything before him
        Armoured,  // steel takes half of every blow; hits twice as hard once below half HP
        Pool,      // heals while he stands in his pool at home
        Smoke,     // plain blows pass through; specials land in full
        Bombs,     // a red ring under his quarry, then a blast where it was
        Wax,       // hits go into the wax first; specials melt it three times as fast; it sets again
    }

    /// <summary>A mob that grants a story flag to whoever defeats it.</summary>
    public class Boss : Mob
    {
        public string FlagId = "";
        public BossRule Rule;
        public NetworkVariable<int> Wax = new NetworkVariable<int>();

        public const float GuardRange = 6f, PoolRange = 3f, BombRadius = 2.5f, BombFuse = 2f, BombEvery = 6f, WaxSetsAfter = 6f;
        /// <summary>How much faster a special melts the wax than a plain blow.</summary>
        public const int WaxMelt = 3;

        private float _nextTick, _nextBomb, _lastHit;

        protected override int Rank => 3;
        public override bool ProperName => true;
        /// <summary>A full coat of wax: half his HP.</summary>
        public int MaxWax => MaxHp.Value / 2;

        public override void OnNetworkSpawn()
        {
            if (IsServer && Rule == BossRule.Fast) { Agent.speed *= 1.6f; AttackSeconds *= 0.6f; }
            base.OnNetworkSpawn();
        }

        protected override void Revive()
        {
            base.Revive();
            Wax.Value = Rule == BossRule.Wax ? MaxWax : 0;
        }

        /// <summary>True while any of his crew stands within GuardRange.</summary>
        private bool Guarded()
        {
            foreach (var m in FindObjectsByType<Mob>(FindObjectsSortMode.None))
                if (m is not Boss && m.IsAlive && (m.transform.position - transform.position).sqrMagnitude < GuardRange * GuardRange) return true;
            return false;
        }

        /// <summary>The wax a blow of this size would take off.</summary>
        private int WaxTaken(int amount, bool ability) => Mathf.Min(Wax.Value, amount * (ability ? WaxMelt : 1));

        public override int PreviewDamage(int amount, bool ability = false)
        {
            amount = base.PreviewDamage(amount, ability);
            switch (Rule)
            {
                case BossRule.Guarded: return Guarded() ? 0 : amount;
                case BossRule.Armoured: return amount / 2;
                case BossRule.Smoke: return ability ? amount : 0;
                // What the wax doesn't stop: 10 wax takes all of a plain 7, and stops 4 of a special's 7.
                case BossRule.Wax: return amount - Mathf.CeilToInt(WaxTaken(amount, ability) / (float)(ability ? WaxMelt : 1));
                default: return amount;
            }
        }

        protected override int Absorb(int amount, bool ability)
        {
            int landed = PreviewDamage(amount, ability);
            if (Rule == BossRule.Wax)
            {
                Wax.Value -= WaxTaken(base.PreviewDamage(amount, ability), ability);
                _lastHit = Time.time;
            }
            return landed;
        }

        protected override int HitFor(int rolled) =>
            Rule == BossRule.Armoured && Hp.Value * 2 < MaxHp.Value ? rolled * 2 : rolled;

        protected override void ServerTick()
        {
            if (Time.time >= _nextTick)
            {
                _nextTick = Time.time + 1f;
                if (Rule == BossRule.Pool && (transform.position - Home).sqrMagnitude < PoolRange * PoolRange)
                    Hp.Value = Mathf.Min(MaxHp.Value, Hp.Value + Mathf.Max(1, MaxHp.Value / 20));
                if (Rule == BossRule.Wax && Time.time - _lastHit > WaxSetsAfter)
                    Wax.Value = Mathf.Min(MaxWax, Wax.Value + Mathf.Max(1, MaxWax / 10));
                if (Rule == BossRule.Bombs && Target != null && Time.time >= _nextBomb)
                {
                    _nextBomb = Time.time + BombEvery;
                    BombRpc(Target.transform.position);
                    StartCoroutine(Blast(Target.transform.position));
                }
            }
            base.ServerTick();
        }

        /// <summary>Server: whoever still stands in the ring when the fuse runs out.</summary>
        private IEnumerator Blast(Vector3 at)
        {
            yield return new WaitForSeconds(BombFuse);
            if (!IsSpawned || Dead.Value) yield break;
            foreach (var c in FindObjectsByType<Combatant>(FindObjectsSortMode.None))
                if (c is not Mob && c.IsAlive && (c.transform.position - at).sqrMagnitude < BombRadius * BombRadius)
                    c.TakeDamage(CombatMath.PlayerMaxHit(Level.Value) * 2, this);
        }

        /// <summary>The red ring, on the ground where the bomb will land.</summary>
        [Rpc(SendTo.Everyone)]
        private void BombRpc(Vector3 at)
        {
            if (Application.isBatchMode) return;
            var mark = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Destroy(mark.GetComponent<Collider>());
            mark.transform.position = at + Vector3.up * 0.03f;
            mark.transform.localScale = new Vector3(BombRadius * 2f, 0.02f, BombRadius * 2f);
            mark.GetComponent<Renderer>().material.color = Color.red;
            Destroy(mark, BombFuse);
        }

        /// <summary>Server: the killer's player gets the flag before the kill is paid, so the
        /// flag quest completes with it.</summary>
        protected override void Die(PlayerController credit)
        {
            if (credit != null)
            {
                Debug.Log($"[GrandLine] {credit.Name.Value} defeated {Name.Value}: flag {FlagId}");
                credit.GrantFlag(FlagId, null);
            }
            base.Die(credit);
        }
    }
}
