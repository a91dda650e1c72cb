// Stand-in for the web library's file helper.
namespace DM2WebLib
{
    public static partial class CVFile
    {
        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }
    }
}
