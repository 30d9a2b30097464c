/*
 * Person records, each holding an id, a name, a division and a major flag, are written to XML and
 * read back from XML or from semicolon-separated text lines. Divisions given as full names, short
 * names or letter codes are turned into the full names in divisionNames through
 * divisionNameMapping. The XML loader throws on an unknown division, while the text loader keeps
 * it as written. LoadPersons(XmlReader) must start at a Persons element and calls Load in generic
 * mode for each Person child, so ids inside a list are not read. PersonComparer sorts by division,
 * then by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SharedLibrary.BusinessObjects
{
    public class Person
    {
        /// <summary>
        /// The mapping below looks entries up by index in this array, so reordering it changes
        /// which full name each code maps to.
        /// </summary>
        public static string[] divisionNames = {
                                                   "Pistol: Open", "Pistol: Standard", "Pistol: Classic", "Pistol: Production",
                                                   "Revolver",
                                                   "Rifle: Semi-Auto Open", "Rifle: Semi-Auto Standard", "Rifle: Manual Action Open", "Rifle: Manual Action Standard",
                                                   "Shotgun: Open", "Shotgun: Modified", "Shotgun: Standard", "Shotgun: Standard Manual"
                                               };
        /// <summary>
        /// Each full name maps to itself, and short names and codes map to full names; for example
        /// "RSO" gives "Rifle: Semi-Auto Open". The default string comparer matches case exactly,
        /// so "rso" is not found. A duplicate key would make static initialization throw.
        /// </summary>
        public static Dictionary<string, string> divisionNameMapping = new Dictionary<string, string>() {
                                                                                                           {divisionNames[0], divisionNames[0]},
                                                                                                           {divisionNames[1], divisionNames[1]},
                                                                                                           {divisionNames[2], divisionNames[2]},
                                                                                                           {divisionNames[3], divisionNames[3]},
                                                                                                           {divisionNames[4], divisionNames[4]},
                                                                                                           {divisionNames[5], divisionNames[5]},
                                                                                                           {divisionNames[6], divisionNames[6]},
                                                                                                           {divisionNames[7], divisionNames[7]},
                                                                                                           {divisionNames[8], divisionNames[8]},
                                                                                                           {divisionNames[9], divisionNames[9]},
                                                                                                           {divisionNames[10], divisionNames[10]},
                                                                                                           {divisionNames[11], divisionNames[11]},
                                                                                                           {divisionNames[12], divisionNames[12]},

                                                                                                           {"Open", divisionNames[0]},
                                                                                                           {"Standard", divisionNames[1]},
                                                                                                           {"Classic", divisionNames[2]},
                                                                                                           {"Production", divisionNames[3]},
                                                                                                           {"PO", divisionNames[0]},
                                                                                                           {"PS", divisionNames[1]},
                                                                                                           {"PC", divisionNames[2]},
                                                                                                           {"PP", divisionNames[3]},
                                                                                                           {"R", divisionNames[4]},
                                                                                                           {"RSO", divisionNames[5]},
                                                                                                           {"RSS", divisionNames[6]},
                                                                                                           {"RMO", divisionNames[7]},
                                                                                                           {"RMS", divisionNames[8]},
                                                                                                           {"SO", divisionNames[9]},
                                                                                                           {"SM", divisionNames[10]},
                                                                                                           {"SS", divisionNames[11]},
                                                                                                           {"SSM", divisionNames[12]}
                                                                                                       };

        // Instance attributes
        private int _id = 0;
        private string _name = "";
        private string _division = "";
        private bool _major = false;

        // Instance properties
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
        public string division
        {
            get { return _division; }
            set { _division = value; }
        }
        public bool major
        {
            get { return _major; }
            set { _major = value; }
        }

        // Comparer
        public class PersonComparer : IComparer<Person>
        {
            #region IComparer<Person> Members

            public int Compare(Person x, Person y)
            {
                // CompareTo is culture-sensitive. A null division or name on x throws
                // NullReferenceException. For example, "Pistol: Open" sorts before "Revolver", and
                // two persons in the same division fall through to the name comparison.
                int cmp = x.division.CompareTo(y.division);

                if (cmp == 0)
                    cmp = x.name.CompareTo(y.name);

                return cmp;
            }

            #endregion
        }



        // Initializer
        public Person()
        {
            _id = 0;
            _name = "";
            _division = "";
            _major = false;
        }

        /// <summary>
        /// Values are stored exactly as passed in; the division is not mapped here.
        /// </summary>
        public Person(int id, string name, string division, bool major)
        {
            _id = id;
            _name = name;
            _division = division;
            _major = major;
        }

        // Instance methods
        public void Save(XmlWriter output)
        {
            // Elements are written in the same order Load reads them: Id, Name, Division, Major.
            // XmlConvert writes the bool as "true" or "false", which ReadContentAsBoolean accepts.
            output.WriteStartElement("Person");
            output.WriteElementString("Id", XmlConvert.ToString(_id));
            output.WriteElementString("Name", _name);
            output.WriteElementString("Division", _division);
            output.WriteElementString("Major", XmlConvert.ToString(_major));
            output.WriteEndElement();
        }

        public static Person Load(XmlReader input)
        {
            // This overload uses non-generic mode, so an Id element is required.
            return Load(input, false);
        }

        /// <summary>
        /// Loads a person from the XML reader. Assumes Persons element has already been read
        /// </summary>
        public static Person Load(XmlReader input, bool genericPerson)
        {
            // Returning null when the reader is not on a Person start element is how the
            // LoadPersons loop knows to stop. IsStartElement first skips whitespace and similar
            // non-content nodes.
            if (!input.IsStartElement("Person"))
                return null;


            int id = 0;
            input.ReadStartElement("Person");
            // Generic persons keep id 0, and an Id element, if present, is skipped; for non-generic
            // records the Id element must come first or ReadStartElement throws.
            if (!genericPerson)
            {
                // In non-generic mode a missing Id, or an Id that is not the first child, makes
                // ReadStartElement throw.
                input.ReadStartElement("Id");
                id = input.ReadContentAsInt();
                input.ReadEndElement();
            }
            else if (input.IsStartElement("Id"))
            {
                input.Skip();
            }
            // ReadElementContentAsString requires the current element to be Name with no
            // namespace, and then moves past it. Any other element order throws.
            string name = input.ReadElementContentAsString("Name", "");
            string division = input.ReadElementContentAsString("Division", "");

            // Major is read the same way as Id. XML boolean text such as "true", "false", "1" or
            // "0" is accepted.
            input.ReadStartElement("Major");
            bool major = input.ReadContentAsBoolean();
            input.ReadEndElement();

            // This closes the Person element and leaves the reader on the next sibling, ready for
            // the next call.
            input.ReadEndElement();

            string fullDivision;
            // The mapping is applied only after the whole element has been read. An unknown
            // division throws a plain Exception, which aborts the entire LoadPersons call rather
            // than skipping that one record.
            if (divisionNameMapping.TryGetValue(division, out fullDivision))
            {
                division = fullDivision;
            }
            else
            {
                throw new Exception("Invalid division in input (" + division + ")");
            }

            return new Person(id, name, division, major);
        }

        public static List<Person> LoadPersons(XmlReader input)
        {
            // If the reader is not on a Persons element the method returns null, whereas a Persons
            // element with no Person children returns an empty list.
            List<Person> persons = new List<Person>();

            if (!input.IsStartElement("Persons"))
                return null;

            // An empty list may be a self-closing element, which has no end tag to read.
            bool noPersons = input.IsEmptyElement;
            // On a self-closing <Persons/>, ReadStartElement moves past the whole element, so no
            // end tag is left to read.
            input.ReadStartElement("Persons");

            Person p;
            // The loop stops at the first child that is not a Person element. Generic mode leaves
            // every id at 0 and skips any Id element.
            while ((p = Person.Load(input, true)) != null)
            {
                persons.Add(p);
            }
            // The end tag is read only when the element was not self-closing; otherwise
            // ReadEndElement would consume an unrelated node or throw.
            if (!noPersons)
            {
                input.ReadEndElement();
            }

            return persons;
        }

        public static List<Person> LoadPersons(TextReader reader)
        {
            List<Person> persons = new List<Person>();

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Only lines with exactly three fields are used, and others are silently ignored.
                // A blank line gives one field, and a name containing ';' gives four, so both are
                // skipped.
                string[] values = line.Split(';');
                if (values.Length == 3)
                {
                    string name = values[0].Trim();
                    string division = values[1].Trim();
                    string fullDivision;
                    // An unknown division is kept as the trimmed text rather than rejected, unlike
                    // in the XML loader.
                    if (divisionNameMapping.TryGetValue(division, out fullDivision))
                    {
                        division = fullDivision;
                    }

                    // Only the exact text "1" marks a person as major; "true" or "yes" give false.
                    bool major = values[2].Trim().Equals("1");

                    // Text input carries no id, so every person loaded here gets id 0.
                    persons.Add(new Person(0, name, division, major));
                }
            }

            return persons;
        }
    }
}
