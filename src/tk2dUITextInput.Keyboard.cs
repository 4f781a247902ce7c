/*
 * Keeps the component's text in step with the touch-screen keyboard. Each MoveNext polls once and
 * yields null while the keyboard is open. When the keyboard closes, it copies any final edit and
 * ends editing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class tk2dUITextInput : MonoBehaviour 
{
	#region Methods
	/// <summary>
	/// Poll and wait for text entry
	/// </summary>
	private sealed class ActivationCoroutine : IEnumerator<object>, IEnumerator, IDisposable
	{
		/// <summary>
		/// Only 0 and 1 run a poll; any other value returns false. MoveNext sets -1 first, so the
		/// sequence stays finished unless a poll yields again.
		/// </summary>
		private int state;
		private object current;
		public tk2dUITextInput Owner;

		public ActivationCoroutine(int a)
		{
			state = a;
		}

		bool IEnumerator.MoveNext()
		{
			tk2dUITextInput owner = Owner;
			switch (state)
			{
				case 0:
					state = -1;
					break;
				case 1:
					state = -1;
					break;
				default:
					return false;
			}

			// A keyboard whose status is Done counts as closed even if it is still active.
			if (owner.Keyboard != null && owner.Keyboard.status != TouchScreenKeyboard.Status.Done && owner.Keyboard.active)
			{
				if (owner.CurrentText != owner.Keyboard.text) 
				{
					owner.SetText(owner.Keyboard.text);
					owner.InvokeChangeHandlers();
				}
				current = null;
				state = 1;
				return true;
			}

			// This catches text typed just before the keyboard closed.
			if (owner.Keyboard != null && owner.CurrentText != owner.Keyboard.text) 
			{
				owner.SetText(owner.Keyboard.text);
				owner.InvokeChangeHandlers();
			}
			if (owner.isFocused)
			{
				owner.EndEditing();
			}
			return false;
		}

		object IEnumerator<object>.Current
		{
			get { return current; }
		}

		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			get { return current; }
		}

		void IDisposable.Dispose()
		{
		}
	}
	#endregion
}
