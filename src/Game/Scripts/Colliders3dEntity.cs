/*
 * Tracks how a collider mesh was hit and shows that state as a colour and a text label. initialize
 * must run first, because it caches the renderer and the parent GameEntity that getPosition reads.
 * The hit methods only set flags and points, paint turns them into a colour, and resetHitCollider
 * restores white, 1 point and cleared flags.
 */
using UnityEngine;

public class Colliders3dEntity : MonoBehaviour
{
    // ** attributes

    [System.NonSerialized] public GameObject m_oCollidedObjectParent;
    private MeshRenderer m_oMeshRenderer;

    private GameEntity m_oEntity;

    private bool m_bHit;
    private bool m_bLessHit;
    private bool m_bCollindant;
    public float m_fHitPoints;

    [SerializeField] private TMPro.TextMeshPro m_oText;

    // ** methods

    public void initialize()
    {
        m_oMeshRenderer = gameObject.GetComponent<MeshRenderer>();
        // The true argument lets an inactive parent entity be found as well.
        m_oEntity = gameObject.GetComponentInParent<GameEntity>(true);
    }

    public void paint()
    {
        if (m_oMeshRenderer != null)
		{
			if (m_bHit)
			{
				// Points below 1 mark a small hit: cyan when collindant, blue otherwise. From 1
				// up, the colour is yellow or red.
				if (m_fHitPoints < 1)
				{
					if (m_bCollindant)
						m_oMeshRenderer.material.color = Color.cyan;
					else
						m_oMeshRenderer.material.color = Color.blue;
				}
				else
				{
					if (m_bCollindant)
						m_oMeshRenderer.material.color = Color.yellow;
					else	
						m_oMeshRenderer.material.color = Color.red;
				}
			}
			else
			{
				// When not hit, the colour is blue below 1 and green otherwise; m_bLessHit never
				// affects the colour.
				if (m_fHitPoints < 1)
					m_oMeshRenderer.material.color = Color.blue;
				else	
					m_oMeshRenderer.material.color = Color.green;
			}
        }

        m_oText.text = m_fHitPoints.ToString();
    }

    public Vector3 getPosition()
    {
        return transform.position + Utils.toVector3xz(m_oEntity.m_vPreviewPosition);
    }

    public void setHit(bool _bActive)
    {
        m_bHit = _bActive;
    }

    public void hitCollindant(float _fPoints)
    {
        m_bHit = true;
        m_bCollindant = true;
        m_fHitPoints = _fPoints;
    }

    public void hitLessHit(float _fPoints)
    {
        // Leaves m_bHit unchanged, so isHit stays false unless another hit method has run.
        m_bLessHit = true;
        m_fHitPoints = _fPoints;
    }

    public void hitSmall(float _fPoints)
    {
        m_bHit = true;
        m_fHitPoints = _fPoints;
    }

    public bool isHit()
    {
        return m_bHit;
    }

    public bool isLessHit()
    {
        return m_bLessHit;
    }

    public bool isHitSmall()
    {
        // hitSmall(0.5) makes this true, while hitSmall(1) leaves it false.
        return m_bHit && m_fHitPoints < 1;
    }

    public void resetHitCollider()
    {
        if (m_oMeshRenderer != null)
            m_oMeshRenderer.material.color = Color.white;
        m_oCollidedObjectParent = null;
        // Resetting to 1 makes paint show green rather than blue until a new hit arrives.
        m_fHitPoints = 1;
        m_bHit = false;
        m_bCollindant = false;
        m_bLessHit = false;
        m_oText.text = "";
    }
}
