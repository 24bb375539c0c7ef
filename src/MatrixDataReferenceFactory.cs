/*
 * Builds matrix reader and writer data references from a configuration dictionary. Both factory
 * methods share ExtractAndCheckMatrixConfigData, which reads the name, file, core names and
 * optional time span, and rejects inconsistent time settings before any matrix file is opened. The
 * writer path also reads a zone count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Data;

namespace ModelFramework
{
	public class MatrixDataReferenceFactory
	{
		private ISerializer serializer;

		private readonly string NAME_SCRIPT_KEYWORD = "name";
		private readonly string FILENAME_SCRIPT_KEYWORD = "filename";
		private readonly string MATRIXNAMES_SCRIPT_KEYWORD = "matrixNames";
		private readonly string START_TIME_KEYWORD = "startTime";
		private readonly string END_TIME_KEYWORD = "endTime";
		private readonly string IS_HIGHWAY_TIME_SPAN_KEYWORD = "isHighwayTimeSpanMatrix";

		// Matrix writer specific keywords
		private readonly string ZONES_KEYWORD = "zones";

		public MatrixDataReferenceFactory(ISerializer serializer)
		{
			this.serializer = serializer;
		}

		public MatrixReaderDataReference CreateMatrixDataReference(Dictionary<string, object> dataReference)
		{
			List<string> coreNames;
			string name, fileName;
			double? startTime, endTime;
			bool isHighwayTimeSpanMatrix;
			ExtractAndCheckMatrixConfigData(dataReference, out coreNames, out name, out fileName, out startTime, out endTime, out isHighwayTimeSpanMatrix);
			Matrix matrix = new Matrix(fileName);

			return new MatrixReaderDataReference(name, coreNames, matrix, startTime, endTime, isHighwayTimeSpanMatrix);
		}


		private void ExtractAndCheckMatrixConfigData(Dictionary<string, object> dataReference, out List<string> coreNames, out string name, out string fileName, out double? startTime, out double? endTime, out bool isHighwayTimeSpanMatrix)
		{
			// The matrixNames value is turned into text and parsed as JSON, so its text must be a
			// JSON array; for example ["AM","PM"] gives two core names.
			coreNames = serializer.Deserialize<List<string>>(dataReference[MATRIXNAMES_SCRIPT_KEYWORD].ToString());
			name = dataReference[NAME_SCRIPT_KEYWORD] as string;
			fileName = dataReference[FILENAME_SCRIPT_KEYWORD] as string;

			startTime = null;
			endTime = null;
			// Each bound is read on its own, as text in the invariant culture, so the rules below
			// see whichever of them is given.
			if (dataReference.ContainsKey(START_TIME_KEYWORD))
			{
				// For example 6.5 becomes "6.5" whatever the current culture is, so the JSON parse
				// never meets a comma decimal separator.
				startTime = serializer.Deserialize<double>(Convert.ToString(dataReference[START_TIME_KEYWORD], CultureInfo.InvariantCulture));
			}
			if (dataReference.ContainsKey(END_TIME_KEYWORD))
			{
				endTime = serializer.Deserialize<double>(Convert.ToString(dataReference[END_TIME_KEYWORD], CultureInfo.InvariantCulture));
			}
			isHighwayTimeSpanMatrix = false;
			if (dataReference.ContainsKey(IS_HIGHWAY_TIME_SPAN_KEYWORD))
			{
				// bool.Parse accepts "true" or "True" in any letter case; other text, such as "1",
				// throws FormatException.
				isHighwayTimeSpanMatrix = bool.Parse(dataReference[IS_HIGHWAY_TIME_SPAN_KEYWORD].ToString());
			}
			// A time-span matrix needs both bounds.
			if (isHighwayTimeSpanMatrix && !(startTime.HasValue && endTime.HasValue))
			{
				throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, 
					string.Format("Matrix data reference {0}: isHighwayTimeSpanMatrix is true in configuration file but startTime and/or endTime is not specified", name));
			}
			// Checked case by case: flag true with both times passes, flag true with either time
			// missing throws, flag false with neither time passes, and flag false with either time
			// present throws.
			if (!isHighwayTimeSpanMatrix)
			{
				if (endTime.HasValue || startTime.HasValue)
				{
					throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other,
						string.Format("Matrix data reference {0}: isHighwayTimeSpanMatrix is false in configuration file but startTime and/or endTime is specified", name));

				}
			}

		}

		public MatrixWriterDataReference CreateMatrixWriterDataReference(Dictionary<string, object> dataReference)
		{
			List<string> coreNames;
			string name, fileName;
			double? startTime, endTime;
			bool isHighwayTimeSpanMatrix;
			ExtractAndCheckMatrixConfigData(dataReference, out coreNames, out name, out fileName, out startTime, out endTime, out isHighwayTimeSpanMatrix);

			// A missing zones key throws KeyNotFoundException; the value is converted, so either a
			// numeric string or a number works.
			int zones = Convert.ToInt32(dataReference[ZONES_KEYWORD]);
			// The writer is sized by the zone count and the number of core names, and it receives
			// the names in their configured order.
			MatrixWriter matrix = new MatrixWriter(fileName, zones, coreNames.Count, coreNames.ToArray());

			return new MatrixWriterDataReference(name, coreNames, matrix, startTime, endTime, isHighwayTimeSpanMatrix);
		}
	}
}
