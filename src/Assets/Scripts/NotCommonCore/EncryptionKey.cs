using System.Text;

internal class EK
{
    public static byte[] X0
    {
        get { return Encoding.ASCII.GetBytes("KEY00000"); }
    }
    public static byte[] X1
    {
        get { return Encoding.ASCII.GetBytes("KEY11111"); }
    }
}
