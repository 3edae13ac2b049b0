/*
 * Checks Encryption with a fixed 32-byte key. An encrypted message must differ from its plain
 * UTF-8 bytes and decrypt back to the same text. Decrypting with another key of the same length
 * must give an empty string.
 */
using System.Text;
using Xunit;

public class EncryptionTests
{
    private static readonly byte[] ms_aoKey = Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef");

    [Fact]
    public void encryptedMessageDecryptsBackWithItsKey()
    {
        byte[] l_aoCipher = Encryption.EncryptMessage("{\"event_type\":\"start_run\"}", ms_aoKey);
        Assert.NotEqual(Encoding.UTF8.GetBytes("{\"event_type\":\"start_run\"}"), l_aoCipher);
        Assert.Equal("{\"event_type\":\"start_run\"}", Encryption.decryptMessage(l_aoCipher, ms_aoKey));
    }

    [Fact]
    public void decryptingWithAnotherKeyGivesEmptyText()
    {
        byte[] l_aoCipher = Encryption.EncryptMessage("secret", ms_aoKey);
        Assert.Equal("", Encryption.decryptMessage(l_aoCipher, Encoding.UTF8.GetBytes("fedcba9876543210fedcba9876543210")));
    }
}
