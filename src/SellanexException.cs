/*
 * Defines an application exception that reports a message, a possible cause and a possible
 * solution, each taken from resource text, and three subclasses that fill these in. ToString
 * formats the three lines and joins them with CRLF. Cause and Solution keep the unknown text until
 * a subclass constructor sets them.
 */
using TeltaDex.Properties;

namespace TeltaDex
{
	public class SellanexException : System.ApplicationException
	{
		public SellanexException(string message)
		: base(message)
		{

		}

		string _cause = Resources.SellanexException_Unknown;
		/// <summary>
		/// Subclasses may set Cause and Solution but not read them; only ToString reads them.
		/// </summary>
		protected string Cause {
			private get { return _cause; }
			set { _cause = value; }
		}

		string _solution = Resources.SellanexException_Unknown;
		protected string Solution {
			private get { return _solution; }
			set { _solution = value; }
		}

		public override string ToString()
		{
			string result = string.Format(Resources.SellanexException_ErrorMessage, Message) + "\r\n";
			result += string.Format(Resources.SellanexException_PossibleCause, Cause) + "\r\n";
			result += string.Format(Resources.SellanexException_PossibleSolution, Solution);
			return result;
		}
	}

	public class InvalidCertificateFile
	: SellanexException
	{
		public InvalidCertificateFile()
		: base(Resources.InvalidCertificateFile)
		{
			Cause = Resources.InvalidCertificateFileCause;
			Solution = Resources.InvalidCertificateFileSolution;
		}
	}

	public class FileAccessFailed : SellanexException
	{
		/// <summary>
		/// The {file} placeholder is filled by plain text replacement, not string.Format, in the
		/// message, cause and solution alike.
		/// </summary>
		public FileAccessFailed(string fileName)
		: base(Resources.FileAccessFailed.Replace("{file}", fileName))
		{
			Cause = Resources.FileAccessFailedCause.Replace("{file}", fileName);
			Solution = Resources.FileAccessFailedSolution.Replace("{file}", fileName);
		}
	}

	public class UnableToReadImageFile : SellanexException
	{
		public UnableToReadImageFile(string fileName)
		: base(Resources.UnableToReadImageFile.Replace("{file}", fileName))
		{
			Cause = Resources.UnableToReadImageFileCause.Replace("{file}", fileName);
			Solution = Resources.UnableToReadImageFileSolution.Replace("{file}", fileName);
		}
	}
}
