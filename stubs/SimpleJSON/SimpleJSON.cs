// Stand-in for SimpleJSON: the project only imports the namespace, so it holds no members.
namespace SimpleJSON
{
    public static class JSON
    {
    }
}
