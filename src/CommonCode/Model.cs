/*
 * Abstract MonoBehaviour base whose subclasses build views and run commands, and which raises
 * Notified only when something subscribes.
 */
using System;
using UnityEngine;

namespace CommonCode {
	public abstract class Model : MonoBehaviour {
		public event Action<object[]> Notified;

		protected void Notify(params object[] args) {
			if (Notified == null) {
				return;
			}

			Notified(args);
		}

		public abstract object CreateView();

		public abstract object Execute(params object[] args);
	}
}
