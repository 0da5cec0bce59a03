/*
 * Stores the time-stamp password for each username in its own file beside the configuration,
 * encrypted with Windows DPAPI for the current user.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pdf_Sign.IO
{
    public static class PasswordRepository
    {
        public static bool Exist(string username)
        {
            return File.Exists(HesloSoubor(username));
        }

        public static void Save(string username, string password)
        {
            // Only the same Windows user can decrypt the file; no extra entropy is used. Any
            // existing file for that user is overwritten.
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(HesloSoubor(username), data);
        }

        // Soubor s heslem pojmenovaný hexadecimálně podle uživatelského jména, aby šlo o platné jméno souboru.
        private static string HesloSoubor(string username)
        {
            // Example: "jan" gives bytes 6A-61-6E, which become the file 6A616E.heslo.
            var jmeno = BitConverter.ToString(Encoding.UTF8.GetBytes(username)).Replace("-", "");
            return Path.Combine(IOManager.Slozka, jmeno + ".heslo");
        }
    }
}
