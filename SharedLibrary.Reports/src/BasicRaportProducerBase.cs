/*
 * Builds match and stage reports by walking divisions in the order of Person.divisionNames and
 * skipping any division whose match result list is empty. For each division the walk calls the
 * abstract Add* methods for headings and rows, with empty virtual Start/End hooks around each
 * document, division, table and page break. Subclasses choose the output format by overriding
 * these calls, and their Save methods decide when the Produce methods run. The match and results
 * given to the constructor are only read here. Index d is used on Person.divisionNames,
 * matchResults.matchResults and matchResults.stageResults alike, so the three must line up by
 * division.
 */
using System;
using SharedLibrary.BusinessObjects;
using SharedLibrary.BusinessObjects.Results;
using SharedLibrary.Utils;

namespace SharedLibrary.Reports
{
	public abstract class BasicRaportProducerBase
	{
		/// <summary>
		/// Column titles for the header hooks. Each content row carries one more value, the id,
		/// than there are titles: 4 titles over 5 values for the match table and 7 over 8 for the
		/// stage table. Renderers cover this by letting the last title span two columns.
		/// </summary>
		private static string[] matchResultHeadings = { "", "%", "Points", "Competitor" };
		private static string[] stageResultHeadings = { "", "Pts", "Time", "HF", "Stage pts", "Stage %", "Competitor" };

		protected Match match;
		protected MatchResults matchResults;

		public abstract void Save(String path);
		public abstract void Save(System.IO.Stream stream);

		#region abstract produce

		protected abstract void AddMainHeader(String text);
		protected abstract void AddDivisionHeader(String text);
		protected abstract void AddDivisionSubHeader(String text);
		protected abstract void AddStageHeader(String stagenum, String text);
		protected abstract void AddStageSubHeader(String text);
		protected abstract void AddMatchResultHeader(String position, String percent, String points, String name);
		protected abstract void AddMatchResultContent(String position, String percent, String points, String id, String name);
		protected abstract void AddStageResultHeader(String position, String points, String time, String hf, String stagePoints, String stagePercent, String name);
		protected abstract void AddStageResultContent(String position, String points, String time, String hf, String stagePoints, String stagePercent, String id, String name);

		#endregion abstract produce

		public BasicRaportProducerBase(Match match, MatchResults results)
		{
			this.match = match;
			this.matchResults = results;
		}
		
		/// <summary>
		/// These hooks do nothing by default, so a format overrides only the brackets it needs.
		/// Within one table the Produce methods call them in this order: Start, header, rows, End.
		/// </summary>
		protected virtual void MatchDocumentStart() { }
		protected virtual void MatchDocumentEnd() { }

		protected virtual void StageDocumentStart() { }
		protected virtual void StageDocumentEnd() { }

		protected virtual void VerificationDocumentStart() { }
		protected virtual void VerificationDocumentEnd() { }

		protected virtual void AddPageBreak() { }

		protected virtual void StartMatchResult(String division) { }
		protected virtual void EndMatchResult() { }

		protected virtual void StartDivisionStageResult(String division) { }
		protected virtual void EndDivisionStageResult() { }
		protected virtual void StartStageResult() { }
		protected virtual void EndStageResult() { }
		
		protected void ProduceMatchResults()
		{
			MatchDocumentStart();
			
			// ToShortDateString and ToShortTimeString follow the current culture, so heading text
			// differs by locale.
			AddMainHeader("Match results - " + match.name + " (" + match.date.ToShortDateString() + ")");
			
			for (int d = 0; d < Person.divisionNames.Length; ++d)
			{
				String divisionName = Person.divisionNames[d];

				// A division with no match results gets no header, no table and no page break.
				if (matchResults.matchResults[d].Count == 0)
					continue;

				AddDivisionHeader(divisionName.ToUpper() + " - Match results");
				// DateTime.Now is read for each division, so in a slow run the divisions can show
				// different times.
				AddDivisionSubHeader("Produced " + DateTime.Now.ToShortDateString() + " at " + DateTime.Now.ToShortTimeString());

				StartMatchResult(divisionName);

				AddMatchResultHeader(matchResultHeadings[0], matchResultHeadings[1], matchResultHeadings[2], matchResultHeadings[3]);

				for (int p = 0; p < matchResults.matchResults[d].Count; p++)
				{
					MatchResult result = matchResults.matchResults[d][p];

					// Position comes from list order alone. For example, the third entry prints
					// "3" even if its score equals the second's. A person flagged major gets "
					// (M)" appended to the name.
					AddMatchResultContent((p + 1).ToString(), FormatUtil.FormatPercent(result.percent), FormatUtil.FormatPoints(result.points), result.person.id.ToString(), result.person.name + (result.person.major ? " (M)" : ""));
				}

				EndMatchResult();

				// A page break follows every division's table, including the last one. Formats
				// that do not override AddPageBreak ignore it.
				AddPageBreak();
			}
			
			MatchDocumentEnd();
		}

		protected void ProduceStageResults()
		{
			StageDocumentStart();
			
			AddMainHeader("Stage results - " + match.name + " (" + match.date.ToShortDateString() + ")");

			for (int d = 0; d < Person.divisionNames.Length; ++d)
			{
				String divisionName = Person.divisionNames[d];

				// The skip test reads the match result list, not the stage list, so a division
				// appears here exactly when it appears in the match report.
				if (matchResults.matchResults[d].Count == 0)
					continue;

				// Unlike the match walk, the division hook opens before the division headers, so a
				// format can wrap the headers and all stage tables in one division block.
				StartDivisionStageResult(divisionName);

				AddDivisionHeader(divisionName.ToUpper() + " - Stage results");
				AddDivisionSubHeader("Produced " + DateTime.Now.ToShortDateString() + " at " + DateTime.Now.ToShortTimeString());
				
				for (int i = 0; i < matchResults.stageResults[d].Count; ++i)
				{
					ResultStage stageResult = matchResults.stageResults[d][i];

					// Stages are numbered from 1 by list position. For example, index 0 with stage
					// name N gives "Stage 1" and " - N" as two separate pieces that a renderer may
					// style differently.
					AddStageHeader("Stage " + (i + 1).ToString(), " - " + stageResult.stage.name);
					AddStageSubHeader("Max points: " + stageResult.stage.maxPoints + ", scoring: " + stageResult.stage.type);

					StartStageResult();

					AddStageResultHeader(stageResultHeadings[0], stageResultHeadings[1], stageResultHeadings[2], stageResultHeadings[3], stageResultHeadings[4], stageResultHeadings[5], stageResultHeadings[6]);

					for (int p = 0; p < stageResult.results.Count; ++p)
					{
						// Points use plain ToString, while hf and stage points go through
						// FormatPoints and time through FormatTime.
						AddStageResultContent((p + 1).ToString(), stageResult.results[p].points.ToString(), FormatUtil.FormatTime(stageResult.results[p].time), FormatUtil.FormatPoints(stageResult.results[p].hf), FormatUtil.FormatPoints(stageResult.results[p].stagePoints), FormatUtil.FormatPercent(stageResult.results[p].percent), stageResult.results[p].person.id.ToString(), stageResult.results[p].person.name + (stageResult.results[p].person.major ? " (M)" : ""));
					}

					EndStageResult();

					AddPageBreak();
				}

				EndDivisionStageResult();
			}

			StageDocumentEnd();
		}

		protected void ProduceStageVerificationResults()
		{
			VerificationDocumentStart();
			VerificationDocumentEnd();
		}
	}
}
