using SharedLibrary.BusinessObjects;
using SharedLibrary.Logic;
using Xunit;

namespace SharedLibrary.Tests
{
    /// <summary>
    /// Result entry: the result box sets Score.scoreString on every key and calls
    /// FormatScoreString when it loses focus; the row shows PointCalculator's points and hit factor.
    /// </summary>
    public class HitStringTests
    {
        [Fact]
        public void TypedHitStringGivesCountsShotsAndGroupedForm()
        {
            Score score = new Score();
            score.scoreString = "3A2CM";
            Assert.Equal(new[] { 3, 2, 0, 1, 0, 0, 0 }, new[] { score.a, score.c, score.d, score.m, score.n, score.p, score.l });
            Assert.Equal(6, score.shots);

            score.FormatScoreString();
            Assert.Equal("AA AC CM", score.scoreString);
            Assert.Equal(6, score.shots);
        }

        [Fact]
        public void ParsingRules()
        {
            // Unknown characters, lowercase and spaces drop a pending number and add no hit.
            Score unknown = new Score("2xA a 3 C");
            Assert.Equal(1, unknown.a);
            Assert.Equal(1, unknown.c);
            // A repeat count is capped at 99.
            Assert.Equal(99, new Score("150A").a);
            // N and P are counted but are not shots.
            Score penalties = new Score("2A2NP");
            Assert.Equal(2, penalties.n);
            Assert.Equal(1, penalties.p);
            Assert.Equal(2, penalties.shots);
        }

        [Fact]
        public void FormattingGroupsPlatesAndKeepsNonShotsInGroup()
        {
            Score score = new Score("A2LAN3A");
            score.FormatScoreString();
            Assert.Equal("A L L ANA AA", score.scoreString);
            Assert.Equal(2, score.l);
            Assert.Equal(7, score.shots);
        }

        [Fact]
        public void PointsAndHitFactor()
        {
            Score score = new Score("ACD");
            Assert.Equal(9, PointCalculator.CalculatePoints(new Person(1, "Minor", Person.divisionNames[3], false), score));
            Assert.Equal(11, PointCalculator.CalculatePoints(new Person(2, "Major", Person.divisionNames[3], true), score));
            // Penalties never make the points negative.
            Person person = new Person(3, "Penalty", Person.divisionNames[3], false);
            Assert.Equal(0, PointCalculator.CalculatePoints(person, new Score("AMN")));

            Assert.Equal(5.0, PointCalculator.CalculateHitFactor(new Result(person, new Score("8A"), 8.0)));
            Assert.Equal(0.0, PointCalculator.CalculateHitFactor(new Result(person, new Score("8A"), 0)));
        }
    }
}
