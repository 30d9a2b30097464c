/*
 * Stage holds a stage's id, name, shot count, maximum points, scoring type and results, and
 * converts itself to and from a "Stage" XML element. Save writes the scalar fields, then hands
 * each result to Result.Save inside a Results element. Load reads the same elements in the same
 * order, calling Result.Load until it returns null. Load returns null itself when the reader is
 * not on a Stage element, which is how Match.Load knows its list of stages has ended.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SharedLibrary.BusinessObjects
{
    /// <summary>
    /// This class stores stage details, and results.
    /// </summary>
    public class Stage {
        /// <summary>
        /// Position matters: MatchResults treats index 0 as hit-factor scoring and index 1 as fixed
        /// time.
        /// </summary>
        public static string[] stageTypes = new string[] { "Comstock", "Fixed time" };

        private int _id;
        private string _name;
        private int _shots;
        private int _maxPoints;
        private string _type;

    	/// <summary>
    	/// Holds the list passed to the constructor as the same object, so later changes the caller
    	/// makes to that list show up here.
    	/// </summary>
    	private List<Result> _results;


	    public Stage() {
            _id = 0;
            _name = "";
            _shots = 0;
    		_maxPoints = 0;
            // A new stage defaults to the first scoring type, which MatchResults scores by hit
            // factor.
            _type = stageTypes[0];

            // Sets through the property; the other fields are written directly.
            results = new List<Result>();
        }

        public Stage(int id, string name, int shots,
    		         int maxPoints, string type, List<Result> results) {
            _id = id;
            _name = name;
            _shots = shots;
            _maxPoints = maxPoints;
            _type = type;
            _results = results;
        }

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int shots
        {
            get { return _shots; }
            set { _shots = value; }
        }

    	/// <summary>
    	/// In hit-factor stages the division winner gets exactly this many points. In fixed-time
    	/// stages it is the divisor of each competitor's percent.
    	/// </summary>
    	public int maxPoints
    	{
    		get { return _maxPoints; }
    		set { _maxPoints = value; }
    	}

        /// <summary>
        /// Must equal an entry of stageTypes exactly, case included, or MatchResults throws when
        /// results are calculated.
        /// </summary>
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        public List<Result> results {
            get { return _results; }
            set { _results = value; }
        }

        /// <summary>
        /// Element order must match Load, which reads Id, Name, Shots, MaxPoints, optional
        /// ScoringMethod, Results.
        /// </summary>
        public void Save(XmlWriter output) {
            output.WriteStartElement("Stage");

            output.WriteElementString("Id", XmlConvert.ToString(_id));
            output.WriteElementString("Name", _name);
            output.WriteElementString("Shots", XmlConvert.ToString(_shots));
    		output.WriteElementString("MaxPoints", XmlConvert.ToString(_maxPoints));
            output.WriteElementString("ScoringMethod", _type);

            output.WriteStartElement("Results");

            foreach (Result result in _results) {
                result.Save(output);
            }

            output.WriteEndElement();

            output.WriteEndElement();
        }

        public static Stage Load(XmlReader input) {
            if (!input.IsStartElement("Stage"))
                return null;

            Int32 id;
            string name;
            string type;
    		int maxPoints;
    		int shots;
			
            List<Result> resultsLoaded = new List<Result>();

            input.ReadStartElement("Stage");


            // Id, Shots and MaxPoints must hold integer text, or ReadContentAsInt throws and the
            // whole load fails.
            input.ReadStartElement("Id");
            id = input.ReadContentAsInt();
            input.ReadEndElement();
            name = input.ReadElementContentAsString("Name", "");
            
            input.ReadStartElement("Shots");
            shots = input.ReadContentAsInt();
            input.ReadEndElement();
            
            input.ReadStartElement("MaxPoints");
            maxPoints = input.ReadContentAsInt();
            input.ReadEndElement();

            // ScoringMethod may be missing; such stages default to the first stage type.
            if (input.IsStartElement("ScoringMethod")) {
                type = input.ReadElementContentAsString("ScoringMethod", "");
            } else {
                type = stageTypes[0];
            }

            // No results are saved as a self-closing element, which has no end tag to read.
            bool noResults = input.IsStartElement("Results") && input.IsEmptyElement;
            input.ReadStartElement("Results");

            Result resultLoad;
            // Result.Load returns null at the first element that is not a result, which stops the
            // loop with the reader on the Results end tag.
            while ((resultLoad = Result.Load(input)) != null)
                resultsLoaded.Add(resultLoad);

            if (!noResults)
                input.ReadEndElement();

            // Consumes the Stage end tag, so the next Stage.Load call starts on the following
            // sibling.
            input.ReadEndElement();

            return new Stage(id, name, shots, maxPoints, type, resultsLoaded);
        }
    }
}
