// Stand-in for the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone = true;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_IsDone ? 1f : 0f; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; }
	}

	// A running coroutine: the driver resumes it when what it waits for is there.
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Phase
		{
			Fixed,
			Update,
			EndOfFrame
		}

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal object m_Current;
		internal double m_ResumeAt;
		internal int m_LastFrame;
		internal bool m_Finished;
		internal Coroutine m_Waiter;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
		}

		internal bool IsReady(Phase phase)
		{
			object y = m_Current;
			if (y is WaitForEndOfFrame)
			{
				return phase == Phase.EndOfFrame;
			}
			if (y is WaitForFixedUpdate)
			{
				return phase == Phase.Fixed;
			}
			if (phase != Phase.Update || Time.frameCount <= m_LastFrame)
			{
				return false;
			}
			if (y is WaitForSeconds)
			{
				return Time.s_Time >= m_ResumeAt;
			}
			if (y is Coroutine)
			{
				return ((Coroutine)y).m_Finished;
			}
			if (y is AsyncOperation)
			{
				return ((AsyncOperation)y).isDone;
			}
			if (y is WWW)
			{
				return ((WWW)y).isDone;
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
			if (y is IEnumerator)
			{
				y = m_Owner.StartCoroutine((IEnumerator)y);
			}
			if (y is WaitForSeconds)
			{
				m_ResumeAt = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
			}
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
