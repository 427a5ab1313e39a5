// Stand-in for UniTask (Cysharp.Threading.Tasks): the project only imports the namespace, so it holds no members.
namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
    }
}
