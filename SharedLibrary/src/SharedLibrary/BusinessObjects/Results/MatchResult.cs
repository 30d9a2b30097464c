/*
 * Holds one person's point total over all stages of a match and their share of the division
 * leader's total.
 */
using System;

namespace SharedLibrary.BusinessObjects.Results
{
    public class MatchResult : IComparable<MatchResult>
	{
	    private double _percent;
	    private double _points;
		
	    private Person _person;
		
	    public double percent {
	        get { return _percent; }
	        // NaN, as from 0/0, is stored as 0.
	        set { _percent = Double.IsNaN(value) ? 0 : value; }
	    }
	    public double points {
	        get { return _points; }
	        set { _points = Double.IsNaN(value) ? 0 : value; }
	    }
		
	    public Person person {
	    	get { return _person; }
	    	set { _person = value; }
	    }
	    
	    public int CompareTo(MatchResult other) {
	        // Negated so that a plain Sort puts the highest points first.
	        return -(this.points).CompareTo(other.points);
	    }
	}
}
