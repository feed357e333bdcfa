// Stand-in for UnityEngine.Events: UnityEvent and UnityEvent<T> with runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		// A copy for an Instantiate'd component: listeners on objects of the copied hierarchy point at the copies.
		internal static D Remap<D>(D listener, Func<object, object> remap) where D : Delegate
		{
			object target = remap(listener.Target);
			return ReferenceEquals(target, listener.Target) ? listener : (D)Delegate.CreateDelegate(typeof(D), target, listener.Method);
		}
	}

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> m_Listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }
		public void RemoveAllListeners() { m_Listeners.Clear(); }
		public void Invoke() { foreach (UnityAction a in m_Listeners.ToList()) a(); }
		/// <summary>
		/// Copies every listener, including those added by AddListener. In Unity, Instantiate
		/// carries over only persistent listeners, not those added at run time.
		/// </summary>
		internal void CopyFrom(UnityEvent source, Func<object, object> remap) { m_Listeners = source.m_Listeners.Select(l => Remap(l, remap)).ToList(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }
		public void RemoveAllListeners() { m_Listeners.Clear(); }
		public void Invoke(T0 arg) { foreach (UnityAction<T0> a in m_Listeners.ToList()) a(arg); }
		internal void CopyFrom(UnityEvent<T0> source, Func<object, object> remap) { m_Listeners = source.m_Listeners.Select(l => Remap(l, remap)).ToList(); }
	}
}
