using UnityEngine;

namespace GrandLine
{
    // Where a quest's thing is, as a point on the map. Each objective kind has its own answer:
    // a kill quest points at the nearest live mob of that name, a flag quest at whoever grants
    // it (a boss while he lives, else the quest-giver), a recruit quest at the recruit, a reach
    // quest at the nearest ferry.
    // Nothing here changes the world - it just answers "if you went now, where would you go?".
    public static class QuestTracker
    {
        public static Vector3? Locate(QuestDef quest, Vector3 from)
        {
            if (quest == null)
            {
                return null;
            }
            switch (quest.Objective)
            {
                case Objective.Kill:
                    return NearestMob(quest.Target, from);
                case Objective.Flag:
                    // A living boss with the flag wins over the quest-giver. A dead one is
                    // skipped, and the search falls through to the NPC.
                    foreach (Boss boss in Object.FindObjectsByType<Boss>(FindObjectsSortMode.None))
                    {
                        if (boss.FlagId == quest.Target && boss.IsAlive)
                        {
                            return boss.transform.position;
                        }
                    }
                    // The first NPC found is taken, not the nearest, and FindObjectsByType with
                    // FindObjectsSortMode.None gives no fixed order.
                    foreach (FlagNpc npc in Object.FindObjectsByType<FlagNpc>(FindObjectsSortMode.None))
                    {
                        if (npc.GrantsFlag == quest.Target)
                        {
                            return npc.transform.position;
                        }
                    }
                    return null;
                case Objective.Recruit:
                    foreach (RecruitNpc npc in Object.FindObjectsByType<RecruitNpc>(FindObjectsSortMode.None))
                    {
                        if (npc.CrewId == quest.Target)
                        {
                            return npc.transform.position;
                        }
                    }
                    return null;
                case Objective.Reach:
                    // Already here: nothing left to point at
                    if (Islands.Nearest(from).Id == quest.Target)
                    {
                        return null;
                    }
                    // The answer is the nearest ferry of any kind, not one that goes to the
                    // target.
                    FerryNpc best = null;
                    float bestSq = float.MaxValue;
                    foreach (FerryNpc ferry in Object.FindObjectsByType<FerryNpc>(FindObjectsSortMode.None))
                    {
                        float sq = (ferry.transform.position - from).sqrMagnitude;
                        if (sq < bestSq)
                        {
                            bestSq = sq;
                            best = ferry;
                        }
                    }
                    return best != null ? best.transform.position : (Vector3?)null;
                default:
                    return null;
            }
        }

        // The name a minimap marker shows: the enemy for a kill, the ferry for a reach,
        // the title otherwise.
        public static string LabelFor(QuestDef quest)
        {
            if (quest == null)
            {
                return "";
            }
            switch (quest.Objective)
            {
                case Objective.Kill:
                    return quest.Target;
                case Objective.Reach:
                    return "Ferry";
                default:
                    return quest.Title;
            }
        }

        public static Vector3? NearestMob(string displayName, Vector3 from)
        {
            Mob best = null;
            float bestSq = float.MaxValue;
            foreach (Mob mob in Object.FindObjectsByType<Mob>(FindObjectsSortMode.None))
            {
                // Dead mobs are skipped, so the marker moves on to the next live one of that name,
                // or gives null when none is left.
                if (!mob.IsAlive || mob.Name.Value.ToString() != displayName)
                {
                    continue;
                }
                float sq = (mob.transform.position - from).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = mob;
                }
            }
            return best != null ? best.transform.position : (Vector3?)null;
        }

        // The nearest component of a type, by its transform's position; null when there is none.
        public static Vector3? Nearest<T>(Vector3 from) where T : Component
        {
            T best = null;
            float bestSq = float.MaxValue;
            foreach (T c in Object.FindObjectsByType<T>(FindObjectsSortMode.None))
            {
                float sq = (c.transform.position - from).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = c;
                }
            }
            return best != null ? best.transform.position : (Vector3?)null;
        }

    }

    public class QuestDef
    {
        public string Id;
        public string Title;
        public string Detail;
        public Objective Objective;
        public string Target; // mob name, flag key, crew id or island id, depending on Objective
        public int Count = 1;
        public int Level = 1; // level of the monster being killed, for Objective.Kill
        public int Berries;
        public string Done;

        public int Xp
        {
            get
            {
                float toNextLevel = CombatMath.XpToNext(Level);
                float frac;
                switch (Objective)
                {
                    case Objective.Flag:
                        // The "merry" and "giants" flag quests pay the lower 0.14 share instead of
                        // 0.33.
                        frac = Id == "merry" || Id == "giants" ? 0.14f : 0.33f;
                        break;
                    case Objective.Kill:
                        frac = 0.17f;
                        break;
                    case Objective.Recruit:
                        frac = 0.14f;
                        break;
                    default:
                        frac = 0.10f;
                        break;
                }

                // For example, if XpToNext(Level) is 200, a kill quest gives 200 × 0.17 = 34.
                return Mathf.RoundToInt(toNextLevel * frac);
            }
        }
    }
}
