using System;
using System.Collections.Generic;

using Common.data;
using Common.models;

namespace Common.utilities
{
	/// <summary>
	/// Fills text templates from a data provider and formats numbers as abbreviations, decimals or
	/// bond-style fractions.
	/// </summary>
	public class StringUtils
	{
		//formatting range
		private enum Ranges
		{
			UNDER_1_K,
			UNDER_10_K,
			UNDER_100_K,
			UNDER_1_MLN,
			UNDER_100_MLN,
			UNDER_500_MLN,
			UNDER_1_BLN,
			OVER_1_BLN
		}

		//conversion table for denominators of fractions
		private static int[][] lookupTable = {
			new int[] {  32,     64,    128,    256,     64,    128,     256    },
			new int[] {   0,      0,      0,      0,      0,      0,       0    },
			new int[] {   0,      1,      3,      2,      0,      1,       3    },
			new int[] {   0,      0,      1,      3,      0,      0,       1    },
			new int[] {   0,      0,      6,      4,      0,      0,       6    },
			new int[] {   0,      0,      0,      1,      0,      0,       0    },
			new int[] {   0,      0,      0,      5,      0,      0,       0    },
			new int[] {   0,      0,      0,      6,      0,      0,       0    },
			new int[] {   0,      0,      0,      7,      0,      0,       0    }
		};

		#region Formatting
		// ---------------------------------------------------------------------------------
		// Format styles
		//
		// Methods replace column names surrounded by '{' and '}' with the value of that
		//	column taken from the data provider.
		// 
		// COLOR:
		//	{col~c} or {col~C} = the value is marked as a colored run which is positive,
		//		negative or unchanged depending on its sign
		// 
		// FORMAT SPECIFIER:
		//	{col~dN} or {col~DN} = N is passed to formatFloat as the format specifier
		//	numeric values without a specifier are abbreviated with k, m and b
		//
		// MACRO FUNCTIONS:
		//	{~if:col=value,"thenval","elseval"} = thenval if the column equals value,
		//		otherwise elseval
		//	{~lnkKEY} = link text built from the LinkStringModel stored under KEY
		//	{~imgID} = image with the id ID, removed from the text
		// ---------------------------------------------------------------------------------
		public static string ReplaceColumnText(string text, IDataItemProvider data, List<TextFormat> formatting, Dictionary<string, LinkStringModel> links)
		{
			// A limit of 0 means label values are never truncated.
			return ReplaceColumnText(text, data, formatting, links, 0);
		}

		public static string ReplaceColumnText(string text, IDataItemProvider data, List<TextFormat> formatting, Dictionary<string, LinkStringModel> links, int limit)
		{
			if (text == null)
				return null;

			if (text.Length == 0)
				return text;

			// Find the first opening brace; text without one is returned unchanged.
			int nextOpen = text.IndexOf("{");

			while (nextOpen >= 0 && (nextOpen = ReplaceColumnAt(text, out text, nextOpen, data, formatting, links, limit)) >= 0) ;

			return text;
		}

		/// <summary>
		/// Without a specifier the value uses the default double ToString.
		/// </summary>
		public static string formatFloat(double val, int ddkk, bool hasddkk)
		{
			if (hasddkk)
				return formatFloat(val, ddkk, 0);
			else
				return val.ToString();
		}

		public static string FormatNumber(double val, bool bUseShortMill)
		{
			return FormatNumber(val, bUseShortMill, 2, true);
		}

		public static string FormatNumber(double val, bool bUseShortMill, int D, bool ddkkSpecified)
		{
			// The value is scaled in place, so it must be abbreviated before it is formatted.
			string suffix = _getValAndSuffix(ref val, bUseShortMill);

			// Create the string.
			string strVal = formatFloat(val, D, ddkkSpecified);

			if (suffix.Length > 0)
				strVal += suffix;

			return strVal;
		}

		public static string FormatNumber(double val, bool bUseShortMill, int D, bool ddkkSpecified, int formatThreshold)
		{
			// Values whose magnitude is at or below formatThreshold keep their full size and get
			// no suffix.
			string suffix = _getValAndSuffix(ref val, bUseShortMill, formatThreshold);

			// Create the string.
			string strVal = formatFloat(val, D, ddkkSpecified);

			if (suffix.Length > 0)
				strVal += suffix;

			return strVal;
		}

		/// <summary>
		/// Reads a string looking for the column name surrounded by '{' '}' and replaces 
		/// it with a value from a given data provider.
		/// </summary>
		private static int ReplaceColumnAt(string srcString, out string result, int index, IDataItemProvider row, List<TextFormat> formatting, Dictionary<string, LinkStringModel> links)
		{
			return ReplaceColumnAt(srcString, out result, index, row, formatting, links, 0);
		}

		private static int ReplaceColumnAt(string srcString, out string result, int index, IDataItemProvider row, List<TextFormat> formatting, Dictionary<string, LinkStringModel> links, int limit)
		{
			result = srcString;

			// '{' character is the last char in srcString.
			if (srcString.Length <= index + 1)
				return -1;

			string srcSubString = srcString.Substring(index);

			if(srcSubString.StartsWith("{~if:"))
			{
				// If the condition cannot be parsed it is left as text and the scan resumes after
				// this brace.
				if(!replaceIf(srcSubString, ref srcString, row))
					return result.IndexOf("{", index + 1);

				result = srcString;
				// The scan restarts at the start because the chosen branch text may itself hold
				// tags.
				return result.IndexOf("{");
			}

			int nextClose = srcString.IndexOf("}", index);

			// There is no ending '}'.
			if (nextClose == -1)
				return index + 1;

			string colStr = srcString.Substring(index + 1, nextClose - index - 1);
			string replacecolStr = srcString.Substring(index, (nextClose - index) + 1);

			bool hasddkk = false;
			bool hascolor = false;

			int ddkk = 0;
			string column = "";

			if (colStr.StartsWith("~lnk"))
				return replaceLink(colStr, replacecolStr, nextClose, ref result, row, formatting, links, limit);

			if (colStr.StartsWith("~img"))
				return replaceImage(colStr, replacecolStr, nextClose, ref result, formatting);
			

			getPieces(colStr, out column, out hasddkk, out ddkk, out hascolor);

			// Unknown columns stay in the text as written and the scan moves past the '}'.
			if (!row.ColumnExists(column))
			{
				return srcString.IndexOf("{", nextClose);
			}

			TextFormat.Changes vc;
			string replacestring = "";
			if (!getTableValue(column, row, out replacestring, hasddkk, ddkk, out vc))
			{
				return srcString.IndexOf("{", nextClose);
			}

			if (limit > 0)
			{
				// For example, with a limit of 5 the value "Treasury" becomes "Treas...".
				if (replacestring.Length > limit)
					replacestring = replacestring.Substring(0, limit) + "...";
			}

			// This is the first occurrence of the tag, so its position is right only while the
			// same tag text has not appeared earlier in the string.
			int rscStartingIndex = srcString.IndexOf(replacecolStr);
			int rscEndingIndex = rscStartingIndex + replacestring.Length;

			if (hascolor && formatting != null)
			{
				TextFormat tf = new TextFormat(rscStartingIndex, rscEndingIndex, vc);
				tf.FormatType = TextFormat.Type.ColoredRun;
				formatting.Add(tf);
			}

			// Replace swaps every copy of the tag, so repeated tags get the same value but only
			// the first is marked.
			result = srcString.Replace(replacecolStr, replacestring);

			return result.IndexOf("{");
		}

		private static int replaceImage(string columnStr, string replacecolStr, int endIndex, ref string result, List<TextFormat> formatting)
		{
			TextFormat tf = new TextFormat();
			tf.FormatType = TextFormat.Type.Image;
			// Everything after "~img" is taken as the image id.
			tf.ImageId = columnStr.Substring(4);	// "~img"
			tf.StartChar = result.IndexOf(replacecolStr);
			// Images take up no text, so the span is empty and marks only a position.
			tf.EndChar = tf.StartChar;

			if (formatting != null)
				formatting.Add(tf);

			// Remove the image from the string.
			result = result.Remove(tf.StartChar, replacecolStr.Length);

			// Find the next '{'.
			return result.IndexOf("{", tf.StartChar);
		}

		private static bool replaceIf(string columnStartStr, ref string result, IDataItemProvider data)
		{
			char[] specialchars = {'}', '"' };
			
			// A '}' inside double quotes belongs to an argument and does not end the condition.
			bool bInQuote = false;
			int endIndex = 0;
			int idx = columnStartStr.IndexOfAny(specialchars);
			while(idx != -1)
			{
				if(columnStartStr[idx] == '"')
				{
					if(!bInQuote)
						bInQuote = true;
					else
						bInQuote = false;
				}
				else if(columnStartStr[idx] == '}' && !bInQuote)
				{
					endIndex = idx;
					break;
				}

				idx = columnStartStr.IndexOfAny(specialchars, idx + 1);
			}

			// endIndex stays 0 when no closing brace was found outside quotes.
			if(endIndex == 0)
				return false;

			string significantStr = columnStartStr.Substring(5, endIndex - 5);	// "{~if:"
			string replacecolStr = columnStartStr.Substring(0, endIndex + 1);

			// The arguments are split as a CSV line so quoted then and else texts may contain
			// commas.
			string[] argument = CsvReader.ParseCSVLine(significantStr);
			if(argument.Length != 3)
				return false;

			string ifStr = argument[0];
			string thenStr = argument[1];
			string elseStr = argument[2];

			if(isStatementTrue(ifStr, data))
				result = result.Replace(replacecolStr, thenStr);
			else
				result = result.Replace(replacecolStr, elseStr);

			return true;
		}

		private static bool isStatementTrue(string statement, IDataItemProvider data)
		{
			//	statement must look like "column=val"
			int equalIndex = statement.IndexOf("=");
			// Both a column name and a value are required, so "=x", "col=" and text without '='
			// are all false.
			if(equalIndex == -1 || equalIndex == 0 || equalIndex == statement.Length - 1)
				return false;;

			string column = statement.Substring(0, equalIndex);
			string value  = statement.Substring(equalIndex + 1);

			if(!data.ColumnExists(column))
				return false;

			Type colType = data.ColumnDataType(column);
			try
			{
				if(colType == Type.GetType("System.Int32"))
				{
					int DatarowVal = Convert.ToInt32(data.GetDataValue(column));					
					int ivalue  = Convert.ToInt32(value);

					if(DatarowVal == ivalue)
						return true;
				}
				else if(colType == Type.GetType("System.Double"))
				{
					double DatarowVal = Convert.ToDouble(data.GetDataValue(column));					
					double ivalue  = Convert.ToDouble(value);

					if(DatarowVal == ivalue)
						return true;
				}
				else
				{
					// Other column types are compared as plain text, so the match is
					// case-sensitive and exact.
					string valueStr = data.GetDataValue(column).ToString();
					if(valueStr == value)
						return true;
				}
			}
			catch(Exception)
			{
			//	a failed conversion makes the statement false
			}

			return false;
		}

		private static int replaceLink(string columnStr, string replacecolStr, int endIndex, ref string result, IDataItemProvider data, List<TextFormat> formatting, Dictionary<string, LinkStringModel> links, int limit)
		{
			// Without a link table the tag is left as written.
			if (links == null)
				return result.IndexOf("{", endIndex);

			string linkKey = columnStr.Substring(4);	//"~lnk"

			LinkStringModel model ;
			if (!links.TryGetValue(linkKey, out model))
				return result.IndexOf("{", endIndex);

			TextFormat tf = null;

			if (formatting != null)
			{
				// The span is added before the label is filled, so it comes before any spans of
				// the label's own tags.
				tf = new TextFormat();
				formatting.Add(tf);
			}

			string replacestring = "";

			if (tf != null)
				replacestring = ReplaceColumnText(model.LabelText, data, tf.Children, null, limit);
			else
				replacestring = ReplaceColumnText(model.LabelText, data, null, null, limit);

			string table_tool = ReplaceColumnText(model.TooltipText, data, null, null);
			string table_call = ReplaceColumnText(model.CallbackText, data, null, null);

			if(tf != null)
			{
				tf.FormatType = TextFormat.Type.LinkString;
				tf.StartChar = result.IndexOf(replacecolStr);
				// The label's child spans are relative to the label, not to the whole result
				// string.
				endIndex = tf.StartChar + replacestring.Length;
				tf.EndChar = endIndex;
				tf.Tooltip = table_tool;
				tf.Callback = table_call;
				tf.LinkModel = model;
			}
			else
			{
				endIndex = result.IndexOf(replacecolStr) + replacestring.Length;
			}
			result = result.Replace(replacecolStr, replacestring);
			// The scan goes on after the inserted label, so tags inside the label text are not
			// expanded a second time.
			return result.IndexOf("{", endIndex);
		}

		// returns the value from the data provider for a defined column
		// which is used by ReplaceColumnAt to replace column names
		// returns false if a value could not be found
		// returns true if value was found and writes new string to replacement
		//
		// note: doubles are formatted with the ~d specifier when one is given,
		// otherwise they are abbreviated with k, m and b.

		private static bool getTableValue(string column, IDataItemProvider row, out string replacement, bool hasddkk, int ddkk, out TextFormat.Changes changeType)
		{
			replacement = "";

			// A missing value leaves the tag in place instead of writing an empty string.
			if(row.GetDataValue(column) == null)
			{
				changeType = TextFormat.Changes.NoVal;
				return false;
			}

			if(row.ColumnDataType(column) == Type.GetType("System.Double"))
			{
				double val = Convert.ToDouble(row.GetDataValue(column));

				if(val > 0)
					changeType = TextFormat.Changes.Positive;
				else if(val < 0)
					changeType = TextFormat.Changes.Negative;
				else
					changeType = TextFormat.Changes.Unchanged;

				if(hasddkk)
					replacement = formatFloat(val, ddkk, hasddkk);
				else
					replacement =  FormatNumber(val, true);
			}
			else if(row.ColumnDataType(column) == Type.GetType("System.Int32"))
			{
				int valInt = Convert.ToInt32(row.GetDataValue(column));

				if (valInt > 0)
					changeType = TextFormat.Changes.Positive;
				else if (valInt < 0)
					changeType = TextFormat.Changes.Negative;
				else
					changeType = TextFormat.Changes.Unchanged;

				// Integers ignore any ~d specifier and are never abbreviated.
				replacement = valInt.ToString();
			}
			else
			{
				replacement = row.GetDataValue(column).ToString();

				// Replace any \n with actual new lines.
				replacement = replacement.Replace("\\n", "\n");

				changeType = TextFormat.Changes.NoVal;
			}

			return true;
		}

		private static void getPieces(string item, out string column, out bool hasddkk, out int ddkk, out bool hasColor)
		{
			column = item;
			int pos = 0, length = 0;

			hasColor = getHasColour(item, out pos, out length);
			hasddkk = getDDKKFromString(item, out ddkk, out pos, out length);
			if (hasColor || hasddkk)
			{
				pos = item.IndexOf("~");
				// The column name is everything before the first '~'; for "px~c~d2" it is "px".
				if (pos > 0)
					column = item.Substring(0, pos);
			}
		}

		private static bool getDDKKFromString(string columnStr, out int ddkk, out int pos, out int length)
		{
			// ddkk = the # ~d specifies
			ddkk = 0;
			// pos = position of first char  (ex. col~c~d23, if has_ddkk, pos == 5)
			pos = 0;
			// length = length of chars 
			length = 0;
			// Any string shorter than 6 characters is treated as having no ~d specifier.
			if (columnStr == null || columnStr.Length < 6)
				return false;

			pos = columnStr.IndexOf("~d");

			if (pos < 0)
				pos = columnStr.IndexOf("~D");

			if (pos < 0)
				return false;

			int nextDash = columnStr.IndexOf("~", pos + 1);
			if (nextDash == -1)
				nextDash = columnStr.Length;

			length = nextDash - pos - 2;
			string test = columnStr.Substring(pos + 2, length);
			length += 2;
			if (!int.TryParse(test, out ddkk))
				return false;

			return true;
		}


		private static bool getHasColour(string columnStr, out int pos, out int length)
		{
			pos = 0;
			length = 0;

			if (columnStr == null || columnStr.Length < 2)
				return false;

			pos = columnStr.IndexOf("~c");
			if (pos < 0)
				pos = columnStr.IndexOf("~C");

			if (pos < 0)
				return false;

			length = 2;
			return true;
		}

		//formatFloat

		//	formats floating point numbers according to the specifier D
		//	1) (D == 0) rounds to a whole number
		//	2) (D >= 100) D holds DD and KK, each at most 8, formatted by formatDDKK
		//	3) (0 < D <= 8) formats with D decimal points
		//	4) (-35 <= D <= -32) formats to 32nds
		//	5) (-66 <= D <= -64) formats to 64ths
		//	6) (-164 <= D <= -102) formats as a fraction with the denominator -D - 100
		//	7) (D == -300) and (D == -301) unimplemented
		//	8) (D == -302) rounds fractions to the nearest 256th
		//	9) (D == -303) 5 decimal points between -1 and 1, otherwise 2
		//	10)(D == -304) 4 decimal points between -1 and 1, otherwise 2
		//	11)(D == -305) formats the number multiplied by 100
		//	12)(-2000 < D < -1000) 
		//		n = (-D - 1000) / 100, m = (-D - 1000) % 100
		//		the number is multiplied by 10^n and its fraction is formatted in m parts
		//	13)(-3000 < D < -2000), 
		//		n = (-D - 2000) / 100, m = (-D - 2000) % 100
		//		formats as a fraction of 1/m if it is one within 10^-n, otherwise with n decimal points
		private static string formatFloat(double data, int D, int LZS)
		{
			bool bUseOldFormat = true;
			string result = "";
			string format = "{0:X8}";

			if (D == 0)
			{
				// Halves round away from zero: 2.5 gives "3" and -2.5 gives "-3".
				result = string.Format("{0:F0}", data >= 0 ? Math.Floor(data + .5) : Math.Ceiling(data - .5));
			}
			else if (D >= 100)
			{
				// For example, D = 402 gives dd = 4 and kk = 2.
				int dd = (D % 10000) / 100;
				int kk = (D % 10000) % 100;

				if (dd > 8 || kk > 8)
				{
					result = "Bad format specifier";
					return result;
				}

				formatDDKK(out result, kk, dd, data);
			}
			else if (0 < D && D < 100)
			{
				if (D > 8)
				{
					result = "Bad format specifier";
					return result;
				}

				setupFormat(out format, D);

				result = string.Format(format, data);

				//find the position of the '.', set it to some value not '0',	
				//	so it doesn't trim too much, and then set it back.	
				int dotIndex = result.IndexOf('.');
				int charIndex = D + dotIndex;

				char c1 = 'z';
				char c2 = result[charIndex];

				char[] re = result.ToCharArray();
				re[charIndex] = c1;
				result = new string(re);

				result.TrimEnd('0');

				re = result.ToCharArray();
				re[charIndex] = c2;
				result = new string(re);
			}
			else if (- 35 <= D && D <= -32 || - 66 <= D && D <= -64)
			{
				string sign = "";
				string integral = "";
				string fraction = "";
				if (data < 0)
				{
					sign = "-";
					data = -data;
				}

				//work out indexing into table for specific number
				int row;
				// -32 to -35 map to rows 0 to 3 (32, 64, 128, 256) and -64 to -66 to rows 4 to 6
				// (64, 128, 256).
				if (D < -35)
					row = Math.Abs(D) - 60;
				else
					row = Math.Abs(D) - 32;

				int integralVal = (int)data;
				double fractionVal = data - integralVal;

				int toMatch = lookupTable[0][row];
				// For example, with 128 parts, 0.3 gives closestVal 38; for 32nds this is
				// numerator 9 with remainder 2.
				int closestVal = (int)Math.Floor(fractionVal * toMatch + 0.5);
				int numerator, denominator;

				if (D < -35)
				{
					numerator = closestVal * 64 / toMatch;
					denominator = closestVal % (toMatch / 64);

					//if it ends up rounding to 64, convert it to an integral value
					if (numerator == 64)
					{
						integralVal++;
						numerator = 0;
					}

				}
				else
				{
					numerator = closestVal * 32 / toMatch;
					denominator = closestVal % (toMatch / 32);

					//if it ends up rounding to 32, convert it to an integral value
					if (numerator == 32)
					{
						integralVal++;
						numerator = 0;
					}

				}

				format = "{0:D}";
				integral = string.Format(format, integralVal);
				result = sign + integral;

				format = "{0:D2}";
				fraction = string.Format(format, numerator);

				int newrow = denominator + 1;
				int denom = lookupTable[newrow][row];
				// The whole number is printed alone only when the 32nds are "00" and no eighth is
				// marked.
				if (fraction != "00" || (0 < denom && denom < 8))
					result = result + "-" + fraction;

				if (bUseOldFormat)
				{
					switch (denom)
					{
						case 0:
							break;
						case 1:
							result += "+";
							break;
						case 2:
							result += " 1/8";
							break;
						case 3:
							result += " 1/4";
							break;
						case 4:
							result += " 3/8";
							break;
						case 5:
							result += " 5/8";
							break;
						case 6:
							result += " 3/4";
							break;
						case 7:
							result += " 7/8";
							break;
						default:
							break;
					}
				}
				else
				{
					byte[] vfType = new byte[2];
					vfType[1] = 0;
					switch (denom)
					{
						case 0:
							break;
						case 1:
							result += "+";
							break;
						case 2:
							vfType[0] = 0x87;
							result += vfType;
							break;
						case 3:
							vfType[0] = 0x8F;
							result += vfType;
							break;
						case 4:
							vfType[0] = 0x97;
							result += vfType;
							break;
						case 5:
							vfType[0] = 0xA7;
							result += vfType;
							break;
						case 6:
							vfType[0] = 0xAF;
							result += vfType;
							break;
						case 7:
							vfType[0] = 0xB7;
							result += vfType;
							break;
						default:
							break;
					}
				}
			}
			else if ( - 164 <= D && D <= -102)
			{
				// For example, D = -132 gives a denominator of 32; results that are not a power of
				// two from 2 to 256 show as a bad specifier.
				int denominator = Math.Abs(D) - 100;
				formatFraction(out result, data, denominator, true, bUseOldFormat);

			}
			else if (D == -300)
			{
				result = "unimplemented:special canadian";
			}
			else if (D == -301)
			{
				result = "unimplemented:special";
			}
			else if (D == -302)		//round fractions to the nearest 256th
			{
				// Values under 1/256 in size are shown as four decimals, since they would round to
				// no fraction.
				if (Math.Abs(data) < .00390625)
					result = string.Format("{0:F4}", data);
				else
					formatFraction(out result, data, 0x100, true, bUseOldFormat);
			}
			else if (D == -303)
			{
				if (data > -1 && data < 1)
					setupFormat(out format, 5);
				else
					setupFormat(out format, 2);

				result = string.Format(format, data);

				// Trailing zeros and then a bare dot are removed, so 0.50000 shows as "0.5" and
				// 3.00 as "3".
				result = result.TrimEnd('0');
				result = result.TrimEnd('.');

				return result;
			}
			else if (D == -304)
			{
				if (data > -1 && data < 1)
					formatDDKK(out result, 4, 4, data);
				else
					formatDDKK(out result, 2, 2, data);
			}
			else if (D == -305)
			{
				// 0.1234 becomes 12.340 and then shows as "12.34".
				formatDDKK(out result, 3, 2, 100 * data);
			}
			else if (-2000 < D && D < -1000)
			{
				int n = (-D) - 1000;
				int m = n % 100;
				n = n / 100;

				int sign = 0;

				if (data < 0)
				{
					sign = -1;
					data = -data;
				}
				else if (data > 0)
				{
					sign = 1;
				}
				// For example, D = -1208 gives n = 2 and m = 8, so 1.2345 is scaled to 123.45.
				double temp = data * (double)Math.Pow(10, n);
				double fraction = temp - (long)temp;
				double integer = (long)temp;
				string sFrac = "";

				// A fraction within half a part of 1 rounds up to the next whole number.
				if (2 * (1 - fraction) * m <= 1)
				{
					integer += 1;
				}
				else
				{
					formatFraction(out sFrac, fraction, m, true, bUseOldFormat);

					//strip off leading zero
					if (sFrac[0] == '0')
						sFrac = sFrac.Substring(1);
				}

				result = string.Format("{0:F" + n + "}{1}",
					sign * integer * Math.Pow(10, -n), sFrac);
			}
			else if (-3000 < D && D < -2000)
			{
				int n = (Math.Abs(D) - 2000) / 100;
				int m = (Math.Abs(D) - 2000) % 100;

				double fraction = data - (int)data;
				double denominator = 1.0f / m;
				// For example, D = -2308 gives n = 3 and m = 8; 2.375 is exactly 3/8 and is shown
				// as a fraction.
				int numerator = (int)(fraction / denominator);
				double tolerance = 1.0 / Math.Pow(10, n);

				bool bUseFractions = false;

				if (Math.Abs(fraction - numerator * denominator) < tolerance)
					bUseFractions = true;

				if (bUseFractions)
				{
					formatFraction(out result, data, m, false, bUseOldFormat);
				}
				else
				{
					formatDDKK(out result, n, 0, data);
				}

			}
			else
			{
				result = "Bad format specifier";
			}

			return result;
		}

		//setup format for floats specifies how many decimal points after
		//the decimal point to use when formating a floating point #
		//example: formatStr = "{0:F##}", the ## will actually be set to 
		//what ever dps are passed in.  If the number of decimal points is 
		//negative it will use "{0:F}" notation.
		private static void setupFormat(out string formatStr, int dps)
		{
			// A negative count falls back to .NET's default of two decimals.
			if (dps < 0)
			{
				formatStr = "{0:F}";
			}
			else if (dps < 10)
			{
				string conv;
				conv = string.Format("{0:D1}", dps);
				formatStr = "{0:F";
				formatStr += conv[0];
				formatStr += "}";
			}
			else
			{
				string conv;
				conv = string.Format("{0:D2}", dps);
				formatStr = "{0:F";
				formatStr += conv[0];
				formatStr += conv[1];
				formatStr += "}";
			}
		}

		private static void formatDDKK(out string str, int dd, int kk, double data)
		{
			string result = "";
			string format = "{0:X8}";

			setupFormat(out format, dd);

			result = string.Format(format, data);

			// When dd is less than kk, a result ending in zeros only after the dot is shortened to
			// the whole number.
			if (dd >= kk)
			{
				//find the position of the '.', set it to some value not '0',	
				//	so it doesn't trim too much, and then set it back.	
				int dotIndex = result.IndexOf('.');
				int charIndex = kk + dotIndex;

				char c1 = 'z';
				char c2 = result[charIndex];

				char[] re = result.ToCharArray();
				re[charIndex] = c1;
				result = new string(re);

				result.TrimEnd('0');

				re = result.ToCharArray();
				re[charIndex] = c2;
				result = new string(re);
			}
			else
			{
				if (result.IndexOf(".00") != -1)
				{
					//trailing zeroes get printed 
					// ex. dollar str = 21. , cents str = 00
					//	thus the trailing zeroes need to be removed
					result = result.TrimEnd('0');
					result = result.TrimEnd('.');
				}
			}

			str = result;
		}

		// 
		// validateDenominator checks to see if the denominator is one of the supported
		//	powers of two from 2 to 256
		private static bool validateDenominator(int d)
		{
			switch (d)
			{
				case 0x02:
				case 0x04:
				case 0x08:
				case 0x10:
				case 0x20:
				case 0x40:
				case 0x80:
				case 0x100:
					return true;
				default:
					return false;
			}
		}

		//formatFraction
		//	formats the number as a fraction of the given denominator
		private static void formatFraction(out string result, double data, int denominator, bool roundIt, bool bUseOldFormat)
		{
			string format = "{0:X8}";

			// When not using R7.23 method, the max value is 64
			if (!bUseOldFormat && denominator > 64)
				denominator = 64;

			//validate the denominator and if it fails spit out error message.
			if (!validateDenominator(denominator))
			{
				result = "Bad format specifier";
				return;
			}

			string numerator = "";
			string temp = "";
			string sign = "";
			if (data < 0)
			{
				sign = "-";
				data = -data;
			}

			int integer = (int)data;
			double fraction = data - integer;
			int numer;

			if (roundIt)
			{
				// Rounding can reach the whole denominator; this is handled below by adding one to
				// the whole part.
				numer = (int)System.Math.Floor(fraction * denominator + 0.5);
			}
			else
			{
				numer = (int)(fraction * denominator);
			}

			format = "{0:D}";

			if (bUseOldFormat)
			{
				//convert stuff like 2/4 to 1/2
				while (numer > 1 && (numer % 2) == 0)
				{
					numer /= 2;
					denominator /= 2;
				}

				temp = string.Format(format, denominator);
				numerator = string.Format(format, numer);

				//if the notation of the fraction looks like X/X,
				//convert that notation to one whole integral number
				//or other wise turn the fraction into two separate strings
				//which describe the fraction notation ex. "1/32"
				if (numerator == temp)
				{
					numerator = "";
					integer++;
				}
				else
				{
					string temp2 = "";
					temp2 = string.Format(format, denominator);
					numerator = numerator + "/" + temp2;
				}
			}
			else
			{
				int tNumerator = denominator, tNumer = numer;

				while (tNumerator != 64)
				{
					tNumerator *= 2;
					tNumer *= 2;
				}

				if (tNumer == 64)
				{
					numerator = "";
					integer++;
				}
				else
				{
					numerator = new string(new char[] { (char)(0x80 + tNumer - 1), '\0'});
				}
			}

			result = string.Format(format, integer);

			// A zero numerator prints only the signed whole number.
			if ((numer == 0) || (numerator.Length == 0))
			{
				result = sign + result;
				return;
			}

			if (bUseOldFormat)
			{
				result = sign + result + " " + numerator;
				return;
			}

			result = sign + result + numerator;
		}

		/// <summary>
		/// Finds a range in values of 1000 e.g. < 1000, < 10000, < 100000, < 1000000 etc.
		/// How to set the ranges: We needed to know which range is a value within
		/// e.g. Range 1 is < 1 000
		/// Range 2 is < 10 000
		/// Range 3 is < 100 000
		/// Range 4 is < 1 000 000
		/// Range 5 is < 100 000 000
		/// Range 6 is < 500 000 000
		/// Range 7 is < 1 000 000 000
		/// Range 8 is everything > 1 000 000 000
		/// </summary>
		private static Ranges FindRange(double val)
		{
			// Callers pass the absolute value, so negative numbers never reach this.
			if (val < 1000)
				return Ranges.UNDER_1_K;

			if (val < 10000)
				return Ranges.UNDER_10_K;

			if (val < 100000)
				return Ranges.UNDER_100_K;

			if (val < 1000000)
				return Ranges.UNDER_1_MLN;

			if (val < 100000000)
				return Ranges.UNDER_100_MLN;

			if (val < 500000000)
				return Ranges.UNDER_500_MLN;

			if (val < 1000000000)
				return Ranges.UNDER_1_BLN;

			return Ranges.OVER_1_BLN;
        }
        #endregion

        /// <summary>
        /// This function is meant to add flexibility to what values are to be considered large enough
        /// to add a K,M,B to it
        /// </summary>
        /// <param name="val">value to be changed eventually</param>
        /// <param name="bUseShortMill">true if we want to use k,m,b, false if we want to use K,MLN,BLN</param>
        /// <param name="formatThreshold">threshold to know whether or not to format this number</param>
        private static string _getValAndSuffix(ref double val, bool bUseShortMill, int formatThreshold)
        {
            string suffix = "";
            // The test is strict, so a value equal to the threshold keeps its full size.
            if (Math.Abs(val) > formatThreshold)
            {
                string kString, mString, bString;
                if (bUseShortMill)
                {
                    kString = "k";
                    mString = "m";
                    bString = "b";
                }
                else
                {
                    kString = "K";
                    mString = "MLN";
                    bString = "BLN";
                }

                Ranges range = FindRange(Math.Abs(val));

                switch (range)
                {
                    // Values under 1000 can only pass a lower threshold, and then they match no
                    // case and get no suffix.
                    case Ranges.UNDER_10_K:
                    case Ranges.UNDER_100_K:
                    case Ranges.UNDER_1_MLN:
                        val = val / 1000;
                        suffix = kString;
                        break;

                    case Ranges.UNDER_100_MLN:
                    case Ranges.UNDER_500_MLN:
                        val = val / 1000000;
                        suffix = mString;
                        break;

                    case Ranges.UNDER_1_BLN:
                    case Ranges.OVER_1_BLN:
                        val = val / 1000000000;
                        suffix = bString;
                        break;
                }
            }
            return suffix;
        }

        private static string _getValAndSuffix(ref double val, bool bUseShortMill)
        {
            // By default only magnitudes over 100000 are abbreviated, so 150000 becomes 150.00k
            // and 100000 is unchanged.
            return _getValAndSuffix(ref val, bUseShortMill, 100000);
        }
    }
}
