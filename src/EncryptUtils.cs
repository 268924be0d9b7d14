using System;
using System.Security.Cryptography;
using System.Text;

// AES-CBC with a fixed key; the random IV leads the cipher text, and the whole is stored as Base64 text.
public static class EncryptUtils {
    private static readonly byte[] key = Convert.FromBase64String("k3Vq9ZtX2bLw7PfR1mYc4nHs8dJe6aUo0gKiBvTzQxE=");

    public static byte[] Encrypt(byte[] data) {
        using (Aes aes = Aes.Create()) {
            aes.Key = key;
            byte[] cipher = aes.EncryptCbc(data, aes.IV);
            byte[] all = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(all, 0);
            cipher.CopyTo(all, aes.IV.Length);
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(all));
        }
    }

    public static string Decrypt(string text) {
        byte[] all = Convert.FromBase64String(text);
        using (Aes aes = Aes.Create()) {
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
        }
    }
}
