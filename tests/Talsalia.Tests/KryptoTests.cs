/*
 * Round-trips a login-style reply through Krypto's AES helpers and checks that broken input
 * throws.
 */
using System;
using Talsalia;
using Xunit;

public class KryptoTests
{
    [Fact]
    public void ReplyEncryptedAsTheBackEndDoesDecryptsAndDamagedOneThrows()
    {
        // The "|"-separated reply ends in æøå, so the round trip covers non-ASCII text.
        string svar = "LOGIN_OK|0|0|47|SKIP_AUTHENTICATION|12|0|Ola|-|-|0|NO|NO|-|10|True|False|0|True æøå";
        string kryptert = Krypto.AES_encrypt(svar);

        // The ciphertext uses only letters, digits, "-" and "_", with no "+", "/" or "=".
        Assert.Matches("^[A-Za-z0-9_-]+$", kryptert);
        Assert.Equal(svar, Krypto.AES_decrypt(kryptert));
        // Both a cut-short ciphertext and an HTML error page must throw rather than return text.
        Assert.ThrowsAny<Exception>(() => Krypto.AES_decrypt(kryptert.Substring(0, kryptert.Length - 3)));
        Assert.ThrowsAny<Exception>(() => Krypto.AES_decrypt("<html>502 Bad Gateway</html>"));
    }
}
