/*
 * Orders stage results by raw points, highest first, for stages scored on points rather than hit
 * factor.
 */
using System;
using System.Collections.Generic;

namespace SharedLibrary.BusinessObjects.Results
{
    /// <summary>
    /// Use only for sorting.
    /// </summary>
    public class StageResultPointComparer : IComparer<StageResult>
    {
        public int Compare(StageResult x, StageResult y) {
            return -(x.points).CompareTo(y.points);
		}
    }
}
