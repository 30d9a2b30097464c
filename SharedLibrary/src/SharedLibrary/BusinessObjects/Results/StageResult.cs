/*
 * Holds one person's computed result on a stage: raw points, time, hit factor, the stage points
 * awarded and the share of the stage they represent.
 */
using System;

namespace SharedLibrary.BusinessObjects.Results
{
    public class StageResult : IComparable<StageResult>
	{
	    private int _points;
	    private double _time;
	    private double _hf;
	    private double _stagePoints;
	    private double _percent;
	    
	    private Person _person;
	    
	    public int points {
	    	get { return _points; }
	    	set { _points = value; }
	    }
	    
	    public double time {
	        get { return _time; }
	        // Each double setter here stores NaN as 0.
	        set { _time = Double.IsNaN(value) ? 0 : value; }
	    }
	    public double hf {
	        get { return _hf; }
	        set { _hf = Double.IsNaN(value) ? 0 : value; }
	    }
		
	    public double stagePoints {
	        get { return _stagePoints; }
	        set { _stagePoints = Double.IsNaN(value) ? 0 : value; }
	    }
	    public double percent {
	        get { return _percent; }
	        set { _percent = Double.IsNaN(value) ? 0 : value; }
	    }
	    
	    public Person person {
	        get { return _person; }
	        set { _person = value; }
	    }
	    
	    public int CompareTo(StageResult other) {
	        // Negated so that a plain Sort orders results by hit factor, highest first.
	        return -(this.hf).CompareTo(other.hf);
	    }
	}
}
