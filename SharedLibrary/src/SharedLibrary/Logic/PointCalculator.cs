/*
 * Scores a Score by multiplying each letter count by a value that depends on whether the person is
 * flagged major. It also derives a hit factor as points divided by time.
 */
using System;
using SharedLibrary.BusinessObjects;

namespace SharedLibrary.Logic
{
    public static class PointCalculator {

        private static ScoreMultiplier minorMultiplier = new MinorMultiplier();
        private static ScoreMultiplier majorMultiplier = new MajorMultiplier();

        public static int CalculatePoints(Person person, Score score) {
            ScoreMultiplier multiplier = person.major ? majorMultiplier : minorMultiplier;

            // Negative totals are raised to 0. For a minor person with 2A, 1C and 1M the total is
            // 10 + 3 - 10 = 3; for a major one it is 10 + 4 - 10 = 4.
            return Math.Max(0, score.a * multiplier.a + score.c * multiplier.c +
                      score.d * multiplier.d + score.m * multiplier.m +
                      score.n * multiplier.n + score.p * multiplier.p + score.l * multiplier.l);
        }

		public static double CalculateHitFactor(Result result) {
			// A time of 0 yields 0 instead of dividing; otherwise 40 points in 20.00 seconds gives
			// 2.0.
			if(result.time != 0)
				return PointCalculator.CalculatePoints(result.person, result.score) / result.time;
			else
				return 0;
		}

		public static double CalculateHitFactor(double time, int points) {
			if(time != 0)
				return points / time;
			else
				return 0;
		}

    }

    /// <summary>
    /// Major values C and D higher than minor does; M, N and P are worth -10 each in both.
    /// </summary>
    class MajorMultiplier : ScoreMultiplier {
        public int a { get { return 5; } }
        public int c { get { return 4; } }
        public int d { get { return 2; } }
        public int m { get { return -10; } }
        public int n { get { return -10; } }
        public int p { get { return -10; } }
        public int l { get { return 5; } }
    }

    class MinorMultiplier : ScoreMultiplier {
        public int a { get { return 5; } }
        public int c { get { return 3; } }
        public int d { get { return 1; } }
        public int m { get { return -10; } }
        public int n { get { return -10; } }
        public int p { get { return -10; } }
        public int l { get { return 5; } }
    }
}
