/*
 * Shows one party character's visual entity as a child of this UI object and replaces any previous
 * one. createVisualEntity clears first, then instantiates the entity at the local origin with
 * identity rotation and initializes its visuals. The entity's element UI is then hidden or
 * switched to render-texture mode.
 */
using UnityEngine;

public class CharacterInUI : MonoBehaviour
{
    private GameEntity m_oEntity;
    private PartyCharacterData m_oCharacter;

    public GameEntity Entity => m_oEntity;
    public PartyCharacterData Character => m_oCharacter;

    public GameEntity createVisualEntity(PartyCharacterData _oCharacter, bool _bHideEntityUI = false)
    {
        clear();
        m_oCharacter = _oCharacter;
        // A null character still clears, so passing null empties the slot.
        if (_oCharacter == null)
            return null;
        m_oEntity = _oCharacter.instantiateEntity(transform);
        m_oEntity.transform.localPosition = Vector3.zero;
        m_oEntity.transform.localRotation = Quaternion.identity;
        m_oEntity.initializeVisualCharacter(_oCharacter, false, _oCharacter.m_bIsFromInitialParty, false);
        if (m_oEntity.m_oElementUI != null)
        {
            if (_bHideEntityUI)
                m_oEntity.m_oElementUI.gameObject.SetActive(false);
            else
                m_oEntity.m_oElementUI.setToRenderTexture();
        }
        return m_oEntity;
    }

    public void clear()
    {
        if (m_oEntity != null)
            Destroy(m_oEntity.gameObject);
        m_oEntity = null;
        m_oCharacter = null;
    }
}
