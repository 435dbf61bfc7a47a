using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using System.Web;

namespace E2Explorer
{
	/// <summary>
	/// This class provides methods to format data in standard ways so E2Explorer can maintain a consistent data format within the app
	/// and also for sending and receiving over the network.
	/// </summary>
	public static class DataFormatter
	{
		#region Public Data Format Methods

		/// <summary>
		/// We need to be able to turn a string into a DateTime and still handle if the string has localized date format.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static DateTime ConvertToDateTime(object value)
		{
			// Null, unparseable and wrongly typed input all come back as DateTime.MinValue, so
			// callers cannot tell a failed parse from that value.
			DateTime result = DateTime.MinValue;

			try
			{
				result = Convert.ToDateTime(value, E2Client.CultureInfo);
			}
			catch (System.InvalidCastException)
			{
			}
			catch (System.FormatException)
			{
			}

			return result;
		} // End ConvertToDateTime

		public static bool ConvertToBoolean(object value)
		{
			// Only the words True and False, in any case, parse; other strings such as "1" give
			// false, the same as a failure.
			bool result = false;

			try
			{
				result = Convert.ToBoolean(value, E2Client.CultureInfo);
			}
			catch (System.FormatException)
			{
			}
			catch (System.InvalidCastException)
			{
			}

			return result;
		} // End ConvertToBoolean

		/// <summary>
		/// We need to be able to turn a string into a number and still handle if the string has localized number format.
		/// </summary>
		/// <param name="value">object value to convert to int</param>
		/// <returns>converted values or 0</returns>
		public static int ConvertToInt32(object value)
		{
			// Null, unparseable and out-of-range input all yield 0. For example "3000000000"
			// overflows Int32 and returns 0 rather than int.MaxValue.
			int result = 0;

			try
			{
				result = Convert.ToInt32(value, E2Client.CultureInfo);
			}
			catch (System.FormatException)
			{
			}
			catch (System.OverflowException)
			{
			}
			catch (System.InvalidCastException)
			{
			}

			return result;
		} // End ConvertToInt32

		public static float ConvertToSingle(object value)
		{
			float result = 0;

			try
			{
				result = Convert.ToSingle(value, E2Client.CultureInfo);
			}
			catch (System.FormatException)
			{
			}
			catch (System.OverflowException)
			{
			}
			catch (System.InvalidCastException)
			{
			}

			return result;
		} // End ConvertToSingle

		/// <summary>
		/// Like the other numeric converters, out-of-range input gives 0, so "256" returns 0 here
		/// rather than 255.
		/// </summary>
		public static byte ConvertToByte(object value)
		{
			byte result = 0;

			try
			{
				result = Convert.ToByte(value, E2Client.CultureInfo);
			}
			catch (System.FormatException)
			{
			}
			catch (System.OverflowException)
			{
			}
			catch (System.InvalidCastException)
			{
			}

			return result;
		} // End ConvertToByte

		public static double ConvertToDouble(object value)
		{
			double result = 0;

			try
			{
				result = Convert.ToDouble(value, E2Client.CultureInfo);
			}
			catch (System.FormatException)
			{
			}
			catch (System.OverflowException)
			{
			}
			catch (System.InvalidCastException)
			{
			}

			return result;
		} // End ConvertToDouble

		public static decimal ConvertToDecimal(object value)
		{
			decimal result = 0;

			try
			{
				result = Convert.ToDecimal(value, E2Client.CultureInfo);
			}
			catch (System.FormatException)
			{
			}
			catch (System.OverflowException)
			{
			}
			catch (System.InvalidCastException)
			{
			}

			return result;
		} // End ConvertToDecimal

		/// <summary>
		/// This generates a globally unique ID for each time this method is called in the format
		/// CCYYMMDDHH24MISSxxxxxxxxxxxxxxxxxxxx
		/// Where x = random but unique character from 0 thru Z
		/// </summary>
		public static string GenerateGuid()
		{
			StringBuilder Result = new StringBuilder();
			DateTime Now = DateTime.Now;
			// The year is not padded, so four-digit years give a 14-character timestamp and the
			// loop below adds 18 random characters to reach 32.
			Result.Append(Now.Year.ToString(E2Client.CultureInfo) + PadString(Now.Month.ToString(E2Client.CultureInfo), "0", 2) + PadString(Now.Day.ToString(E2Client.CultureInfo), "0", 2) + PadString(Now.Hour.ToString(E2Client.CultureInfo), "0", 2) + PadString(Now.Minute.ToString(E2Client.CultureInfo), "0", 2) + PadString(Now.Second.ToString(E2Client.CultureInfo), "0", 2));

			string validChars = "0123456789ABCDEFGHJKLMNPQRTUVWXYZ";


			while (Result.Length < 32)
			{
				// Next excludes its upper bound, so the index always falls inside validChars. Ids
				// made in the same second share their first 14 characters and differ only in the
				// random part.
				Result.Append(validChars[rnd.Next(0, validChars.Length)]);
			}

			return Result.ToString();
		} // End GenerateGuid

		/// <summary>
		/// Convert an integer into a month's name
		/// </summary>
		/// <param name="month">1-12</param>
		/// <returns>Full Month String</returns>
		public static string GetMonthAsString(int month)
		{
			switch (month)
			{
				case 1:
					return "January";
				case 2:
					return "February";
				case 3:
					return "March";
				case 4:
					return "April";
				case 5:
					return "May";
				case 6:
					return "June";
				case 7:
					return "July";
				case 8:
					return "August";
				case 9:
					return "September";
				case 10:
					return "October";
				case 11:
					return "November";
				case 12:
					return "December";
				default:
					throw new ArgumentException("You have specified an invalid month (" + month + ").  Acceptable values are 1-12");

			} // End Switch

		} // End GetMonthAsString

		/// <summary>
		/// This will pre-pad or post-pad a string with the desired characters
		/// </summary>
		/// <param name="wordToPad">The string to start the padding with.  Blank strings will be the length only the padding character.</param>
		/// <param name="with">What character or string to use for your paddings (blank results in a space).</param>
		/// <param name="length">Set the output to this many characters long.</param>
		/// <returns>Maximum length of this string is 255</returns>
		public static string PadString(string wordToPad, string with, int length)
		{
			if (wordToPad == null)
				wordToPad = String.Empty;

			if (with == null)
				with = " ";

			// Requests above 255 are cut to 255. A wordToPad already at or above length is
			// returned unchanged, never truncated.
			if (length > 255)	// Arbitrary length limit
				length = 255;

			// Padding is always prepended, so PadString("7", "0", 2) gives "07". A multi-character
			// with is added whole, so the result can run past length.
			for (; wordToPad.Length < length; wordToPad = with + wordToPad)
			{
			}

			return wordToPad;
		} // End PadString

		/// <summary>
		/// Convert a CamelCaseString into this Is A Camel Case String
		/// </summary>
		/// <param name="value">CaseString to convert to Case String</param>
		/// <returns>
		/// Camel Case String
		/// </returns>
		public static string GetStringFromCamelCase(string value)
		{
			if (value == null)
				return String.Empty;

			StringBuilder newString = new StringBuilder();
			char		c;

			char[] TheString = value.ToCharArray();
			for (int j = 0; j < TheString.Length; j++)
			{
				c = TheString[j];

				// Every capital gets a space, so runs of capitals split letter by letter:
				// "HTMLPage" becomes "H T M L Page". Trim drops the space added before an initial
				// capital, so "CamelCase" becomes "Camel Case".
				if (Char.IsUpper(c))
					newString.Append(" ");

				newString.Append(c);
			} // Next
			return (newString.ToString().Trim());
		} // End GetStringFromCamelCase

		/// <summary>
		/// Replace characters that are dis-allowed as a filename character
		/// </summary>
		/// <param name="fileName">Filename to clean</param>
		/// <returns>
		/// Sanitized filename
		/// </returns>
		public static string GetValidFileName(string fileName)
		{
			if (fileName == null)
				return "UNTITLED";

			// Only these nine characters become underscores and all others are kept, so "a/b:c"
			// becomes "a_b_c".
			fileName = fileName.Replace(@"\", "_");
			fileName = fileName.Replace("/", "_");
			fileName = fileName.Replace("*", "_");
			fileName = fileName.Replace(":", "_");
			fileName = fileName.Replace("\"", "_");
			fileName = fileName.Replace("?", "_");
			fileName = fileName.Replace("|", "_");
			fileName = fileName.Replace("<", "_");
			fileName = fileName.Replace(">", "_");

			return fileName;
		} // End GetValidFileName

		/// <summary>
		/// Take two dates and return the difference in Years, Months, Days, Hours, Minutes and Seconds.
		/// </summary>
		/// <param name="start">Start Date</param>
		/// <param name="finish">Finish Date</param>
		public static string GetDuration(DateTime start, DateTime finish)
		{
			int years = 0;
			int months = 0;
			int days = 0;
			int hours = 0;
			int minutes = 0;
			int seconds = 0;

			Int64 nDiff = finish.Ticks - start.Ticks;
			// A tick is 100 ns, so dividing by 10,000,000 gives whole seconds; any fraction is
			// dropped.
			nDiff = nDiff / 10000000;

			// A year is taken as 365.2425 × 86400 = 31,556,952 seconds and a month as a twelfth of
			// that, 2,629,746, so these are averages rather than calendar months.
			years = (int)(nDiff / 31556952);
			if (years > 0)
				nDiff = nDiff % 31556952;

			months = (int)(nDiff / 2629746);
			if (months > 0)
				nDiff = nDiff % 2629746;

			// For example, 90,061 seconds becomes 1 day, 1 hour, 1 minute and 1 second.
			days = (int)(nDiff / 86400);
			if (days > 0)
				nDiff = nDiff % 86400;

			hours = (int)(nDiff / 3600);
			if (hours > 0)
				nDiff = nDiff % 3600;

			minutes = (int)(nDiff / 60);
			if (minutes > 0)
				nDiff = nDiff % 60;

			seconds = (int)nDiff;

			StringBuilder sb = new StringBuilder();

			if (years > 0)
			{
				if (years == 1)
					sb.Append(years + " year ");
				else
					sb.Append(years + " years ");
			}

			if (months > 0)
			{
				if (months == 1)
					sb.Append(months + " month ");
				else
					sb.Append(months + " months ");
			}

			if (days > 0)
			{
				if (days == 1)
					sb.Append(days + " day ");
				else
					sb.Append(days + " days ");
			}

			if (hours > 0)
			{
				if (hours == 1)
					sb.Append(hours + " hour ");
				else
					sb.Append(hours + " hours ");
			}

			if (minutes > 0)
			{
				if (minutes == 1)
					sb.Append(minutes + " minute ");
				else
					sb.Append(minutes + " minutes ");
			}

			if (seconds > 0)
			{
				if (seconds == 1)
					sb.Append(seconds + " second ");
				else
					sb.Append(seconds + " seconds ");
			}

			// A zero, sub-second or negative difference leaves every unit at or below zero, so
			// nothing is appended and the result is empty, without "ago".
			if (sb.Length > 0)
				sb.Append("ago");

			return sb.ToString();
		} // End GetDuration

		/// <summary>
		/// Take the contents of a nodes and turn links into HTML/XML compliant links
		/// </summary>
		/// <param name="client"></param>
		/// <param name="content"></param>
		/// <returns></returns>
		public static string ParseAllLinks(E2Client client, string content)
		{
			// Anchors are first turned back into bracket syntax so that every link, old or new, is
			// rendered by the same rules in ParseLinks. NodeIdLink anchors stay HTML through both
			// steps.
			string nonHtmlContent = DataFormatter.UnparseLinks(client, content);
			return ParseLinks(nonHtmlContent);
		} // End ParseAllLinks

		/// <summary>
		/// Take the content of a node and turn links into HTML/XML compliant links
		/// </summary>
		/// <param name="content">Content of a node that needs to be linkafied</param>
		public static string ParseLinks(string content)
		{
			string returnContent = content;

			// External Eddie Links with a different link title
			// [http://www.everything2.com|Everything 2]
			returnContent = Regex.Replace(returnContent,
				@"[\[]((http://|https://|ftp://|gopher://|file://)[^\]]+?)[\|]([\s\S]+?)[\]]",
				m => "<a class=\"ExternalUri\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=url&amp;url=" + EncodeAttributeValue(m.Groups[1].Value) + "\" title=\"External URL: " + EncodeAttributeValue(m.Groups[1].Value) + "\">" + m.Groups[3].Value + "</a>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// Find Normal Eddie Links: with a different link title
			// Most links fall into one of the following regular expressions:
			//		[http://www.everything2.com|Everything 2]
			//		[Everything 2 and Beyond|Everything]
			returnContent = Regex.Replace(returnContent,
				@"[\[]([^\]]+?)[\|]([\s\S]+?)[\]]",
				m => "<a class=\"PipeLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;title=" + EncodeAttributeValue(m.Groups[1].Value) + "\" title=\"" + EncodeAttributeValue(m.Groups[1].Value) + "\">" + m.Groups[2].Value + "</a>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// Find External URL Eddie Links:
			// Most links fall into one of the following regular expressions:
			//		[http://www.everything2.com]
			returnContent = Regex.Replace(returnContent,
				@"[\[]((http://|https://|ftp://|gopher://|file://)[^\]]+?)[\]]",
				m => "<a class=\"ExternalUri\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=url&amp;url=" + EncodeAttributeValue(m.Groups[1].Value) + "\" title=\"External URL: " + EncodeAttributeValue(m.Groups[1].Value) + "\">" + m.Groups[1].Value + "</a>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// Find Normal Eddie Links:
			// Most links fall into one of the following regular expressions:
			//		[Everything 2 and Beyond]
			returnContent = Regex.Replace(returnContent,
				@"[\[]([\s\S]+?)[\]]",
				m => "<a class=\"HardLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;title=" + EncodeAttributeValue(m.Groups[1].Value) + "\" title=\"" + EncodeAttributeValue(m.Groups[1].Value) + "\">" + m.Groups[1].Value + "</a>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			return returnContent;
		} // End ParseLinks

		/// <summary>
		/// Escape characters that would end a double-quoted HTML attribute value or open a tag
		/// </summary>
		private static string EncodeAttributeValue(string value)
		{
			if (value == null)
				return String.Empty;

			// No replacement text contains a quote or an angle bracket, so the order of the three
			// replacements does not matter.
			return value.Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
		} // End EncodeAttributeValue

		/// <summary>
		/// Take the contents of the node and turn HTML/XML compliant links into defined rich text links
		/// </summary>
		/// <param name="client">Client</param>
		/// <param name="content">content to be converted</param>
		public static string UnparseLinks(E2Client client, string content)
		{
			// Without a client the content is returned as is, null included; with a client, null
			// is treated as empty.
			if (client == null)
				return content;

			if (content == null)
				content = String.Empty;

			string		tempContent = content + string.Empty;
			Regex		re1;

			re1 = new Regex("(<a[^>]*?href=\"(/|index)[^\"]+?node=([^&>\"]+)[^>\"]*?\"[^>]*?>([^<]*?)</a>)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			Match m1 = re1.Match(tempContent);
			// Matches come from the text as it stood before the loop. Each Replace rewrites every
			// copy of that anchor at once, so a repeated anchor is handled on its first match and
			// later matches replace nothing.
			while (m1.Success)
			{
				// When the decoded node name equals the link text ignoring case, the short [text]
				// form is enough, and square brackets in the text become &#91; and &#93; so they
				// cannot end the link early. Otherwise [node|text] keeps both parts.
				if (string.Compare(HttpUtility.UrlDecode(m1.Groups[3].ToString()), m1.Groups[4].ToString(), true, E2Client.CultureInfo) == 0)
				{
					// MakeRegexSafe makes the captured node and text match literally inside the
					// new pattern.
					tempContent = Regex.Replace(tempContent, "(<a[^>]*?href=\"(/|index)[^>\"]+?node=" + MakeRegexSafe(m1.Groups[3].ToString()) + "[^>\"]*?\"[^>]*?>" + MakeRegexSafe(m1.Groups[4].ToString()) + "</a>)", "[" + m1.Groups[4].ToString().Replace("[", "&#91;").Replace("]", "&#93;") + "]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				}
				else
				{
					tempContent = Regex.Replace(tempContent, "(<a[^>]*?href=\"(/|index)[^>\"]+?node=" + MakeRegexSafe(m1.Groups[3].ToString()) + "[^>\"]*?\"[^>]*?>" + MakeRegexSafe(m1.Groups[4].ToString()) + "</a>)", "[" + HttpUtility.UrlDecode(m1.Groups[3].ToString()) + "|" + m1.Groups[4].ToString() + "]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				}
				m1 = m1.NextMatch();
			}

			re1 = new Regex(@"(<a[^>]*?href=""(/|index){0,1}[^>""]*?\?node_id=([0-9]+)[^>""]*?""[^>]*?>([^<]*?)</a>)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			m1 = re1.Match(tempContent);
			while (m1.Success)
			{
				tempContent = Regex.Replace(tempContent, "(<a[^>]*?href=\"(/|index){0,1}[^>\"]*?\\?node_id=" + MakeRegexSafe(m1.Groups[3].ToString()) + "[^>\"]*?\"[^>]*?>" + MakeRegexSafe(m1.Groups[4].ToString()) + "</a>)", "<a class=\"NodeIdLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + m1.Groups[3].ToString() + "\" title=\"This links to node_id: " + m1.Groups[3].ToString() + "\">" + m1.Groups[4].ToString() + "</a>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				m1 = m1.NextMatch();
			}

			re1 = new Regex(@"(<a[^>]*?href=""(/|index){0,1}[^>""]+?[\?][^>""]+?&amp;node_id=([0-9]+)[^>""]*?""[^>]*?>([^<]*?)</a>)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// Ignore searches
			Match tm = re1.Match(tempContent);
			while (tm.Success)
			{
				// The second pass emitted anchors whose href holds BlankDocumentHtmlPath followed
				// by "&amp;node_id=", which this pattern also matches. Skipping them stops those
				// anchors from being rewritten again.
				if (tm.Groups[1].ToString().IndexOf(E2Client.BlankDocumentHtmlPath) < 0)
				{
					tempContent = Regex.Replace(tempContent, "(<a[^>]*?href=\"(/|index){0,1}[^>\"]+?[\\?][^>\"]+?&amp;node_id=" + MakeRegexSafe(tm.Groups[3].ToString()) + "[^>\"]*?\"[^>]*?>" + MakeRegexSafe(tm.Groups[4].ToString()) + "</a>)", "<a class=\"NodeIdLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + tm.Groups[3].ToString() + "\" title=\"This links to NodeId # " + tm.Groups[3].ToString() + "\">" + tm.Groups[4].ToString() + "</a>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				}
				tm = tm.NextMatch();
			}

			// Find "custom" URL Links:
			// Most links fall into one of the following regular expressions:
			//		<a href="http://everything2.com/title/Hey!+You!+Get+Off+Of+My+Cloud">Link</a>
			//		<a href="http://everything2.com/?node_id=847435">Link</a>
			re1 = new Regex("(<a[^>]*?href=\"([^>\"]+?)\"[^>]*?>([^<]*?)</a>)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			m1 = re1.Match(tempContent);
			while (m1.Success)
			{
				// Anything left that does not point at BlankDocumentHtmlPath becomes [href|text].
				// Anchors whose text contains '<' match none of these patterns and stay HTML.
				if (m1.Groups[2].ToString().IndexOf(E2Client.BlankDocumentHtmlPath) < 0)
				{
					tempContent = Regex.Replace(tempContent, "(<a[^>]*?href=\"" + MakeRegexSafe(m1.Groups[2].ToString()) + "\"[^>]*?>" + MakeRegexSafe(m1.Groups[3].ToString()) + "</a>)", "[" + m1.Groups[2].ToString() + "|" + m1.Groups[3].ToString() + "]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				}
				m1 = m1.NextMatch();
			}


			return tempContent;
		} // End UnparseLinks

		/// <summary>
		/// Convert a Date into a 14-digit Int64 number
		/// </summary>
		public static Int64 ConvertDateTimeToInt64(DateTime dateTime)
		{
			// The year is padded to four digits so each field sits at a fixed position, but
			// leading zeros vanish in the Int64. For example, year 1, month 2, day 3 at 04:05:06
			// gives 10203040506.
			string pre = PadString(dateTime.Year.ToString(E2Client.CultureInfo), "0", 4);
			string mon = PadString(dateTime.Month.ToString(E2Client.CultureInfo), "0", 2);
			string day = PadString(dateTime.Day.ToString(E2Client.CultureInfo), "0", 2);
			string hour = PadString(dateTime.Hour.ToString(E2Client.CultureInfo), "0", 2);
			string min = PadString(dateTime.Minute.ToString(E2Client.CultureInfo), "0", 2);
			string sec = PadString(dateTime.Second.ToString(E2Client.CultureInfo), "0", 2);

			return Convert.ToInt64(pre + mon + day + hour + min + sec, E2Client.CultureInfo);
		} // End ConvertDateTimeToInt64

		/// <summary>
		/// Return a DateTime from a 14-digit Int64 number
		/// </summary>
		public static DateTime ConvertInt64ToDateTime(Int64 value)
		{
			string longDate = value.ToString(E2Client.CultureInfo);
			int year, month, day, hour, minute, second;

			// Fields are read from the right because leading zeros of the year are lost. For
			// 10203040506 the year is the first 4 - (14 - 11) = 1 digit. Fewer than 11 digits make
			// Substring throw, and out-of-range fields make the DateTime constructor throw.
			second = ConvertToInt32(longDate.Substring(longDate.Length - 2, 2));
			minute = ConvertToInt32(longDate.Substring(longDate.Length - 4, 2));
			hour = ConvertToInt32(longDate.Substring(longDate.Length - 6, 2));
			day = ConvertToInt32(longDate.Substring(longDate.Length - 8, 2));
			month = ConvertToInt32(longDate.Substring(longDate.Length - 10, 2));
			year = ConvertToInt32(longDate.Substring(0, 4 - (14 - longDate.Length)));

			return new DateTime(year, month, day, hour, minute, second);
		} // End ConvertInt64ToDateTime

		/// <summary>
		/// This will escape characters in a value that would break a regular expression
		/// </summary>
		/// <param name="value"></param>
		public static string MakeRegexSafe(string value)
		{
			if (value == null)
				return String.Empty;

			// Backslash must be escaped first, or the backslashes added for the other characters
			// would be doubled.
			value = value.Replace(@"\", @"\\");
			value = value.Replace("(", @"\(");
			value = value.Replace(")", @"\)");
			value = value.Replace(".", @"\.");
			value = value.Replace("[", @"\[");
			value = value.Replace("]", @"\]");
			value = value.Replace("*", @"\*");
			value = value.Replace("+", @"\+");
			value = value.Replace("?", @"\?");
			value = value.Replace("$", @"\$");
			value = value.Replace("^", @"\^");
			value = value.Replace("|", @"\|");
			value = value.Replace("{", @"\{");
			value = value.Replace("}", @"\}");

			return value;
		} // End MakeRegexSafe

		/// <summary>
		/// Generate a checksum for some content, this is used to determine if content has changed without having to compare the 
		/// entire string.
		/// </summary>
		/// <param name="value"></param>
		public static string GetChecksum(string value)
		{
			if (value == null)
				value = String.Empty;

			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] srcBytes = System.Text.Encoding.UTF8.GetBytes(value);
			byte[] dstBytes = md5.ComputeHash(srcBytes);
			string hexString = BitConverter.ToString(dstBytes);
			// BitConverter gives uppercase hex pairs joined by dashes; removing the dashes leaves
			// 32 characters for the 16-byte hash.
			return hexString.Replace("-", "");
		} // End GetChecksum

		/// <summary>
		/// This will take the title of a node and strip off the trailing (WriteUpType) to determine the base title for all writeup types
		/// </summary>
		/// <param name="title">Title to inspect</param>
		public static string GetParentTitle(string title)
		{
			if (title == null)
				return String.Empty;

			string[] enumes = Enum.GetNames(typeof(WriteUp.WriteUpTypes));
			for (int i = 0; i < enumes.Length; i++)
			{
				string enumName = enumes[i];
				// Replace is case sensitive, so only lowercase "(name)" markers are removed,
				// wherever they appear in the title. Trim drops the space left before them.
				title = title.Replace("(" + enumName.ToLower(E2Client.CultureInfo) + ")", "");
			}

			return title.Trim();
		} // End GetParentTitle

		/// <summary>
		/// For any given title determine the writeuptype based on the WriteUpTypes Enum
		/// </summary>
		/// <param name="title">Title to inspect</param>
		public static string GetWriteUpType(string title)
		{
			if (title == null)
				return "null";

			string[] enumes = Enum.GetNames(typeof(WriteUp.WriteUpTypes));

			for (int i = 0; i < enumes.Length; i++)
			{
				string enumName = enumes[i];
				// Requiring an index above 0 means a title that starts with "(name)" is not
				// matched. The first name in Enum.GetNames order wins and is returned in
				// lowercase; "null" and "unknown" are literal strings.
				if (title.IndexOf("(" + enumName + ")", System.StringComparison.OrdinalIgnoreCase) > 0)
				{
					return enumName.ToLower(E2Client.CultureInfo);
				}
			}

			return "unknown";
		} // End GetWriteUpType

		/// <summary>
		/// Compare two strings case insensitive
		/// </summary>
		/// <param name="str1">First string</param>
		/// <param name="str2">Second string</param>
		public static bool IsEqual(string str1, string str2)
		{
			// Two nulls compare equal, while null and any string do not.
			if (String.Compare(str1, str2, true, E2Client.CultureInfo) == 0)
				return true;
			else
				return false;
		} // End IsEqual

		#endregion Public Data Format Methods

		#region Encryption Methods

		public static Random rnd = new Random();

		/// <summary>
		/// Internal method to generate a salt for encryption
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		private static byte[] GetRandomSalt(int length)
		{
			byte[] data;
			// Lengths below 1 still produce a one-byte salt.
			if (length >= 1)
			{
				data = new byte[length];
			}
			else
			{
				data = new byte[1];
			}
			RNGCryptoServiceProvider secureRandom = new RNGCryptoServiceProvider();
			secureRandom.GetBytes(data);
			return data;
		} // End GetRandomSalt

		/// <summary>
		/// Encrypt a clear text string with an encryption string.
		/// </summary>
		/// <param name="clearText">Clear text string to encrypt</param>
		/// <param name="encryptionKey">Key to decrypt the resulting string</param>
		public static string Encrypt(string clearText, string encryptionKey)
		{
			Byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
			// The key's own UTF-16 bytes serve as the salt, so a given key and text always give
			// the same ciphertext. The first 32 derived bytes become the key and the next 16 the
			// IV, and Decrypt must draw them in the same order.
			PasswordDeriveBytes derive = new PasswordDeriveBytes(encryptionKey, DataFormatter.ConvertStringToByteArray(encryptionKey, 0));

			byte[] encrypted = Encrypt(clearBytes, derive.GetBytes(32), derive.GetBytes(16));

			return Convert.ToBase64String(encrypted);
		}

		/// <summary>
		/// Internal encrypt method
		/// </summary>
		/// <param name="clearBytes"></param>
		/// <param name="encryptionKey"></param>
		/// <param name="initializationVector"></param>
		/// <returns></returns>
		private static byte[] Encrypt(byte[] clearBytes, byte[] encryptionKey, byte[] initializationVector)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			Rijndael alg = Rijndael.Create();
			// Zero padding fills the last 16-byte block with zeros. For example, "abc" is 6 UTF-16
			// bytes, padded to 16, which gives 24 Base64 characters.
			alg.Padding = PaddingMode.Zeros;

			alg.Key = encryptionKey;
			alg.IV = initializationVector;
			System.Security.Cryptography.CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
			cs.Write(clearBytes, 0, clearBytes.Length);
			// Close flushes the final padded block, so ToArray must come after it.
			cs.Close();
			byte[] encryptedData = ms.ToArray();
			return encryptedData;
		} // End Encrypt

		/// <summary>
		/// Decrypt a string with the decrypt key given
		/// </summary>
		/// <param name="cipherText">Encrypted string to decrypt</param>
		/// <param name="decryptionKey">Decryption Key</param>
		public static string Decrypt(string cipherText, string decryptionKey)
		{
			Byte[] cipherBytes = Convert.FromBase64String(cipherText);
			PasswordDeriveBytes derive = new PasswordDeriveBytes(decryptionKey, DataFormatter.ConvertStringToByteArray(decryptionKey, 0));

			// UTF-16 lengths are even and blocks are 16 bytes, so padding always decodes as whole
			// '\0' characters. Clear text that itself ends in '\0' loses those characters as well.
			byte[] decrypted = Decrypt(cipherBytes, derive.GetBytes(32), derive.GetBytes(16));
			// The zero padding of the last block comes back as trailing null characters.
			return Encoding.Unicode.GetString(decrypted).TrimEnd('\0');
		} // End Decrypt

		/// <summary>
		/// Converts encrypted string to decrypted binary data
		/// </summary>
		/// <param name="cipherBytes">Encrypted string</param>
		/// <param name="decryptionKey">Decryption Key</param>
		/// <param name="initializationVector">IV</param>
		/// <returns>Decrypted Bytes</returns>
		public static byte[] Decrypt(byte[] cipherBytes, byte[] decryptionKey, byte[] initializationVector)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			Rijndael alg = Rijndael.Create();
			alg.Padding = PaddingMode.Zeros;

			alg.Key = decryptionKey;
			alg.IV = initializationVector;
			// cipherBytes must be whole 16-byte blocks, as Encrypt produces; otherwise the
			// decryptor throws when the stream is closed.
			System.Security.Cryptography.CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
			cs.Write(cipherBytes, 0, cipherBytes.Length);
			cs.Close();
			byte[] decryptedData = ms.ToArray();
			return decryptedData;
		} // End Decrypt

		/// <summary>
		/// Converts a converts a string to bytes and optionally pads the array to the defined size
		/// </summary>
		/// <param name="stringToConvert">String to convert to a byte array</param>
		/// <param name="sizeOfArray">0 for no padding</param>
		private static byte[] ConvertStringToByteArray(string stringToConvert, int sizeOfArray)
		{
			// Convert to a byte array.  
			UnicodeEncoding EncodingClass = new UnicodeEncoding();
			byte[] tempByteArray = EncodingClass.GetBytes(stringToConvert);

			// Create the artificially sized array
			byte[] finalByteArray = null;
			// Size 0 returns the exact UTF-16 bytes without a byte-order mark. A larger size pads
			// with zeros and a smaller one returns null: "ab" is 4 bytes, so size 8 gives four
			// trailing zeros and size 2 gives null.
			if (sizeOfArray == 0)
				finalByteArray = new byte[tempByteArray.Length];
			else
				finalByteArray = new byte[sizeOfArray];

			// Check it fits
			if (tempByteArray.Length > finalByteArray.Length)
				return null;

			// Copy
			for (int i = 0; i < finalByteArray.Length; i++)
			{
				if (i < tempByteArray.Length)
					finalByteArray[i] = tempByteArray[i];
				else
					finalByteArray[i] = 0;
			}

			return finalByteArray;
		} // End ConvertStringToByteArray

		/// <summary>
		/// Internal method to convert a byte array into a string
		/// </summary>
		/// <param name="byteArray"></param>
		/// <returns></returns>
		private static String ConvertByteArrayToString(byte[] byteArray)
		{
			UnicodeEncoding EncodingClass = new UnicodeEncoding();

			return EncodingClass.GetString(byteArray);
		} // End ConvertByteArrayToString

		#endregion Encryption Methods

	} // End DataFormatter Class

} // End E2Explorer Namespace
