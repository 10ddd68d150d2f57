/*
 * Lowercase keys for a link string item, used both as XML attribute or child-element names and as
 * property keys. LinkStringsConfig matches them exactly, and linkstringid supplies the item's id.
 */
using System.Windows;

namespace Common.configuration
{
    public sealed class LinkStringsConfigProperties
    {
        public const string linkStringId = "linkstringid";
        public const string linkText = "linktext";
        public const string linkCallback = "linkcallback";
        public const string linkTooltip = "linktooltip";
        public const string linkBlink = "linkblink";
        public const string linkBlinkDurationOn = "linkblinkdurationon";
        public const string linkBlinkDurationOff = "linkblinkdurationoff";
		public const string linkHorizontalAlignment = "linkhorizontalalignment";
        
    }
}
