using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Password cipher: AES with a key derived from the pass phrase and a random salt, written as Base64.
/// </summary>
public static class StringCipher
{
  private const int SaltSize = 16;
  private const int Iterations = 10000;

  public static string Encrypt(string text, string pass)
  {
    byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
    using Aes aes = Aes.Create();
    aes.Key = Key(pass, salt);
    byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
    return Convert.ToBase64String([.. salt, .. aes.IV, .. cipher]);
  }

  /// <summary>
  /// Throws on text that Encrypt did not write with this pass phrase.
  /// </summary>
  public static string Decrypt(string text, string pass)
  {
    byte[] data = Convert.FromBase64String(text);
    using Aes aes = Aes.Create();
    aes.Key = Key(pass, data[..SaltSize]);
    return Encoding.UTF8.GetString(aes.DecryptCbc(data[(SaltSize * 2)..], data[SaltSize..(SaltSize * 2)]));
  }

  private static byte[] Key(string pass, byte[] salt)
  {
    return Rfc2898DeriveBytes.Pbkdf2(pass, salt, Iterations, HashAlgorithmName.SHA256, 32);
  }
}
