/*
 * Holds the storyline as one ordered array of quest definitions, plus three lookups over it. Get
 * and IndexOf find a quest by its Id with a linear scan. Current works out a character's position
 * from nothing but the set of completed ids: it walks the array from the start and returns the
 * first quest whose Id is not in that set. Because of this, the order of entries in Chain is the
 * order of play. Inserting, removing or reordering entries changes both the indices IndexOf
 * reports and which quest Current picks for a character who has already made progress.
 */
using System.Collections.Generic;

namespace GrandLine
{
    /// The main storyline, in the order the quests are played.
    public static class Quests
    {
        /// <summary>
        /// Twenty-nine quests, in play order. Objective decides how Target is read. Kill entries
        /// name the enemies to count, such as "Marine", and set Count. Flag, Recruit and Reach
        /// entries use a lowercase key and leave Count unset. Target is separate from Id:
        /// "arlongpark" reaches the target "arlong", which is also the Target of the later "arlong"
        /// fight. "reverse" reaches "whisky". Level never goes down along the array, rising from 2
        /// to 27. Berries can be zero, as it is for "merry". Ids must stay unique, because every
        /// lookup stops at its first match.
        /// </summary>
        public static readonly QuestDef[] Chain = {
            new QuestDef { Id = "marines", Title = "Shells Town",
                Detail = "Morgan's marines hold the square. Thin them out.",
                Objective = Objective.Kill, Target = "Marine", Count = 5, Level = 2,
                Berries = 60,
                Done = "The square is quieter. Morgan won't like that." },
            new QuestDef { Id = "morgan", Title = "Axe-Hand Morgan",
                Detail = "The captain himself stands behind the outpost. Put him down.",
                Objective = Objective.Flag, Target = "morgan", Level = 5,
                Berries = 200,
                Done = "Shells Town is free. Somebody tied up behind the outpost would like a word." },
            new QuestDef { Id = "zoro", Title = "Cut Him Loose",
                Detail = "The swordsman the marines strung up will sail with you now.",
                Objective = Objective.Recruit, Target = "zoro", Level = 5,
                Berries = 80,
                Done = "A crew of two. The ferryman is running again — Orange Town next." },
            new QuestDef { Id = "orange", Title = "Orange Town",
                Detail = "Pay the ferryman on the dock and see what Buggy has done to the place.",
                Objective = Objective.Reach, Target = "orange", Level = 6,
                Berries = 100,
                Done = "Orange Town. Clown-shaped problem, straight ahead." },
            new QuestDef { Id = "buggy", Title = "Buggy the Clown",
                Detail = "He can't be touched while his crew are around him. Clear them, then him.",
                Objective = Objective.Flag, Target = "buggy", Level = 8,
                Berries = 500,
                Done = "Buggy is in pieces and the town is yours. The navigator is ready to talk." },
            new QuestDef { Id = "nami", Title = "A Navigator",
                Detail = "Nobody sails the Grand Line without one. Find her in Orange Town.",
                Objective = Objective.Recruit, Target = "nami", Level = 8,
                Berries = 200,
                Done = "Captain, swordsman, navigator. The ferryman will take you on to Syrup Village." },
            new QuestDef { Id = "syrup", Title = "Syrup Village",
                Detail = "A quiet village, a rich heiress, and a butler nobody has looked at closely.",
                Objective = Objective.Reach, Target = "syrup", Level = 9,
                Berries = 200,
                Done = "Syrup Village. The liar on the hill has been shouting about pirates for a week." },
            new QuestDef { Id = "blackcats", Title = "The Black Cat Pirates",
                Detail = "Kuro's crew are already ashore. Cut them down before they reach the house.",
                Objective = Objective.Kill, Target = "Black Cat Pirate", Count = 6, Level = 9,
                Berries = 300,
                Done = "The slope is clear. Their captain is waiting at the top, and he is not a butler." },
            new QuestDef { Id = "kuro", Title = "Captain Kuro",
                Detail = "Three years undercover for this. He is faster than anything you've fought.",
                Objective = Objective.Flag, Target = "kuro", Level = 11,
                Berries = 900,
                Done = "Kuro is finished. Somebody should tell the village — and their best liar wants to come along." },
            // Usopp makes you four. Kaya hands you a ship — the
            // Going Merry, moored in every harbour from here on, free.
            new QuestDef { Id = "usopp", Title = "A Sniper",
                Detail = "He'll talk you into it himself. Find Usopp in Syrup Village.",
                Objective = Objective.Recruit, Target = "usopp", Level = 11,
                Berries = 300,
                Done = "Four of you. Kaya, the girl up at the mansion, has been asking for you." },
            new QuestDef { Id = "merry", Title = "The Going Merry",
                Detail = "Kaya owes you her life and knows it. She's waiting by the gate in Syrup Village.",
                Objective = Objective.Flag, Target = "merry", Level = 11,
                Berries = 0,
                Done = "A ship of your own. She's moored at every dock: click her to sail anywhere you've opened up, free. The Baratie is next." },
            // Sanji comes off the sea: Krieg's buccaneers have taken his
            // floating restaurant, and the big gun is the man himself.
            new QuestDef { Id = "baratie", Title = "The Baratie",
                Detail = "A restaurant floating in the middle of nowhere, and an armada parked outside it.",
                Objective = Objective.Reach, Target = "baratie", Level = 12,
                Berries = 300,
                Done = "The Baratie. Krieg's men are eating the furniture." },
            new QuestDef { Id = "kriegmen", Title = "Krieg's Armada",
                Detail = "Thin out the pirates swarming the deck before their captain wades in.",
                Objective = Objective.Kill, Target = "Krieg Pirate", Count = 8, Level = 12,
                Berries = 500,
                Done = "The deck is clearing. The man in the armour has noticed you." },
            new QuestDef { Id = "krieg", Title = "Don Krieg",
                Detail = "Wootz steel head to foot, and a habit of fighting dirtiest when he's losing.",
                Objective = Objective.Flag, Target = "krieg", Level = 14,
                Berries = 1600,
                Done = "Krieg's armour is scrap. The cook has opinions about joining you — hear them." },
            new QuestDef { Id = "sanji", Title = "A Cook",
                Detail = "Nobody crosses the Grand Line on ship's biscuit. Ask Sanji.",
                Objective = Objective.Recruit, Target = "sanji", Level = 14,
                Berries = 400,
                Done = "Sanji signs on. Nami has gone quiet about where the ferry goes next." },
            // Arlong Park: Arlong is the level-18 gatekeeper to
            // Loguetown, where it all began.
            new QuestDef { Id = "arlongpark", Title = "Arlong Park",
                Detail = "The fishmen's compound, and the reason your navigator keeps looking east.",
                Objective = Objective.Reach, Target = "arlong", Level = 15,
                Berries = 500,
                Done = "Arlong Park. Somebody has been paying this place for a very long time." },
            new QuestDef { Id = "fishmen", Title = "The Fishmen",
                Detail = "Arlong's officers hold the compound. They are stronger than you in water and out of it.",
                Objective = Objective.Kill, Target = "Fishman", Count = 10, Level = 15,
                Berries = 900,
                Done = "The compound is quiet. Only the saw-nosed one left." },
            new QuestDef { Id = "arlong", Title = "Arlong",
                Detail = "He heals in his own pool. Fight him away from it, or finish him fast.",
                Objective = Objective.Flag, Target = "arlong", Level = 18,
                Berries = 4000,
                Done = "Arlong Park is rubble. One town left before the Grand Line: Loguetown, where it all began." },
            new QuestDef { Id = "loguetown", Title = "The Town of the Beginning and the End",
                Detail = "Gol D. Roger was executed in Loguetown. Sail there and see the platform for yourself.",
                Objective = Objective.Reach, Target = "loguetown", Level = 18,
                Berries = 1000,
                Done = "Loguetown. Marines on every corner, and one of them is looking for you." },
            new QuestDef { Id = "smokermen", Title = "Smoker's Marines",
                Detail = "The whole garrison is out. Thin them before their captain arrives.",
                Objective = Objective.Kill, Target = "Loguetown Marine", Count = 10, Level = 18,
                Berries = 2000,
                Done = "The garrison scatters. White smoke is rolling down the plaza." },
            new QuestDef { Id = "smoker", Title = "The White Hunter",
                Detail = "Captain Smoker is made of smoke: fists pass through him. Your crew's special moves land in full.",
                Objective = Objective.Flag, Target = "smoker", Level = 21,
                Berries = 6000,
                Done = "The smoke clears. That's the East Blue done — and the lighthouse is pointing at Reverse Mountain." },
            new QuestDef { Id = "reverse", Title = "Reverse Mountain",
                Detail = "Up the mountain, down the other side, into the Grand Line. The first town is throwing a party for you.",
                Objective = Objective.Reach, Target = "whisky", Level = 21,
                Berries = 2000,
                Done = "Whisky Peak. A whole town cheering pirates ashore — and a graveyard full of crosses behind it." },
            new QuestDef { Id = "baroque", Title = "The Welcome Party",
                Detail = "Every one of them is a Baroque Works bounty hunter. Put the welcoming committee down.",
                Objective = Objective.Kill, Target = "Baroque Agent", Count = 12, Level = 21,
                Berries = 3000,
                Done = "The town's asleep face down in the sake. Something is exploding by the graveyard." },
            new QuestDef { Id = "mr5", Title = "Mr. 5",
                Detail = "His bombs land where you're standing. When the red ring appears under you, walk out of it.",
                Objective = Objective.Flag, Target = "mr5", Level = 24,
                Berries = 10000,
                Done = "Mr. 5 is out cold. The girl he was sent to kill would like a word." },
            new QuestDef { Id = "vivi", Title = "A Princess",
                Detail = "Miss Wednesday isn't who Baroque Works thinks she is. Talk to Vivi by the graveyard.",
                Objective = Objective.Recruit, Target = "vivi", Level = 24,
                Berries = 3000,
                Done = "Vivi and Carue sign on — as far as Alabasta, where she'll stay. The Log Pose is swinging toward Little Garden." },
            new QuestDef { Id = "garden", Title = "Little Garden",
                Detail = "The Log Pose has settled on an island where nothing has changed since the age of the dinosaurs.",
                Objective = Objective.Reach, Target = "garden", Level = 24,
                Berries = 3000,
                Done = "Little Garden. Trees taller than the Merry's mast, and somewhere inside the jungle two giants are still fighting." },
            new QuestDef { Id = "dinosaurs", Title = "The Age of Dinosaurs",
                Detail = "Everything in this jungle is bigger than you and hungry. Thin them out.",
                Objective = Objective.Kill, Target = "Dinosaur", Count = 10, Level = 24,
                Berries = 4000,
                Done = "The jungle goes quiet. Somebody has built a house out of candle wax by the giants' arena." },
            new QuestDef { Id = "mr3", Title = "Mr. 3",
                Detail = "He's coated in wax: it has to come off before he can be hurt. Specials melt it three times as fast, and it sets again if you give him time.",
                Objective = Objective.Flag, Target = "mr3", Level = 27,
                Berries = 12000,
                Done = "The wax cracks and Mr. 3 runs for it. The giants have stopped fighting to stare at you." },
            new QuestDef { Id = "giants", Title = "The Warriors of Elbaf",
                Detail = "Dorry and Brogy have been duelling for a hundred years. Go and say hello — carefully.",
                Objective = Objective.Flag, Target = "giants", Level = 27,
                Berries = 5000,
                Done = "Gegyagyagya! A giant's gift and a giant's blessing. That's as far as the Log Pose reaches, for now." },
        };

        /// <summary>
        /// Returns the definition whose Id matches, or null when none does, so callers must check
        /// for null before reading fields. If an id were duplicated, the earlier entry in Chain
        /// would always win.
        /// </summary>
        public static QuestDef Get(string id)
        {
            // String == is an ordinal, case-sensitive comparison, so "Morgan" finds nothing while
            // "morgan" finds the captain's quest.
            foreach (var q in Chain) if (q.Id == id) return q;
            // Reached only after every entry has failed to match, for example for an unknown id or
            // an Id that has since been removed from the chain.
            return null;
        }

        /// <summary>
        /// Gives a quest's position in play order, or -1 when the id is absent. For example,
        /// "marines" is 0, "zoro" is 2 and "giants" is 28. Comparing two results tells which of two
        /// quests comes first in the storyline.
        /// </summary>
        public static int IndexOf(string id)
        {
            // Uses the same ordinal, first-match comparison as Get, so Get(id) is always
            // Chain[IndexOf(id)] whenever IndexOf(id) is not -1.
            for (int i = 0; i < Chain.Length; i++) if (Chain[i].Id == id) return i;
            // -1 is the only "not found" value. Callers must check for it before using the result
            // as an index into Chain.
            return -1;
        }

        /// The quest a character should be doing now.
        public static QuestDef Current(ICollection<string> completed)
        {
            // Finished quests are skipped, and the first unfinished one is returned, whatever
            // comes after it. With completed = {"marines", "zoro"}, "marines" is skipped, "morgan"
            // is not in the set and is returned, and the finished "zoro" has no effect. With an
            // empty collection the result is "marines". Ids in completed that are not in Chain are
            // never looked at. The cost of each Contains call depends on the collection passed in:
            // constant time for a HashSet, linear for a List.
            foreach (var q in Chain) if (!completed.Contains(q.Id)) return q;
            // Null here means every quest in Chain is in completed, which is the end of the
            // storyline. Callers should treat null as "nothing left to do", not as an error.
            // Appending new quests to the end of Chain makes this return the first new one for
            // characters who had finished everything before.
            return null;
        }
    }
}
