using System;
using System.Globalization;

namespace Image3D
{	/// <summary>
	/// Reads numbers one by one from a string, e.g. the point list of a spline in ViewData.xml.
	/// </summary>
	public static class In
	{	private static string text = "";
		private static int pos;

		/// <summary>
		/// True if the last ReadDouble found a number; false at the end of the text or when the
		/// next item was not a number.
		/// </summary>
		public static bool Done;

		public static void OpenString(string s)
		{	text = s == null ? "" : s;
			pos = 0;
			Done = true;
		}
		public static double ReadDouble()
		{	while( pos < text.Length && Char.IsWhiteSpace(text[pos]) )
				pos++;
			int end = pos;
			while( end < text.Length && !Char.IsWhiteSpace(text[end]) )
				end++;
			double d;
			Done = Double.TryParse(text.Substring(pos, end - pos), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			if( Done )
				pos = end;
			return Done ? d : 0;
		}
		public static void Close()
		{	text = "";
			pos = 0;
		}
	}
}
