/*
 * Serves localized strings from an XML file loaded once at construction. GetLocalized reads the
 * attribute named after the current language from the element named by the label, and SetLanguage
 * switches that attribute for later lookups.
 */
using System.Xml;

namespace AutorunApp
{
    class DB
    {
        private XmlDocument m_Doc;

        private string m_strLanguage = "English";

        public DB(string strFilename)
        {
            m_Doc = new XmlDocument();
            m_Doc.Load(strFilename);
        }
        ~DB()
        {
        }

        public void SetLanguage(string strLanguage)
        {
            m_strLanguage = strLanguage;
        }

        public string GetLocalized(string strLabel)
        {
            // Returned when no such element or attribute matches.
            string res = "*missing*";
            
            XmlNode node = m_Doc.SelectSingleNode("/Strings/" + strLabel + "/@" + m_strLanguage);
            if (node != null)
            {
                res = node.Value;
            }
            else
            {
                res = "*missing*";
            }

            return res;
        }
    }
}
