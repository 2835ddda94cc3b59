// Stand-in of the device: Java.IO.File, a path on the phone's storage (under the device's data folder).
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public override string ToString() => AbsolutePath;
    }
}
