/*
 * Minimal contract for a process that announces it has finished, passing itself to its
 * subscribers.
 */
using Cysharp.Threading.Tasks;
using System;

namespace JaltaTec
{
    public interface IProcess
    {
        public event Action<IProcess> E_OnProcessFinished;
    }
}
