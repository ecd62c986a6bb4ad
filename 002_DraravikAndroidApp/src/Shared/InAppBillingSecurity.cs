using System;
using System.Security.Cryptography;
using System.Text;

namespace Draravik.AndroidApp.Shared
{
    /// <summary>
    /// Checks that a purchase comes from the store: its data must carry the store's signature,
    /// made with the key that belongs to the app's public key.
    /// </summary>
    public static class InAppBillingSecurity
    {
        /// <summary>
        /// Returns the text as it is given.
        /// </summary>
        public static string TransformString(string text, int key)
        {
            return text;
        }

        /// <summary>
        /// True only when the signature is a valid SHA1withRSA signature of the signed data under
        /// the given base64 X.509 public key; anything that can't be read counts as invalid.
        /// </summary>
        public static bool VerifyPurchase(string base64PublicKey, string signedData, string signature)
        {
            if (string.IsNullOrEmpty(base64PublicKey) || string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature))
                return false;

            try
            {
                using var rsa = RSA.Create();
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(base64PublicKey), out _);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(signedData), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return false;
            }
        }
    }
}
