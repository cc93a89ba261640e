/*
 * Builds an attributed copy of a string in which every case-insensitive, non-overlapping match of
 * a search term is set in the given font. A null or empty term returns the text unstyled.
 */
using System;
using Foundation;
using AppKit;

using CoreText;


namespace Util
{
    public static class NSStringUtil
    {
        public static NSAttributedString highlightedString(string fromString, string searchTerm, NSFont font)
        {
            var mutableAttributedString = new NSMutableAttributedString(fromString);
            if (string.IsNullOrEmpty(searchTerm))
            {
                return mutableAttributedString;
            }
            var index = 0;
            while (true)
            {
                // The search resumes after each match, so matches never overlap. In "Los Angeles"
                // with the term "an", the only range is (4, 2); in "aaa" with "aa", only (0, 2).
                index = fromString.ToLower().IndexOf(searchTerm.ToLower(), index);
                if (index < 0)
                {
                    break;
                }
                mutableAttributedString.AddAttributes(new CTStringAttributes { Font = new CTFont(font.FontName, font.PointSize) }, new NSRange(index, searchTerm.Length));
                index += searchTerm.Length;
            }
            return mutableAttributedString;
        }    
    }
}
