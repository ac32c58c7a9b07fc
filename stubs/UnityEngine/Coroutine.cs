// Stand-in for the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Everything loads at once: an operation is done when it is returned.
	public class AsyncOperation : YieldInstruction
	{
	}

	// A running coroutine: the driver resumes it when what it waits for is there.
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Phase
		{
			Update,
			EndOfFrame
		}

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal object m_Current;
		internal int m_LastFrame;
		internal bool m_Finished;
		internal Coroutine m_Waiter;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Routine = routine;
		}

		internal bool IsReady(Phase phase)
		{
			object y = m_Current;
			if (y is WaitForEndOfFrame)
			{
				return phase == Phase.EndOfFrame;
			}
			if (phase != Phase.Update || Time.frameCount <= m_LastFrame)
			{
				return false;
			}
			if (y is Coroutine)
			{
				return ((Coroutine)y).m_Finished;
			}
			return true;
		}

		internal void Step()
		{
			m_LastFrame = Time.frameCount;
			bool more;
			try
			{
				more = m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				more = false;
				m_Finished = true;
				Engine.HandleException(e);
			}
			if (!more || m_Finished)
			{
				Finish();
				return;
			}
			object y = m_Routine.Current;
			Coroutine child = y as Coroutine;
			if (child != null && !child.m_Finished)
			{
				child.m_Waiter = this;
			}
			m_Current = y;
		}

		void Finish()
		{
			m_Finished = true;
			m_Current = null;
			Coroutine waiter = m_Waiter;
			m_Waiter = null;
			if (waiter != null && !waiter.m_Finished && waiter.m_Current == this)
			{
				waiter.Step();
			}
		}

		internal void Stop()
		{
			m_Finished = true;
			m_Waiter = null;
		}
	}
}
