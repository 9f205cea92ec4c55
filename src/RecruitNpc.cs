namespace GrandLine
{
    /// <summary>Someone who joins the crew when asked: talking to them recruits CrewId, one of
    /// CrewCatalog's crew, through PlayerController.Recruit.</summary>
    public class RecruitNpc : Interactable
    {
        public string CrewId = "";

        public override void Interact(PlayerController player)
        {
            if (player.HasCrew(CrewId)) player.Notify($"{DisplayName}: \"I'm already with you, captain.\"");
            else if (player.Recruit(CrewId)) player.Notify($"{DisplayName} joins your crew!");
            // Recruit refuses a crewmate whose story has taken them away for good.
            else player.Notify($"{DisplayName}: \"My place is here now.\"");
        }
    }
}
