/*
 * A plain mutable value that pairs an API key with a secret key; neither the constructor nor the
 * setters check or change the strings.
 */
namespace RiftAnalytics {
	public struct Version { 
		private string m_sAPIKey;
		private string m_sSecretKey;

		public Version(string _sAPIKey, string _sSecretKey) {
			this.m_sAPIKey = _sAPIKey;
			this.m_sSecretKey = _sSecretKey;
		}

		public string APIKey {
			get => this.m_sAPIKey;
			set => this.m_sAPIKey = value;
		}

		public string SecretKey {
			get => this.m_sSecretKey;
			set => this.m_sSecretKey = value;
		}

	}
}
