using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using System.Collections;
using System.Globalization;
using ModelFramework.Extensions;

namespace ModelFramework
{
	/// <summary>
	/// This is a single row of formula results. Its operands are gathered into ImportedData from
	/// other references and from earlier columns of this one.
	/// </summary>
	public class ComputedDataReference : IDataReference, IEnumerable
	{
        //
        // this maps the ComputedDataReference columns to one or two other source data refrences.
        // when handed one of the source refs, then this class computes its value(s)
        //
        private Dictionary<string, List<ArrayToArrayMap>> dataReferenceMapToImportedData;
        private Utils.Utils util;

        #region IDataReference members
        public string Name { get; set; }

        public bool IsOutput { get; set; }

        public int SuggestedChunkSize { get; set; }
        
        public IList<string> DataNames { get; set; }
        #endregion
        #region ComputedDataReference specific members
        // We only keep one read of the computed reference here as its only 
        // purpose in life is to provide the current computed value to the 
        // source reference.
        public double[][] Data { get; set; }
        private double[] ImportedData { get; set; }
		#endregion

		public ComputedDataReference(Dictionary<string, object> dataReference, List<ArrayList> parameters)
		{
			Name = dataReference["name"] as string;
			IsOutput = false;
			ParseParameters(parameters, Name);
			AllocateDataRows();
			util = new Utils.Utils();
		}
		
		/*
		 * Initialize: This method is used in place of a constructor, since the ComputedDataReference will be
         * constructed in the data reference factory, but it cannot be fully initialized until all the other
         * data references are initialized
		 */
		public void Initialize(Dictionary<string, IDataReference> dataReferences)
		{
			dataReferenceMapToImportedData = new Dictionary<string, List<ArrayToArrayMap>>();
            // The map keyed by this reference's own name sends each computed column to its result
            // slot in ImportedData. That lets a ":column" operand find an earlier result.
            dataReferenceMapToImportedData.Add(Name, new List<ArrayToArrayMap>());
			
			var next = 0;
			// Slots are handed out in column order. Each column's new operands come first, then
			// its own result slot. For a = "x:p + 1" and b = ":a * x:p", x:p gets slot 0, a gets 1
			// and b gets 2, and x:p and :a are reused.
			foreach(var item in computedColumns)
			{
				next = item.Initialize(dataReferences, dataReferenceMapToImportedData, next);
				item.MyDataOffset = next++;

			    var offset = DataReferenceExtensions.GetDataOffset(this, item.MyColumnName);
                dataReferenceMapToImportedData[Name].Add(new ArrayToArrayMap( offset, item.MyDataOffset, 1));
			}

			// The slot count grows only as mappings are added, so ImportedData holds every operand
			// and result exactly once.
			ImportedData = new double[next];
		}

		private void ParseParameters(List<ArrayList> parameters, string computedRefName)
		{
			
			DataNames = new List<string>();
			computedColumns = new List<ComputedColumnInfo>();
			
			foreach(var item in parameters)
			{
				DataNames.Add(item[0].ToString());
				computedColumns.Add(new ComputedColumnInfo(computedRefName, item[0].ToString(), item[1].ToString()));
			}

			
		}

		private void AllocateDataRows()
		{
			// A computed reference always has exactly one row, and AllData points at the same
			// array.
			this.Data = new double[1][];
			this.Data[0] = Enumerable.Repeat(0.0, DataNames.Count).ToArray();
			AllData = this.Data;
		}

		/*
         * ComputeColumns: The ComputedDataReference object is just a single row of data, representing the
         * result of a formula (or multiple formulae, essentially just storing several sequential columns).
         * This method computes the value for each column of this row in turn, making each result
         * available to the columns that follow it.
		 */
		public void ComputeColumns()
		{
			int index = 0;
			double result;
			foreach(var item in computedColumns)
			{
				// Columns run in configuration order, so a column can only use results of the
				// columns before it.
				result = item.ComputeValue(ImportedData);
				this.Data[0][index] = result;
				index++;
				// The result is stored in the shared buffer so that later columns reading
				// ":thisColumn" see the value just computed.
				ImportedData[item.MyDataOffset] = result;
			}
		}

		/*
		 * This method updates the ImportedData field of the ComputedDataReference.  Both the
         * ModeChoiceLogsumHandler and the NestAlternativeHandler look up their data references
         * to see if they are the parent reference of any computed columns.  If they are, then they
         * call a method that calls this.  A key object is instantiated in the Run method of the
         * calling script, and then embedded in the Computed Data Reference.  This is necessary
         * because these parent references need to be updated before this ComputedDataReference's
         * ComputeColumns method is called, and the only way to guarantee this is by embedding the
         * script handlers in their respective parent reference objects.
		 */
		public void UpdateFromDataReference(IDataReference dataReference, IList row)
		{
			if (dataReferenceMapToImportedData.ContainsKey(dataReference.Name))
			{
				foreach(var item in dataReferenceMapToImportedData[dataReference.Name])
				{
					util.CopyArrayRange(row, ImportedData, item);
				}	
			}
		}

        #region private methods

        private IList<string> Tokenize(string s)
		{
			return s.Split(' ');
		}
        
        #endregion
        
        private List<ComputedColumnInfo> computedColumns;
		
        /*
		 * Each computed column holds a single operation between two operands. An operand is
		 * either a constant number, a column of another data reference written as
		 * "dataReference:column", or a column of this computed data reference written as
		 * ":column". Comparison and logical operations yield 1 for true and 0 for false.
		 */
		private class ComputedColumnInfo
		{
			private string[] dataRefNames;
			private string[] dataRefColNames;
			private double?[] data;
			private int?[] offsets;
			public string MyColumnName;
			public int MyDataOffset { get; set; }
			
			public ComputedColumnInfo(string computedDataRefName, string columnName, string formula)
			{
				MyColumnName = columnName;
				data = new double?[2];
				offsets = new int?[2];
				dataRefNames = new string[2];
				dataRefColNames = new string[2];
                ParseFormula(formula, computedDataRefName);
			}
			
			public delegate double methodSignature(double op1, double op2);
			
			private methodSignature theMethod { get; set; }
			
			/// <summary>
			/// Registers a one-column copy for each operand that refers to a reference. An existing
			/// mapping for the same source column is reused. Returns the next free slot. Constant
			/// operands keep a null offset.
			/// </summary>
			public int Initialize(Dictionary<string, IDataReference> dataRefs, Dictionary<string, List<ArrayToArrayMap>> map, int nextOffset)
			{
				for(int i = 0; i < dataRefNames.Length; i++)
				{
					var dataRefName = dataRefNames[i];
					var colName = dataRefColNames[i];
                    int newOffset = -1;
					if (!string.IsNullOrEmpty(dataRefName))
					{
	                	// The named reference must exist in the dictionary, or the indexer throws
	                	// KeyNotFoundException.
	                	var theDataRef = dataRefs[dataRefName];
						var fromOffset = theDataRef.GetDataOffset(colName);
						if (map.ContainsKey(dataRefName))
						{
							//
							// Make sure we don't create a duplicate mapping
							//
							var theMap = map[dataRefName];
							var oldOffset = -1;
							foreach(var item in theMap)
							{
								oldOffset = item.GetDestinationIndexGivenSourceIndex(fromOffset);
								if (oldOffset != -1) break;
							}
							if (oldOffset == -1)
							{
								var newMap = new ArrayToArrayMap(fromOffset, nextOffset, /*length*/ 1);
								map[dataRefName].Add(newMap);
								newOffset = nextOffset;
								nextOffset++;
							}
							else
							{
								newOffset = oldOffset;
							}
						}
						else
						{
							var newMap = new ArrayToArrayMap(fromOffset, nextOffset, 1);
							map.Add(dataRefName, new List<ArrayToArrayMap>());
							map[dataRefName].Add(newMap);
							newOffset = nextOffset;
							nextOffset++;
						}
						offsets[i] = newOffset;
					}
				}
				
				return nextOffset;
			}
			
            /*
			 * The ParseFormula method breaks apart a space-separated formula of the form
			 * "operand operator operand". Each operand is a number, "dataReference:column",
			 * or ":column" for a column of this computed data reference.
			 */
			private void ParseFormula(string formula, string computedDataRefName)
			{
				// Two passes turn runs of up to four spaces into one. The formula must end up as
				// exactly three tokens, or a missing piece throws IndexOutOfRangeException.
				formula = formula.Replace("  ", " ");
				formula = formula.Replace("  ", " ");
				string[] pieces = formula.Split(' ');
				
				// An operand without a colon must be a number, parsed with the invariant culture.
				if (!pieces[0].Contains(':'))
				{
					double d1;
					bool success = double.TryParse(pieces[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d1);
					if (!success)
					{
						throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError, string.Format("ComputedDataReference, couldn't parse formula '{0}' for column '{1}'", 
						                                                                  formula, MyColumnName));	
					}
					data[0] = d1;
				}
				else if (pieces[0].StartsWith(":"))
				{
					dataRefNames[0] = computedDataRefName;
					dataRefColNames[0] = pieces[0].Substring(/* omit leading ':' */ 1);
				}
				else
				{
					// Only the first two parts of the split are used, so "ref:col:extra" keeps ref
					// and col.
					var splitEntry = pieces[0].Split(':');
					dataRefNames[0] = splitEntry[0];
					dataRefColNames[0] = splitEntry[1];
				}
				
				SetMethod(pieces[1]);
				
				if (!pieces[2].Contains(':'))
				{
					double d1;
					bool success = double.TryParse(pieces[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d1);
					if (!success)
					{
						throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError, string.Format("ComputedDataReference, couldn't parse formula '{0}' for column '{1}'", 
						                                                                  formula, MyColumnName));	
					}
					data[1] = d1;
				}
				else if (pieces[2].StartsWith(":"))
				{
					dataRefNames[1] = computedDataRefName;
					dataRefColNames[1] = pieces[2].Substring(/* omit leading ':' */ 1);
				}
				else
				{
					var splitEntry = pieces[2].Split(':');
					dataRefNames[1] = splitEntry[0];
					dataRefColNames[1] = splitEntry[1];
				}
			}
			
			public double ComputeValue(double[] inputs)
			{
				// A mapped operand is read from the shared buffer, and an unmapped one uses its
				// parsed constant.
				var op1 = offsets[0] != null ? inputs[offsets[0].Value] : data[0].Value;
				var op2 = offsets[1] != null ? inputs[offsets[1].Value] : data[1].Value;
				
				return theMethod(op1, op2);
			}
			
			private void SetMethod(string theOperator)
			{
				// Operators are lowercased, so "AND" and "Or" are accepted as well.
				switch(theOperator.ToLower())
				{
					case "==":
						theMethod = AreEqual;
						break;
					case "<":
						theMethod = LessThan;
						break;
					case "<=":
						theMethod = LessThanOrEqualTo;
						break;
					case ">":
						theMethod = GreaterThan;
						break;
					case ">=":
						theMethod = GreaterThanOrEqualTo;
						break;
					case "and":
					case "&&":
						theMethod = BothTrue;
						break;
                    case "bitwiseand":
                    case "&":
                        theMethod = BitwiseAnd;
                        break;
                    case "andnot":
                    case "&!":
                        theMethod = AndNot;
                        break;
					case "or":
					case "||":
						theMethod = EitherTrue;
						break;
					case "+":
						theMethod = Addition;
						break;
					case "-":
						theMethod = Subtraction;
						break;
					case "*":
						theMethod = Multiplication;
						break;
					case "/":
						theMethod = Division;
						break;
					default:
						throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError, string.Format("The operation '{0}' is not supported for ComputedDataReference", theOperator));
				}
			}
			
			private double Addition(double op1, double op2)
			{
				return op1 + op2;
			}
			
			private double Subtraction(double op1, double op2)
			{
				return op1 - op2;
			}
			
			private double Multiplication(double op1, double op2)
			{
				return op1 * op2;
			}
			
			private double Division(double op1, double op2)
			{
				// For doubles, dividing by zero gives Infinity or NaN instead of throwing.
				return op1 / op2;
			}
			
			private double LessThan(double op1, double op2)
			{
				return op1 < op2 ? 1 : 0;
			}
			
			private double LessThanOrEqualTo(double op1, double op2)
			{
				return op1 <= op2 ? 1 : 0;
			}
			
			private double GreaterThan(double op1, double op2)
			{
				return op1 > op2 ? 1 : 0;
			}
			
			private double GreaterThanOrEqualTo(double op1, double op2)
			{
				return op1 >= op2 ? 1 : 0;
			}
			
			private double BothTrue(double op1, double op2)
			{
				// Any nonzero value counts as true, so 0.5 and -1 are true.
				return (op1 == 0) || (op2 == 0) ? 0 : 1;
			}
			
			private double EitherTrue(double op1, double op2)
			{
				return (op1 == 0) && (op2 == 0) ? 0 : 1;
			}
			
			private double AreEqual(double op1, double op2)
			{
				return op1 == op2 ? 1 : 0;
			}
			
			private double BitwiseAnd(double op1, double op2)
			{
				// Operands are rounded to the nearest even integer before masking: 2.5 becomes 2,
				// so 2.5 & 1 gives 0.
				int i1 = Convert.ToInt32(op1);
				int i2 = Convert.ToInt32(op2);
				return (i1 & i2) == 0 ? 0 : 1;
			}

            private double AndNot(double op1, double op2)
			{
				// The result is 1 only when op1 is nonzero and op2 is zero.
				return (op1 == 0) || (op2 != 0) ? 0 : 1;
			}
		}
        #region IDataReference members
        public System.Collections.IList AllData
        {
            get;
	        set;
        }
        #endregion
        #region IEnumerable members
        public System.Collections.IEnumerator GetEnumerator()
        {
            // This enumerates the single row array, so it yields one double[].
            return this.Data.GetEnumerator();
        }
        #endregion
	}
}
