/*
 * Checks the level and hit math without a scene. For every level from 2 to 99, XpForLevel gives
 * the first XP of that level, one less belongs to the level below, and XpToNext matches the gap
 * between thresholds; level 99 is the cap even at int.MaxValue. Seed 7 makes the 2000 rolls repeat
 * exactly: plain rolls fall in 1..10, rolls with the two extra arguments in 0..10, and both a 0
 * and a 10 must occur.
 */
using Xunit;

namespace GrandLine.Tests
{
    public class CombatMathTests
    {
        [Fact]
        public void LevelsComeFromXpAndBack()
        {
            Assert.Equal(1, CombatMath.LevelFor(0));
            Assert.Equal(0, CombatMath.XpForLevel(1));
            for (int level = 2; level <= 99; level++)
            {
                int xp = CombatMath.XpForLevel(level);
                Assert.Equal(level, CombatMath.LevelFor(xp));
                Assert.Equal(level - 1, CombatMath.LevelFor(xp - 1));
                Assert.Equal(CombatMath.XpToNext(level - 1), xp - CombatMath.XpForLevel(level - 1));
            }
            Assert.Equal(99, CombatMath.LevelFor(int.MaxValue));
        }

        [Fact]
        public void RollsStayWithinTheMaxHit()
        {
            var rng = new System.Random(7);
            bool missed = false, maxed = false;
            for (int i = 0; i < 2000; i++)
            {
                int plain = CombatMath.Roll(10, rng);
                Assert.InRange(plain, 1, 10);
                int contested = CombatMath.Roll(10, rng, 1, 40);
                Assert.InRange(contested, 0, 10);
                missed |= contested == 0;
                maxed |= plain == 10;
            }
            Assert.True(missed && maxed);
        }
    }
}
