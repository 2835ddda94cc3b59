// Stand-in of the device: Android.OS.Process (the app's process is this .NET process).
namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
    }
}
