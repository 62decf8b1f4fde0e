using System;
using System.Security.Cryptography;
using System.Text;

// Decrypts what FichaFicha.Kisakisa made; "" for null or for text that does not decrypt.
public static class BulaBula
{
    public static string FichuaFichua(string imefichuliwa) {
        try {
            byte[] yote = Convert.FromBase64String(imefichuliwa);
            using (Aes aes = Aes.Create()) {
                aes.Key = FichaFicha.Ufunguo;
                return Encoding.UTF8.GetString(aes.DecryptCbc(yote.AsSpan(16), yote.AsSpan(0, 16)));
            }
        }
        catch (Exception) {
            return "";
        }
    }
}
