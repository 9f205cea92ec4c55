using Unity.Netcode;
using Unity.Collections;
namespace GrandLine
{
    /// <summary>
    /// Slot.None is -1, outside the 0..4 range of real slots, so code that indexes by slot has to
    /// check for it first.
    /// </summary>
    public enum Slot { Weapon, Hat, Body, Boots, Trinket, None = -1 }
    /// <summary>
    /// Stored as a byte, so there is room for at most 256 special moves, with None being 0.
    /// </summary>
    public enum SpecialMove : byte {
        None, Pistol, OniGiri, Tempo, LeadStar, Meal,
        Peacock
    }
    public enum WeaponStyle { Punch, Slash, Heavy, Thrust, Claws, Shoot,
                                           Kick }
    public enum ItemShape {
        Sword, Gun, Axe, Claws, Hat, Shirt, Boots, Amulet,
        Fish, Bottle, Meat, Fruit, Shell, Gem,
        Pick, Log, Ore, Box, Bar, Hammer
    }

    public enum Grade { Common, Uncommon, Rare }
    /// <summary>
    /// Activity.None takes 0, so every other Activity value is one higher than the Skill of the
    /// same name, and Smelting has no matching Skill at all.
    /// </summary>
    public enum Activity : byte { None, Fishing, Cooking, Woodcutting, Mining, Firemaking, Smelting, Smithing, Agility   }
    public enum AbilityKind
    {
        Strike, // melee blow, carries the wearer's style
        Burst,  // wide AoE around the caster, never looks like a melee swing
        Ranged, // the same blow but reaches further and kicks at range
        Mend,   // self-heal, a slower regen
        Expose, // chip at the target and lay a brief "more dangerous" mark
    }
    public interface INameplate
    {
        UnityEngine.Transform PlateAnchor { get; }   // null → default high above the avatar
        string PlateName { get; }
        int PlateHp { get; }
        int PlateMaxHp { get; }
        bool PlateDead { get; }
        bool PlateIsPlayer { get; }  // styles the plate as a player's, not an enemy's
        string PlateBubble { get; }  // "" → no speech bubble
    }
    public enum ObstacleKind : byte { Log, Net, Beam, Pipe, Rope, Wall }
    /// <summary>
    /// Both strings are Base64 in the XML form of an RSA key, and AQAB is the exponent 65537.
    /// </summary>
    public static class UpdateKey
    {
        // RSA public key — safe to ship with the client.
        public const string Modulus = "25/p/sUrPYSJqsfLefytG+IyASNrkkEkxp+4pu9xyEzIprYlYG4BFXNXwkr6DWD6ioAUzax9V8gfcUrgqzO5eFHwNR0f9pKtA0Nwyuj3uudp+u9QFVz48BdNq+Zufm+0aIs0ioyuDfXjr/GRGbNK9qQPUKbGrrOS9MP4VUBiVv0lZLYSVNuVhA+6Vgg4ex0rALolEk3goVPamexGDECeLw4jbJ3gxobp4WuJJV6ZPRyjfn7bj0XVIpeH0HzJRRmXe3hV981DQy7Uwgh4JyXuVgwMjKDx2sk2LuYsXdWoP87Hpd5jl1pof5Kwk5IRLWkqVzhzH57cLugdAwHeuV3kgIw4+TTYnA6stObTNl2wVGL4gSYpoAABi+GqHOshnlkQxZhIufi0sgnmg8h8sVsbfX8YbpYMH8M7GpqT/wdZPut+oqpW0z00SIfpugTi0iKOAes0S3mBv0eoz0qTVr7/8GmwkzxdTjKLZt9WYBtqmkWzm6JBczk8PjKGa54qw6Mh";
        public const string Exponent = "AQAB";
    }
    public enum Objective { Kill, Flag, Recruit, Reach }
    /// <summary>
    /// The values line up with Activity only by name and not by number, so mapping between the two
    /// has to go by name.
    /// </summary>
    public enum Skill { Fishing, Cooking, Woodcutting, Mining, Firemaking, Smithing, Agility }
    public enum Sfx { Hit, Miss, Swing, Death, LevelUp, Coin, Splash, Sizzle, Sail, Boom }
}
