/*
 * Supplies a one-line examine text for a display name, from a fixed table or, failing that, a
 * generated sentence. Lookups go only through For, which reads the static table and never changes
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    public static class Examines
    {
        /// <summary>
        /// Returns the table entry when the name matches a key exactly (ordinal comparison, so case
        /// counts), otherwise builds a fallback sentence. A null name throws from the dictionary
        /// lookup rather than reaching the fallback.
        /// </summary>
        public static string For(string name)
        {
            // The article depends only on whether the first character is one of the uppercase
            // letters A, E, I, O or U, so "Ogre" gives "It's an Ogre." but "ogre" gives "It's a
            // ogre.". The length check keeps an empty name from indexing past the end, giving
            // "It's a .".
            if (!Lines.TryGetValue(name, out var s))
                return "It's " + (name.Length > 0 && "AEIOU".IndexOf(name[0]) >= 0 ? "an" : "a") + " " + name + ".";
            return s;
        }

        /// <summary>
        /// Indexer-style initialisers overwrite rather than throw on a repeated key. Both spellings
        /// of Vivi are listed so either display name gets the same line.
        /// </summary>
        static readonly Dictionary<string, string> Lines = new()
        {
            ["Marine"]           = "One of Morgan's. The uniform does most of the work.",
            ["Axe-Hand Morgan"]  = "He has an axe for a hand, and he'd like you to notice.",
            ["Buggy Pirate"]     = "Painted face, blunt cutlass, sharp laugh.",
            ["Buggy the Clown"]  = "Whatever you do, don't mention the nose.",
            ["Black Cat Pirate"] = "Cat ears. Real claws.",
            ["Captain Kuro"]     = "A butler who pushes his glasses up with his palm. Nobody trusts that.",
            ["Krieg Pirate"]     = "Hungry, armed, and very loud about both.",
            ["Don Krieg"]        = "More armour than man.",
            ["Fishman"]          = "Ten times as strong as a human, and he'll tell you so.",
            ["Arlong"]           = "A saw for a nose and a grudge for a heart.",
            ["Loguetown Marine"] = "Smoker's men. They salute the platform on the way past.",
            ["Captain Smoker"]   = "Smoke all the way down. Fists pass straight through.",
            ["Baroque Agent"]    = "A number, not a name.",
            ["Mr. 5"]            = "Everything he touches goes bang. Don't ask about the nose.",
            ["Dinosaur"]         = "Nobody has told it that dinosaurs died out.",
            ["Mr. 3"]            = "Candle wax, harder than steel. The 3 is his hair.",
            ["Shopkeeper"]       = "Buys cheap, sells dear, smiles throughout.",
            ["Banker"]           = "Keeps the same books at every dock. Nobody knows how.",
            ["Ferryman"]         = "He'll take you anywhere you've earned the right to go.",
            ["Going Merry"]      = "A caravel with a sheep for a figurehead. She's yours.",
            ["Bounty board"]     = "Wanted posters. Some of them are hiring.",
            ["Fishing spot"]     = "Something down there is biting.",
            ["Campfire"]         = "Warm, smoky, and good for cooking on.",
            ["Galley stove"]     = "The Baratie's. Burns less than a campfire does.",

            ["Kaya"]             = "The heiress of Syrup Village, and a better judge of butlers now.",

            ["Roronoa Zoro"]     = "A swordsman with three swords and no sense of direction.",
            ["Nami"]             = "Navigator. Keep your hand on your wallet.",
            ["Usopp"]            = "Captain of eight thousand men, by his own count.",
            ["Sanji"]            = "Cooks like an angel, fights with his feet, smokes like a chimney.",
            ["Vivi"]             = "A princess a long way from home.",
            ["Nefertari Vivi"]   = "A princess a long way from home.",

            ["Dorry the Blue Ogre"] = "A hundred years into a duel, and in no hurry.",
            ["Brogy the Red Ogre"]  = "A hundred years into a duel, and still laughing.",
        };
    }
}
