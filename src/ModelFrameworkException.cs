/*
 * An exception tagged with a Subtype and optional detail text, which Message combines.
 */
using System;

namespace ModelFramework
{
	public class ModelFrameworkException : Exception
	{
		public enum Subtype
		{
			InvalidData,
			ConfigurationMissingColumnName,
			ConfigurationDataReferenceNoColumnsProperty,
			ConfigurationMissingCoefficientData,
			ConfigurationMissingValueData,
			ConfigurationVectorsDifferentLengths,
			NotYetCalculated,
			NotImplemented,
			InvalidArguments,
			ConfigurationError,
			ConfigurationMissingParameter,
			Other
		}
		private Subtype subtype;
		private string detail;

		public ModelFrameworkException(Subtype subtype)
		{
			this.subtype = subtype;
		}

		public ModelFrameworkException(Subtype subtype, string detail)
		{
			this.subtype = subtype;
			this.detail = detail;
		}

		/// <summary>
		/// Message is built here and not passed to the base class; for example, subtype Other with
		/// detail "x" reads "Other: x", and with no detail it reads just "Other".
		/// </summary>
		public override string Message
		{
			get
			{
				if ( detail == null )
				{
					return subtype.ToString();
				}
				else
				{
					return string.Format("{0}: {1}", subtype.ToString(), detail);
				}
			}
		}
	}
}
