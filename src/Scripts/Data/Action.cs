/*
 * The base replay action: its type field records the runtime subclass's full name, and the default
 * doAction does nothing and reports success.
 */
using UnityEngine;

namespace RiftAnalytics {
	[System.Serializable]
	public class Action {
		public string m_sType;

		[SerializeField]
		protected float m_fDelay = 0.5f;

		public Action() {
			this.m_sType = this.GetType().FullName;
		}

		public virtual bool doAction() {
			return true;
		}

		public float Delay => this.m_fDelay;

		public string Type => this.m_sType;
	}
}
