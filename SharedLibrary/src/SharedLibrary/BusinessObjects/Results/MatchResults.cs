/*
 * Builds per-division rankings for a match. For every stage it scores each result, files it under
 * the person's division and ranks it within that division. It then adds up each person's stage
 * points into an overall ranking. Both public arrays are indexed by the division's position in
 * Person.divisionNames. stageResults[i] holds one ResultStage per stage, in match order, including
 * stages where that division has no results.
 */
using System;
using System.Collections.Generic;
using SharedLibrary.Logic;

namespace SharedLibrary.BusinessObjects.Results
{
	public class MatchResults
	{
	    public List<MatchResult>[] matchResults;
	    public List<ResultStage>[] stageResults;

	    public MatchResults(Match match)
	    {
	    	this.matchResults = new List<MatchResult>[Person.divisionNames.Length];
	    	this.stageResults = new List<ResultStage>[Person.divisionNames.Length];
	    	for(int i = 0; i < Person.divisionNames.Length; i++) {
	    		this.matchResults[i] = new List<MatchResult>();
	    		this.stageResults[i] = new List<ResultStage>();
	    	}
	    	foreach(Stage stage in match.stages) {
	    		// The index in Stage.stageTypes selects the scoring rule: 0 scales each result
	    		// against the best hit factor in its division, and 1 uses raw points.
	    		int stageType = FindStageType(stage);
	    		ResultStage[] resultStage = new ResultStage[Person.divisionNames.Length];
	    		for(int i = 0; i < Person.divisionNames.Length; i++) {
	    			resultStage[i] = new ResultStage();
	    			resultStage[i].stage = stage;
	    			resultStage[i].results = new List<StageResult>();
	    		}
	    		
	    		switch(stageType) {
	    			case 0:
			    		foreach(Result result in stage.results) {
			    			int personClass = FindPersonClass(result.person);
			    			StageResult stageResult = new StageResult();
			    			stageResult.points = PointCalculator.CalculatePoints(result.person, result.score);
			    			stageResult.time = result.time;
			    			stageResult.hf = PointCalculator.CalculateHitFactor(result);
			    			stageResult.person = result.person;
			    			resultStage[personClass].results.Add(stageResult);
			    		}
			    		
			    		for(int i = 0; i < Person.divisionNames.Length; i++) {
			    			// Sorting by hit factor, highest first, puts the division's best
			    			// result at index 0, and every other percentage is measured against
			    			// it.
			    			resultStage[i].results.Sort();
			    			for(int j = 0; j < resultStage[i].results.Count; j++) {
			    				if(j == 0) {
			    					if(resultStage[i].results[j].hf > 0) {
			    						resultStage[i].results[j].percent = 1;
			    						resultStage[i].results[j].stagePoints = stage.maxPoints;
			    					} else {
			    						resultStage[i].results[j].percent = 0;
			    						resultStage[i].results[j].stagePoints = 0;
			    					}
			    				} else {
			    					// Example: a best hit factor of 5.0, this one 4.0 and a stage
			    					// maximum of 100 give percent 0.8 and 80 stage points. A best
			    					// hit factor of 0 gives everyone 0.
			    					resultStage[i].results[j].percent = resultStage[i].results[0].hf == 0 ? 0 : resultStage[i].results[j].hf / resultStage[i].results[0].hf;
			    					resultStage[i].results[j].stagePoints = resultStage[i].results[j].percent * stage.maxPoints;
			    				}
			    			}
			    		}
			    		break;
			    		
			    	case 1:
			    		foreach(Result result in stage.results) {
			    			int personClass = FindPersonClass(result.person);
			    			StageResult stageResult = new StageResult();
			    			stageResult.points = PointCalculator.CalculatePoints(result.person, result.score);
			    			stageResult.time = result.time;
			    			stageResult.hf = PointCalculator.CalculateHitFactor(result);
			    			stageResult.person = result.person;
			    			stageResult.stagePoints = stageResult.points;
			    			// Here points count directly, so 45 of 60 maximum points gives 0.75.
			    			stageResult.percent = (double)stageResult.points / stage.maxPoints;
			    			resultStage[personClass].results.Add(stageResult);
			    		}
			    		
			    		IComparer<StageResult> comparer = new StageResultPointComparer();
			    		
			    		for(int i = 0; i < Person.divisionNames.Length; i++) {
			    			resultStage[i].results.Sort(comparer);
			    		}
			    		break;
			    		
			    	default:
			    		// Reached for any stage type index other than 0 or 1.
			    		throw new Exception("Unknown stage type");
	    		}
	    		
	    		for(int i = 0; i < Person.divisionNames.Length; i++) {
	    			this.stageResults[i].Add(resultStage[i]);
	    		}
	    	}

	    	{
		    	for(int i = 0; i < Person.divisionNames.Length; i++) {
		    		Dictionary<int, MatchResult> results = new Dictionary<int, MatchResult>();
		    		
		    		foreach(ResultStage stage in this.stageResults[i]) {
		    			foreach(StageResult result in stage.results) {
		    				MatchResult matchResult;
		    				// Totals are keyed by person id, so results for the same person on
		    				// different stages add up even when the Person objects differ.
		    				if(!results.TryGetValue(result.person.id, out matchResult)) {
		    					matchResult = new MatchResult();
		    					matchResult.person = result.person;
		    					results.Add(result.person.id, matchResult);
		    				}
		    				matchResult.points += result.stagePoints;
		    			}
		    		}
		    		List<MatchResult> sortedList = new List<MatchResult>();
		    		sortedList.AddRange(results.Values);
		    		sortedList.Sort();
		    		for(int j = 0; j < sortedList.Count; j++) {
		    			if(j == 0) {
		    				sortedList[j].percent = 1;
		    			} else {
		    				// When the leader has 0 points, 0/0 yields NaN, which the percent
		    				// setter stores as 0.
		    				sortedList[j].percent = sortedList[j].points / sortedList[0].points;
		    			}
		    		}
		    		this.matchResults[i].AddRange(sortedList);
		    	} 
	    	}
	    }
		
	    /// <summary>
	    /// Throws for a division not listed in Person.divisionNames, which aborts the whole
	    /// calculation.
	    /// </summary>
	    private int FindPersonClass(Person person) {
	    	for(int i = 0; i < Person.divisionNames.Length; i++) {
	    		if(Person.divisionNames[i].Equals(person.division))
	    			return i;
	    	}
	    	throw new Exception("Invalid person division found.");
	    }
	    
	    private int FindStageType(Stage stage) {
	    	for(int i = 0; i < Stage.stageTypes.Length; i++) {
	    		if(Stage.stageTypes[i].Equals(stage.type))
	    			return i;
	    	}
	    	throw new Exception("Invalid stage type found.");
	    }
    }	
}
