/*
 * Pairs one stage with the ranked results of a single division on that stage.
 */
using System.Collections.Generic;

namespace SharedLibrary.BusinessObjects.Results
{
	public class ResultStage 
	{
		private Stage _stage;
		private List<StageResult> _results;
	    
		public Stage stage {
			get { return _stage; }
			set { _stage = value; }
		}
		
		public List<StageResult> results {
			get { return _results; }
			set { _results = value; }
		}
	}	
}
