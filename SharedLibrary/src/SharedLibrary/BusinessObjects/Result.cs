/*
 * Records one person's score and time on a stage and converts it to and from a Result element
 * holding the person, the score and a Time element. Load accepts a time written with either a
 * period or a comma as the decimal separator, because FormatTime formats with the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SharedLibrary.Utils;

namespace SharedLibrary.BusinessObjects
{
    public class Result {
    	static Result() {
            // Both formats start from the invariant culture and differ only in the decimal
            // separator.
            numberFormatPeriod = new CultureInfo("").NumberFormat;
            numberFormatPeriod.NumberDecimalSeparator = ".";
            numberFormatComma = new CultureInfo("").NumberFormat;
            numberFormatComma.NumberDecimalSeparator = ",";
    	}
    	
    	private static NumberFormatInfo numberFormatPeriod;
    	private static NumberFormatInfo numberFormatComma;
    	
        private double _time;
    
        private Person _person;
        
        private Score _score;
        
        public Result() {
        	_time = 0;
            _person = null;
            _score = null;
        }

        public Result(Person person, Score score, double time) {
            _person = person;
            _score = score;
            _time = time;
        }
        
        public double time {
            // The setter rounds to two decimals, so 12.346 becomes 12.35.
            set { _time = Math.Round(value, 2); }
            get { return _time; }
        }

        public Person person {
            set { _person = value; }
            get { return _person; }
        }
        public Score score {
            set { _score = value; }
            get { return _score; }
        }
        
        public void Save(XmlWriter output) {
            output.WriteStartElement("Result");
            
            // Person and score must both be set before saving; the default constructor leaves them
            // null.
            _person.Save(output);
            _score.Save(output);
            output.WriteElementString("Time", FormatUtil.FormatTime(_time));

            output.WriteEndElement();
        }



        public static Result Load(XmlReader input) {
			if(!input.IsStartElement("Result"))
				return null;

			Double time;
			
			input.ReadStartElement("Result");
			
			Person person = Person.Load(input);
			
			Score score = Score.Load(input);

			input.ReadStartElement("Time");

			String timeString = input.ReadContentAsString();

			// Only digits and a decimal point are allowed, so a sign, surrounding spaces or
			// grouping separators make both attempts fail and the method throws. "12,50" fails the
			// period format and is read as 12.5 by the comma format.
			if(
				!Double.TryParse(timeString, NumberStyles.AllowDecimalPoint, Result.numberFormatPeriod, out time)
			 && !Double.TryParse(timeString, NumberStyles.AllowDecimalPoint, Result.numberFormatComma, out time)) {
			 	throw new Exception("Unable to parse time (" + timeString + ")");
			 }
			
			input.ReadEndElement();

			input.ReadEndElement();

			return new Result(person, score, time);
		}
		
		
		public class ResultComparer : IComparer<Result> {
			/// <summary>
			/// Orders results by person name, using the string's culture-aware comparison.
			/// </summary>
			public int Compare(Result x, Result y) {
				return x._person.name.CompareTo(y.person.name);
			}
		}
    }
}
