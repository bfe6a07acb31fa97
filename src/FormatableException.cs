using System;
using System.Text;

namespace ZenraTra.General
{
    /// <summary>
    /// Formats exceptions into readable messages
    /// </summary>
    public static class FormatableException
    {
        /// <summary>
        /// The exception's message followed by those of its inner exceptions
        /// </summary>
        /// <param name="ee">The exception</param>
        /// <returns>The messages, separated by a space</returns>
        /// XmlSerializer wraps the real cause in an InvalidOperationException, so the inner message is the useful one
        public static string ExtractMessages(Exception ee)
        {
            StringBuilder sbMsg = new StringBuilder(ee.Message);
            for (Exception eeInner = ee.InnerException; eeInner != null; eeInner = eeInner.InnerException)
                sbMsg.Append(' ').Append(eeInner.Message);
            return sbMsg.ToString();
        }
    }//END: FormatableException
}
