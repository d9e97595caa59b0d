/*
 * Supplies a fixed key and IV, each encoded afresh from an ASCII string on every read.
 */
using System.Text;

internal class EncryptionKey
{
    public static byte[] Key
    {
        get { return Encoding.ASCII.GetBytes("KEY00000"); }
    }
    public static byte[] IV
    {
        get { return Encoding.ASCII.GetBytes("KEY11111"); }
    }
}
