/*
 * Holds one crystal body and destroys its game object on Dispose, unless Utils reports the body
 * null or destroyed.
 */
using System;

public sealed class CrystalBodyCacheEntry : IDisposable {

	public readonly CrystalBody m_oBody;

	public CrystalBodyCacheEntry(CrystalBody _oBody) {
		m_oBody = _oBody;
	}

    public void Dispose() {
        if (!Utils.isNullOrDestroyed(m_oBody)) {
			Utils.destroy(m_oBody.gameObject, 0, false);
        }
    }
}
