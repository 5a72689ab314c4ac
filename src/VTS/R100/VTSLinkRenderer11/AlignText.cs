using System;
using Galsabex.Payments.VTS.R100.POSTypes;

namespace Galsabex.Payments.VTS.R100.VTSLinkRenderer11
{
	/// <summary>
	/// Converts a TextAlignment to and from the text of an &lt;align&gt; element: "left",
	/// "center" and "right". Reading ignores case and also accepts the enum member names.
	/// </summary>
	internal static class AlignText
	{
		/// <summary>
		/// Throws ArgumentException for any other text, which the message readers report as a
		/// format error.
		/// </summary>
		public static TextAlignment GetAlignmentEnum(string text)
		{
			switch (text.Trim().ToLowerInvariant())
			{
				case "left":
				case "alignleft":
					return TextAlignment.AlignLeft;
				case "center":
				case "aligncenter":
					return TextAlignment.AlignCenter;
				case "right":
				case "alignright":
					return TextAlignment.AlignRight;
				default:
					throw new ArgumentException("Unknown alignment '" + text + "'");
			}
		}

		public static string GetAlignmentText(TextAlignment alignment)
		{
			switch (alignment)
			{
				case TextAlignment.AlignLeft:
					return "left";
				case TextAlignment.AlignRight:
					return "right";
				default:
					return "center";
			}
		}
	}
}
