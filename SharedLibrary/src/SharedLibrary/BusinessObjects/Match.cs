/*
 * Holds a match's name, date, persons and stages and converts the match to and from XML. Save
 * writes a Match element with Name, Date, Persons and Stages children in that order, and hands
 * each person and stage to its own Save. Load reads the same layout back in the same fixed order
 * and returns null when the reader is not positioned at a Match element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SharedLibrary.BusinessObjects
{
    /// <summary>
    /// Match object, contains Stages and people.
    /// </summary>
	public class Match
	{
		private String _name;
		private DateTime _date;
		private List<Person> _persons;
		private List<Stage> _stages;

		public Match()
		{
            _name = "";
            // A new match defaults to the current local date and time, with empty lists.
            _date = DateTime.Now;
			_persons = new List<Person>();
			_stages = new List<Stage>();
		}

        public Match(String name, DateTime date, List<Person> persons, List<Stage> stages)
        {
			_name = name;
			_date = date;
			// The lists are kept by reference, not copied, so later changes made through the
			// caller's lists show up in the match.
			_persons = persons;
            _stages = stages;
        }

		public String name {
			get { return _name; }
			set { _name = value; }
		}

		public DateTime date {
			get { return _date; }
			set { _date = value; }
		}

		public List<Person> persons {
			get { return _persons; }
			set { _persons = value; }
		}
		
		public List<Stage> stages {
			get { return _stages; }
			set { _stages = value; }
		}

		public void Save(XmlWriter output) {
			output.WriteStartElement("Match");
			
			output.WriteElementString("Name",  _name);
			// The date is converted to local time before it is written.
			output.WriteElementString("Date",  XmlConvert.ToString(date, XmlDateTimeSerializationMode.Local));
			
			output.WriteStartElement("Persons");
			      
			foreach(Person person in persons) {
				person.Save(output);			
			}
			
			output.WriteEndElement();
			
			output.WriteStartElement("Stages");
			
			foreach(Stage stage in _stages) {
				stage.Save(output);			
			}
			
			output.WriteEndElement();


			output.WriteEndElement();
		}

		public static Match Load(XmlReader input) {
			if (!input.IsStartElement("Match"))
				return null;
			
			String name;
			DateTime date;
			List<Person> persons = new List<Person>();
			List<Stage> stages = new List<Stage>();
			
			input.ReadStartElement("Match");

			// Name must be the first child; a missing or misplaced element makes the reader throw
			// rather than return null.
			name  = input.ReadElementContentAsString("Name", "");
			input.ReadStartElement("Date");
			date  = input.ReadContentAsDateTime();
			input.ReadEndElement();
			
			// An empty list is saved as a self-closing element, which has no end tag to read.
			bool noPersons = input.IsStartElement("Persons") && input.IsEmptyElement;
			input.ReadStartElement("Persons");
			Person person;
			// Person.Load is called until it returns null, which ends the list; stages below are
			// read the same way.
			while((person = Person.Load(input)) != null) 
				persons.Add(person);
			if (!noPersons)
				input.ReadEndElement();
			
			bool noStages = input.IsStartElement("Stages") && input.IsEmptyElement;
			input.ReadStartElement("Stages");
			Stage stage;
			while((stage = Stage.Load(input)) != null)
				stages.Add(stage);
			if (!noStages)
				input.ReadEndElement();

			input.ReadEndElement();

			return new Match(name, date, persons, stages);
		}

	}
}
