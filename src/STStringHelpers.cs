/*
 * Fits text to a pixel width by measuring each line with a Graphics object and shortening lines
 * that are too wide, ending them with "...". MeasureMultiLineString supplies the size of the whole
 * text, which lets TruncateString return early when nothing needs cutting.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public class STStringHelpers
    {
        public static string TruncateString(string strText, int nWidth, Graphics subDC, Font font)
        {
            StringBuilder result = new StringBuilder();
            SizeF textSize = MeasureMultiLineString(strText, subDC, font);

            // Strictly less: a text exactly nWidth wide is still truncated.
            if (textSize.Width < nWidth)
                return strText;

            int nDotsWidth;
            {
                SizeF dotsSize = subDC.MeasureString("...", font);
                nDotsWidth = (int)dotsSize.Width;
                // When even "..." does not fit, the result is empty.
                if (nDotsWidth > nWidth)
                    return "";
            }

            StringReader reader = new StringReader(strText);
            string strLine;
            while ((strLine = reader.ReadLine()) != null)
            {
                SizeF lineSize = subDC.MeasureString(strLine, font);
                if (lineSize.Width < nWidth)
                {
                    result.AppendLine(strLine);
                    continue;
                }

                // Drops characters from the end until the prefix plus "..." fits; if no prefix
                // fits, the line is left out of the result.
                for (int i = strLine.Length; i != 0; i--)
                    if (subDC.MeasureString(strLine.Substring(0, i) + "...", font).Width < nWidth)
                    {
                        result.AppendLine(strLine.Substring(0, i) + "...");
                        break;
                    }
            }

            // AppendLine adds the line terminator, which is trimmed with both of its characters.
            return result.ToString().Trim('\r', '\n');
        }

        public static SizeF MeasureMultiLineString(string strText, Graphics mDC, Font font)
        {
            StringReader reader = new StringReader(strText);

            string strLine;

            // Height is the sum of the line heights and width is that of the widest line; empty
            // text gives 0 by 0.
            SizeF result = new SizeF(0, 0);

            while ((strLine = reader.ReadLine()) != null)
            {
                SizeF subSize = mDC.MeasureString(strLine, font);

                result.Height += subSize.Height;
                if (result.Width < subSize.Width)
                    result.Width = subSize.Width;
            }

            return result;
        }
    }
}
