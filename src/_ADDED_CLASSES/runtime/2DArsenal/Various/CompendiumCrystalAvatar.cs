/*
 * Shows one crystal body under this object for a given prefab and reuses instances through the
 * shared cache in the scene's CompendiumManager. setup hides the current instance and activates
 * the one for a new prefab, spawning and caching it on first use. OnDisable hides the instance and
 * forgets the prefab, so the next setup shows one again.
 */
using UnityEngine;

public class CompendiumCrystalAvatar : MonoBehaviour {
    [SerializeField]
    private RectTransform m_oRectTransform;
    [SerializeField]
    private Vector3 m_v3Scale;
    [SerializeField]
    private Vector2 m_v2AvatarRectMin;
    [SerializeField]
    private Vector2 m_v2AvatarRectMax;

    private CrystalBody m_oCurrentAvatarPrefab;

    /// <summary>
    /// Cached instance now shown; it stays in the cache when hidden.
    /// </summary>
    private CrystalBody m_oCurrentAvatar;

    public void OnDisable() {
        if (m_oCurrentAvatar != null) {
            m_oCurrentAvatar.gameObject.SetActive(false);
        }
        m_oCurrentAvatar = null;
        m_oCurrentAvatarPrefab = null;
    }

    public void setup(CrystalBody _oAvatarPrefab) {
        // Same prefab means the right instance is already active, so nothing is done.
        if (m_oCurrentAvatarPrefab != _oAvatarPrefab) {
            m_oCurrentAvatarPrefab = _oAvatarPrefab;

            if (m_oCurrentAvatar != null) {
                m_oCurrentAvatar.gameObject.SetActive(false);
            }
            CrystalBodyCacheEntry kCachedAvatarObj = getAvatarCacheEntry(_oAvatarPrefab.gameObject);
            m_oCurrentAvatar = kCachedAvatarObj.m_oBody;
            m_oCurrentAvatar.gameObject.SetActive(true);
        }
    }

    public void clear() {
        // Leaves the instance visible, but the next setup with any prefab runs the switch again.
        m_oCurrentAvatarPrefab = null;
    }

    private CrystalBodyCacheEntry getAvatarCacheEntry(GameObject _oAvatarPrefab) {
        CompendiumCache<GameObject, CrystalBodyCacheEntry> kCache = SceneSingleton<CompendiumManager>.Instance.CrystalBodyCache;
        CrystalBodyCacheEntry oAvatarObj;
        // Cache is keyed by prefab, so each prefab is spawned at most once while its entry stays.
        if (!kCache.tryGet(_oAvatarPrefab, out oAvatarObj)) {
            oAvatarObj = new CrystalBodyCacheEntry(spawnAvatar(_oAvatarPrefab));
            kCache.add(_oAvatarPrefab, oAvatarObj);
        }

        return oAvatarObj;
    }

    protected virtual CrystalBody spawnAvatar(GameObject _oAvatarPrefab) {
        CrystalBody oAvatar = Instantiate(_oAvatarPrefab, transform).GetComponent<CrystalBody>();

        oAvatar.stopAnimation();
        oAvatar.stopParticles();

        updateBounds(oAvatar);

        return oAvatar;
    }

    protected void updateBounds(CrystalBody _oAvatar) {
        _oAvatar.transform.localPosition = Vector3.zero;
        _oAvatar.transform.localScale = m_v3Scale;

        Bounds kBounds;
        Bounds? kBoundsOrNull = _oAvatar.getBounds();
        if (kBoundsOrNull != null) {
            kBounds = kBoundsOrNull.Value;
            // With position (0,0,0) and centre (0,1,0), the offset (0,-1,0) moves the bounds
            // centre onto the old pivot.
            Vector3 v3BoundsOffset = _oAvatar.transform.position - kBounds.center;
            _oAvatar.transform.position += v3BoundsOffset;
        }
    }
}
