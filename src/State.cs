/*
 * Defines the base state that per-object AI states override, and the data passed to them on each
 * call. By default a state finishes on its first Process call and does nothing on exit, render or
 * restore.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa
{
	public class StateInfo
	{
		public Device device = null;
		public Object Obj = null;
		public float Time = 0.0f;
	}
	public class State
	{
		public enum EState { eComplete, eContinue, eContinueAndBlock, eNotBothered }
		public State() {}
		public virtual EState Process(StateInfo Info)
		{ return EState.eComplete; }
		public virtual void Exit(StateInfo Info) {}
		public virtual void Render(StateInfo Info) {}
		public virtual void Restore(Object owner) {}
	}
	public class State_Idle : State
	{
		public State_Idle() : base() {}
	}
}
