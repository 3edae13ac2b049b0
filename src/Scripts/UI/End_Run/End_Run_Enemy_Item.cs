/*
 * Shows one entity's icon on the end-run screen: init copies the icon, stores the entity and hides
 * the object until appear shows it and plays its events.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndRunEnemyItem : MonoBehaviour {
	[SerializeField]
	private Image m_oImage;

	[SerializeField]
	private GameEntity m_oEntity;

	[SerializeField]
	private GameObject m_oOnAppear;

	public void init(GameEntity _oEntity) {
		m_oImage.sprite = _oEntity.getIcon();
		m_oEntity = _oEntity;
		gameObject.SetActive(false);
	}

	public void appear() {
		gameObject.SetActive(true);
		HOCUtils.playHOCEvents(m_oOnAppear);
	}

	public GameEntity getEntity() {
		return m_oEntity;
	}
}
