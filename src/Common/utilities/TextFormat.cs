/*
 * Describes one formatted span of text: its start and end characters and its kind (colored run,
 * link or image), with link details and nested Children spans.
 */
using System.Collections.Generic;
using Common.models;

namespace Common.utilities
{
	public class TextFormat
	{
		public enum Changes	{ Positive, Negative, Unchanged, NoVal };
		public enum Type { LinkString, ColoredRun, Image, NoVal }; 

		public int StartChar { get; set; }
		public int EndChar { get; set; }
		public Changes ChangeType { get; set; }
		public Type FormatType { get; set; }
		public string Tooltip { get; set; }
		public string Callback { get; set; }
		public string ImageId { get; set; }
		public LinkStringModel LinkModel { get; set; }
		public List<TextFormat> Children { get; private set; } 

		public TextFormat()
		{
			StartChar = 0;
			EndChar = 0;
			ChangeType = Changes.NoVal;
			FormatType = Type.NoVal;
			Tooltip = null;
			Callback = null;
			ImageId = null;
			Children = new List<TextFormat>();
		}

		/// <summary>
		/// FormatType is not set here, so it keeps the enum default LinkString rather than NoVal.
		/// </summary>
		public TextFormat(int start, int end, Changes change)
		{
			StartChar = start;
			EndChar = end;
			ChangeType = change;
			Tooltip = null;
			Callback = null;
			Children = new List<TextFormat>();
		}
	}
}
