/*
 * Turns a typed score string such as "2A C M" into counts for the letters A, C, D, M, N, P and L,
 * and converts the score to and from XML. Setting scoreString trims and re-parses it.
 * FormatScoreString does the same and also rewrites the string with normalized spacing. The
 * constructor with explicit counts, which Load uses, keeps the counts as given. ParseScore and
 * ParseAndFormatScore share the same scanning rules and differ only in whether they rebuild the
 * string.
 */
using System;
using System.Text;
using System.Xml;

namespace SharedLibrary.BusinessObjects
{
	/// <summary>
	/// This class contains a raw score string, as entered by the user, and the 
	/// amount of each hit that was scored.
	/// </summary>
    public class Score {

    	private string _scoreString;
    	
    	private int _a;
        private int _c;
        private int _d;
        private int _m;
        private int _n;
        private int _p;
        private int _l;
        
        /// <summary>
        /// An empty score: a blank string and all counts at zero.
        /// </summary>
        public Score() {
        	_scoreString = "";
    		_a = 0;
            _c = 0;
            _d = 0;
            _m = 0;
            _n = 0;
            _p = 0;
            _l = 0;
        }
    	
        public Score(String scoreString) {
        	// The string is trimmed, then all counts are computed from it.
        	_scoreString = scoreString.Trim();
        	
			ParseScore();
		}

        public Score(String scoreString, int A,
                     int C, int D, int M, int N, int P, int L) {
        	// Counts are stored as given and are not checked against the string, so loaded data
        	// keeps exactly its saved counts.
        	_scoreString = scoreString;
        	_a = A;
            _c = C;
            _d = D;
            _m = M;
            _n = N;
            _p = P;
            _l = L;

        }

        public String scoreString {
    		get { return _scoreString; }
    		set { 
    			if(value == null ) {
    				_scoreString = "";
    				return;
    			}
    			
    			// Re-parsing happens only when the new value differs from the stored one. A parse
    			// resets every count, so counts set one by one through the properties are
    			// replaced.
    			if( !value.Equals(_scoreString) ) {
    				_scoreString = value.Trim();
    				ParseScore();
    			}
    		}
    	}
    	
    	public int a {
            // The count setters change only the number, not scoreString, so the two can disagree
            // until the string is parsed again.
            set { _a = value; } 
            get { return _a; } 
        }
        public int c {
            set { _c = value; } 
            get { return _c; }
        }
        public int d {
            set { _d = value; } 
            get { return _d; }
        }
        public int m {
            set { _m = value; } 
            get { return _m; }
        }
        public int n {
            set { _n = value; } 
            get { return _n; }
        }
        public int p {
            set { _p = value; } 
            get { return _p; }
        }
        public int l {
            set { _l = value; } 
            get { return _l; }
        }

        /// <summary>
        /// N and P are not counted as shots, so "2A C N" gives 3.
        /// </summary>
        public int shots {
            get { return a + c + d + m + l; }
        }
        
    	/// <summary>
    	/// Unlike setting scoreString, this also replaces the string with its normalized form; for
    	/// example, "3A2C" becomes "AA AC C".
    	/// </summary>
    	public void FormatScoreString() {
    		ParseAndFormatScore();
    	}
        
        public void Save(XmlWriter output) {
            output.WriteStartElement("Score");

            // The raw string is saved next to the counts, and both are read back without parsing.
            output.WriteElementString("RawScore", _scoreString);

            output.WriteElementString("A", XmlConvert.ToString(_a));
            output.WriteElementString("C", XmlConvert.ToString(_c));
            output.WriteElementString("D", XmlConvert.ToString(_d));
            output.WriteElementString("M", XmlConvert.ToString(_m));
            output.WriteElementString("N", XmlConvert.ToString(_n));
            output.WriteElementString("P", XmlConvert.ToString(_p));
            output.WriteElementString("L", XmlConvert.ToString(_l));

            output.WriteEndElement();
        }

        /// <summary>
        /// Returns null when the reader is not at a Score element; otherwise the children must
        /// appear in the order Save writes them.
        /// </summary>
        public static Score Load(XmlReader input) {
			if(!input.IsStartElement("Score"))
				return null;

			String scoreString;
			Int32 a;
			Int32 c;
			Int32 d;
			Int32 m;
			Int32 n;
			Int32 p;
			Int32 l;
			
			input.ReadStartElement("Score");
			
			// RawScore is read as a whole element, while each count is read between
			// ReadStartElement and ReadEndElement. A non-integer count makes ReadContentAsInt
			// throw.
			scoreString = input.ReadElementContentAsString("RawScore", "");
			
			input.ReadStartElement("A");
			a = input.ReadContentAsInt();
			input.ReadEndElement();
			
			input.ReadStartElement("C");
			c = input.ReadContentAsInt();
			input.ReadEndElement();
			
			input.ReadStartElement("D");
			d = input.ReadContentAsInt();
			input.ReadEndElement();
			
			input.ReadStartElement("M");
			m = input.ReadContentAsInt();
			input.ReadEndElement();
			
			input.ReadStartElement("N");
			n = input.ReadContentAsInt();
			input.ReadEndElement();
			
			input.ReadStartElement("P");
			p = input.ReadContentAsInt();
			input.ReadEndElement();
			
			input.ReadStartElement("L");
			l = input.ReadContentAsInt();
			input.ReadEndElement();
			
			input.ReadEndElement();


			return new Score(scoreString, a, c, d, m, n, p, l);
		}
    	
    	
    	
    	/// <summary>
    	/// Resets all counts first, so the result depends only on the current string; a blank
    	/// string leaves every count at 0.
    	/// </summary>
    	private void ParseScore() {
    		this._a = 0;
            this._c = 0;
            this._d = 0;
            this._m = 0;
            this._n = 0;
            this._p = 0;
            this._l = 0;
    		if(_scoreString == null || _scoreString.Trim().Length == 0) {
    			_scoreString = "";
    			return;
    		}
            // Digits build a count in factor, and the next letter consumes it; a letter without
            // digits counts once. Any other character, including a space or a lowercase letter,
            // discards pending digits, so "3 A" counts one A, not three.
            char[] scoreArray = _scoreString.ToCharArray();
            bool number = false;
            int factor = 0;
            foreach (char c in scoreArray) {
                // The cap runs before each character is handled, so a count used by a letter never
                // exceeds 99; "150A" adds 99 A hits.
                if (factor > 99) factor = 99;
                switch (c) {
                    case 'A':
                        this._a += number ? factor : 1;
                        factor = 0;
                        number = false;
                        break;
                    case 'C':
                        this._c += number ? factor : 1;
                        factor = 0;
                        number = false;
                        break;
                    case 'D':
                        this._d += number ? factor : 1;
                        factor = 0;
                        number = false;
                        break;
                    case 'M':
                        this._m += number ? factor : 1;
                        factor = 0;
                        number = false;
                        break;
                    case 'N':
                        this._n += number ? factor : 1;
                        factor = 0;
                        number = false;
                        break;
                    case 'P':
                        this._p += number ? factor : 1;
                        factor = 0;
                        number = false;
                        break;
                    case 'L':
                        this._l += number ? factor : 1;
                        factor = 0;
                        number = false;
                        break;
                    case '1':
                        factor = factor * 10 + 1;
                        number = true;
                        break;
                    case '2':
                        factor = factor * 10 + 2;
                        number = true;
                        break;
                    case '3':
                        factor = factor * 10 + 3;
                        number = true;
                        break;
                    case '4':
                        factor = factor * 10 + 4;
                        number = true;
                        break;
                    case '5':
                        factor = factor * 10 + 5;
                        number = true;
                        break;
                    case '6':
                        factor = factor * 10 + 6;
                        number = true;
                        break;
                    case '7':
                        factor = factor * 10 + 7;
                        number = true;
                        break;
                    case '8':
                        factor = factor * 10 + 8;
                        number = true;
                        break;
                    case '9':
                        factor = factor * 10 + 9;
                        number = true;
                        break;
                    case '0':
                        // A zero digit still sets number, so "0A" adds nothing rather than one.
                        factor = factor * 10;
                        number = true;
                        break;
                    default:
                        factor = 0;
                        number = false;
                        break;
                }
            }
    	}
    	/// <summary>
    	/// Runs the same scan as ParseScore, but also passes every letter to a ResultFormat and
    	/// replaces the string with its output at the end. Characters that are neither digits nor
    	/// listed letters are dropped from the new string.
    	/// </summary>
    	private void ParseAndFormatScore() {
    		this._a = 0;
            this._c = 0;
            this._d = 0;
            this._m = 0;
            this._n = 0;
            this._p = 0;
            this._l = 0;
    		if(_scoreString == null || _scoreString.Trim().Length == 0) {
    			_scoreString = "";
    			return;
    		}
            char[] scoreArray 	  = _scoreString.ToCharArray();
            
            ResultFormat resFormat = new ResultFormat();

            bool number = false;
            int factor = 0;
            foreach (char c in scoreArray) {
                if (factor > 99) factor = 99;
                switch (c) {
                    case 'A':
                        this._a += number ? factor : 1;
                        resFormat.AddShot('A', number ? factor : 1);
                        factor = 0;
                        number = false;
                        break;
                    case 'C':
                        this._c += number ? factor : 1;
                        resFormat.AddShot('C', number ? factor : 1);
                        factor = 0;
                        number = false;
                        break;
                    case 'D':
                        this._d += number ? factor : 1;
                        resFormat.AddShot('D', number ? factor : 1);
                        factor = 0;
                        number = false;
                        break;
                    case 'M':
                        this._m += number ? factor : 1;
                        resFormat.AddShot('M', number ? factor : 1);
                        factor = 0;
                        number = false;
                        break;
                    case 'N':
                        this._n += number ? factor : 1;
                        // N and P go through AddNonShot, so they are written without spacing and
                        // do not affect how shots are grouped.
                        resFormat.AddNonShot('N', number ? factor : 1);
                        factor = 0;
                        number = false;
                        break;
                    case 'P':
                        this._p += number ? factor : 1;
                        resFormat.AddNonShot('P', number ? factor : 1);
                        factor = 0;
                        number = false;
                        break;
                    case 'L':
                        this._l += number ? factor : 1;
                        resFormat.AddShot('L', number ? factor : 1);
                        factor = 0;
                        number = false;
                        break;
                    case '1':
                        factor = factor * 10 + 1;
                        number = true;
                        break;
                    case '2':
                        factor = factor * 10 + 2;
                        number = true;
                        break;
                    case '3':
                        factor = factor * 10 + 3;
                        number = true;
                        break;
                    case '4':
                        factor = factor * 10 + 4;
                        number = true;
                        break;
                    case '5':
                        factor = factor * 10 + 5;
                        number = true;
                        break;
                    case '6':
                        factor = factor * 10 + 6;
                        number = true;
                        break;
                    case '7':
                        factor = factor * 10 + 7;
                        number = true;
                        break;
                    case '8':
                        factor = factor * 10 + 8;
                        number = true;
                        break;
                    case '9':
                        factor = factor * 10 + 9;
                        number = true;
                        break;
                    case '0':
                        factor = factor * 10;
                        number = true;
                        break;
                    default:
                        factor = 0;
                        number = false;
                        break;
                }
            }

            // The rewritten string holds only the letters the scan counted, so the counts above
            // match it.
            _scoreString = resFormat.formattedResult;
    	}
    	
		/// <summary>
		/// Builds the normalized score string: shot letters are grouped in pairs separated by
		/// spaces, and each L stands alone between spaces.
		/// </summary>
		internal class ResultFormat {
				
			/// <summary>
			/// Letters written in the current group. Reaching 2 starts a new group on the next
			/// shot, and an L leaves it at 3, so the following shot also starts a new group.
			/// </summary>
			private int status = 0;
			
	    	internal void AddShot(char type, int count) {
	    		for(int i = 0; i < count; i++) {
	    			if(type.Equals('L')) {
	    				if(builder.Length != 0)
	    					builder.Append(' ');
	    				status = 2;
	    			} else {
	    				// Trace for "3A2C": AA, then a space and AC, then a space and C, giving
	    				// "AA AC C".
	    				if(status >= 2) {
	    					builder.Append(' ');
	    					status = 0;
	    				}
	    			}
	    			builder.Append(type);
	    			status++;
	    		}
	    	}
	    	
	    	internal void AddNonShot(char type, int count) {
	    		for(int i = 0; i < count; i++) {
	    			// Non-shots are appended directly and leave status unchanged, so "A2PA"
	    			// becomes "APPA".
	    			builder.Append(type);
	    		}
	    	}
	    	
	    	internal String formattedResult {
	    		get { return builder.ToString(); }
	    	}
	    	
	    	private StringBuilder builder = new StringBuilder();
		}
    }
}
