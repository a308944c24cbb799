// Stand-in for UnityEngine.Events (UnityEngine.dll): runtime listeners kept in m_Calls.m_RuntimeCalls, each an
// InvokableCall holding its listener in a field named Delegate.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class BaseInvokableCall
	{
		public abstract void Invoke(object[] args);
	}
	public class InvokableCall : BaseInvokableCall
	{
		private readonly UnityAction Delegate;
		public InvokableCall(UnityAction action) { Delegate = action; }
		public override void Invoke(object[] args) => Delegate();
	}
	public class InvokableCall<T1> : BaseInvokableCall
	{
		private readonly UnityAction<T1> Delegate;
		public InvokableCall(UnityAction<T1> action) { Delegate = action; }
		/// <summary>
		/// Arguments are cast unchecked here, so a wrong count or type fails with the runtime's
		/// cast or index exception; Unity checks them first and throws ArgumentException.
		/// </summary>
		public override void Invoke(object[] args) => Delegate((T1)args[0]);
	}
	public class InvokableCallList
	{
		public List<BaseInvokableCall> m_RuntimeCalls = new List<BaseInvokableCall>();
	}

	public abstract class UnityEventBase
	{
		public InvokableCallList m_Calls = new InvokableCallList();
		protected void Invoke(object[] args)
		{
			foreach (var call in m_Calls.m_RuntimeCalls.ToArray())
				call.Invoke(args);
		}
	}
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => m_Calls.m_RuntimeCalls.Add(new InvokableCall(call));
		public void Invoke() => Invoke(new object[0]);
	}
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => m_Calls.m_RuntimeCalls.Add(new InvokableCall<T0>(call));
		public void Invoke(T0 arg0) => Invoke(new object[] { arg0 });
	}
}
