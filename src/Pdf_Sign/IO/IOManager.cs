/*
 * Reads and writes the configuration as XML in a Pdf_Sign folder under the user's application
 * data. The time-stamp password is passed to PasswordRepository and kept out of the XML. Saving
 * creates the folder before anything is written, and the password file needs that folder too.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Pdf_Sign.IO
{
    public static class IOManager
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationStruct));

        /// <summary>
        /// Internal so PasswordRepository can put its password files in the same folder.
        /// </summary>
        internal static string Slozka
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pdf_Sign"); }
        }

        private static string KonfiguraceSoubor
        {
            get { return Path.Combine(Slozka, "Konfigurace.xml"); }
        }

        public static bool ExistKonfiguration()
        {
            return File.Exists(KonfiguraceSoubor);
        }

        public static ConfigurationStruct LoadKonfiguration()
        {
            // Throws if the file is missing, so check ExistKonfiguration first. The password field
            // comes back null because it is not serialized.
            using (var stream = File.OpenRead(KonfiguraceSoubor))
                return (ConfigurationStruct)serializer.Deserialize(stream);
        }

        public static void SaveKonfiguration(ConfigurationStruct config)
        {
            Directory.CreateDirectory(Slozka);
            using (var stream = File.Create(KonfiguraceSoubor))
                serializer.Serialize(stream, config);

            if (config.IsPasswordSpecified())
                PasswordRepository.Save(config.UsernameCasoveRazitko, config.PasswordCasoveRazitko);
        }
    }
}
