/*
 * Reads text through StreamReader with Encoding.Default. The Peek helpers do no parsing: they
 * return 0, false or null for every index, and PeekLine returns null without reading.
 */
using System.IO;
using System.Text;

namespace WELVAVEX.Api
{
	public class AnsiStreamReader : StreamReader
	{
		public AnsiStreamReader(string file) : base(file, Encoding.Default)
		{
		}

		public AnsiStreamReader(Stream stream) : base(stream, Encoding.Default)
		{
		}

		public int PeekParameterCount
		{
			get
			{
				return 0;
			}
		}

		public int PeekParameterAsInt(int index)
		{
			return 0;
		}

		public double PeekParameterAsDouble(int index)
		{
			return 0;
		}

		public bool PeekParameterAsBoolean(int index)
		{
			return false;
		}

		public string PeekParameterAsString(int index)
		{
			return null;
		}

		public string PeekLine()
		{
			return null;
		}
	}
}
