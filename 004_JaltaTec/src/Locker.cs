/*
 * Keeps a set of lock flags; it counts as locked while any flag remains set.
 */
using JaltaTec;

public class Locker : ILockable
{
	private Locks m_locks;

	public Locks Locks => m_locks;
	public bool IsLocked => m_locks != Locks.Unlocked;

	public void Lock(Locks locks)
	{
		m_locks |= locks;
	}
	
	public void Unlock(Locks unlocks)
	{
		m_locks &= ~unlocks;
	}
}
