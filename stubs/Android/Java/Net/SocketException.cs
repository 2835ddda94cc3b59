// Stand-in of the library Java.Net: SocketException (a Java socket error the app tests for).
namespace Java.Net
{
    public class SocketException : Java.Lang.Exception
    {
        public SocketException()
        {
        }

        public SocketException(string message) : base(message)
        {
        }
    }
}
