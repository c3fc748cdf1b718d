// Stand-in for the Facebook SDK (Facebook.Unity). The game imports the namespace only, so the class
// is here to make it exist; no member is called.
namespace Facebook.Unity
{
    public static class FB
    {
    }
}
