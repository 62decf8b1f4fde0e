using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

// Encrypts the strings of the save file: AES with the key below, a fresh IV in front, as Base64.
public static class FichaFicha
{
    internal static readonly byte[] Ufunguo = Encoding.UTF8.GetBytes("sisiaki.kegeos/ufunguo-wa-KEGeoS");

    public static string Kisakisa(string yekulevo) {
        using (Aes aes = Aes.Create()) {
            aes.Key = Ufunguo;
            byte[] fiche = aes.EncryptCbc(Encoding.UTF8.GetBytes(yekulevo), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(fiche).ToArray());
        }
    }
}
