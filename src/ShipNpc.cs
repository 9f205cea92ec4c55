namespace GrandLine
{
    /// <summary>The crew's own ship, moored at every dock. Only a pirate holding OwnerFlag may
    /// sail her, free, to any island the story has opened; her hold is reached through her.</summary>
    public class ShipNpc : Harbour
    {
        public string OwnerFlag = "merry";

        public override bool IsObject => true;

        protected override bool MayUse(PlayerController player)
        {
            if (player.HasFlag(OwnerFlag)) return true;
            player.Notify($"The {DisplayName} isn't your ship. Not yet.");
            return false;
        }

        protected override string GreetingFor(PlayerController player) =>
            $"The {DisplayName} rocks at her moorings. Where to, captain?";

        /// <summary>Free to an opened island, closed (-1) to the rest and to anyone not her owner.</summary>
        public override int FareTo(PlayerController player, IslandDef destination) =>
            player.HasFlag(OwnerFlag) && Open(player, destination) ? 0 : -1;

        public override string Farewell(IslandDef destination) =>
            $"The {DisplayName} casts off for {destination.Name}.";
    }
}
