using System.IO;
using System.Xml;

namespace Torritix.Obviria.FrameworkCore.Xml
{
    /// <summary>
    /// An XML text reader through which documents are parsed without throwing on malformed XML.
    /// </summary>
    public class TolerantXmlTextReader : XmlTextReader
    {
        public TolerantXmlTextReader(TextReader objInput)
            : base(objInput)
        {
        }

        /// <summary>
        /// Parses the given XML.
        /// </summary>
        /// <param name="strXml">The XML text.</param>
        /// <param name="objDocument">The parsed document, or null when the XML is malformed.</param>
        /// <returns>True when the XML is well formed; otherwise, false.</returns>
        public static bool TryParseXml(string strXml, out XmlDocument objDocument)
        {
            objDocument = new XmlDocument();
            try
            {
                using (var objReader = new TolerantXmlTextReader(new StringReader(strXml)))
                {
                    objDocument.Load(objReader);
                }
                return true;
            }
            catch (XmlException)
            {
                objDocument = null;
                return false;
            }
        }
    }
}
