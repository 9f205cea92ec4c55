using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// <summary>A place a player stands and works through a shift — woodcutting,
    /// mining, fishing, cooking, smithing. Shared so that moving aside, breaking off and the
    /// server's loop all treat them the same.</summary>
    public abstract class WorkSpot : Interactable
    {
        public abstract Activity Kind { get; }
        /// <summary>
        /// Returning false refuses the shift before any turn is taken.
        /// </summary>
        public abstract bool Begin(PlayerController player);
        /// <summary>
        /// Runs one turn; returning true asks for another.
        /// </summary>
        public abstract bool Work(PlayerController player);
        /// <summary>
        /// Stations that override this change their own pace; the server waits this long between
        /// Work calls.
        /// </summary>
        public virtual float WorkInterval => 2.4f;   // seconds between turns

        public override void Interact(PlayerController player) => player.StartWork(this);
    }
}
