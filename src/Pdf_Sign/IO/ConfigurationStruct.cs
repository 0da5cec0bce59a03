/*
 * Holds the settings saved as XML: whether to use a time-stamp server, its URL and username, and
 * whether to use a graphic element and its data.
 */
using System.Xml.Serialization;

namespace Pdf_Sign.IO
{
    public struct ConfigurationStruct
    {
        public bool PouzitCasoveRazitko;
        public string UrlCasovehoRazitka;
        public string UsernameCasoveRazitko;

        // Heslo se do souboru s konfigurací nezapisuje, drží ho PasswordRepository.
        [XmlIgnore]
        public string PasswordCasoveRazitko;

        public bool PouzitgrafickyPrvek;
        public string GrafickyPrvekData;

        public bool IsPasswordSpecified()
        {
            // A null or empty password counts as not specified.
            return !string.IsNullOrEmpty(PasswordCasoveRazitko);
        }
    }
}
