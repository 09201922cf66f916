// Stand-in for the Noah ad-network SDK: connecting, suspending and closing do nothing.
// The game reaches it as Noah.Instance while also importing a namespace Noah, which would hide a
// class named Noah; so Noah is the namespace here and Instance its static class.
namespace Noah
{
    public static class Instance
    {
        public static void SetDebugMode(bool debug)
        {
        }

        public static void Connect(string appId, string secretKey, string actionId)
        {
        }

        public static void Suspend()
        {
        }

        public static void Resume()
        {
        }

        public static void Close()
        {
        }
    }
}

namespace NoahUnity
{
    // Present so that `using NoahUnity;` resolves.
    internal static class NoahUnityNamespace
    {
    }
}
