/*
 * Shows one status effect as a vertical stack of copies of one icon, with optional duration,
 * stack-count and chance texts. setIcons sets the sprite on every image under the container,
 * switches all child icons off, clones the first child until there are enough, then places and
 * switches on the first _iLevel children. Statuses that ImpassStatus.dontStackIcons marks show
 * their level as a number and draw a single icon. resetTexts switches off only the texts, while
 * resetIcons switches off the whole object.
 */
using UnityEngine;

using System;

using TMPro;
using StateChangeCollapse;
using UnityEngine.UI;

public class EntityStatusIconsUI : MonoBehaviour{
    public TextMeshProUGUI m_oDurationText;
    public TextMeshProUGUI m_oLevelText;
    public TextMeshProUGUI m_oChanceText;
    public TextMeshProUGUI m_oStackNumberText;

    public Transform m_oIconContainer;

    [NonSerialized]
    public eStatus m_eStatusIcon;   // Needed for deactivating during showpreview at CardDropZone

    public void setSprites(Sprite _oSprite) {
        // Inactive images are included so icons hidden now still carry the new sprite when shown
        // later.
        var icons_array = m_oIconContainer.GetComponentsInChildren<UnityEngine.UI.Image>(includeInactive: true);
        for (int i = 0; i < icons_array.Length; i++) {
            icons_array[i].sprite = _oSprite;
        }
    }

    public void setIcons(eStatus _eStatus, int _iDuration, int _iLevel, float _fChance, bool _bPreview) {
        m_eStatusIcon = _eStatus;

        // The sprite is looked up by the enum value's name.
        setSprites(SceneSingleton<CombatUI>.Instance.getKeywordSprite(_eStatus.ToString()));

        // A duration of -1 shows no text.
        string strDurationText = _iDuration == -1 ? "" : _iDuration.ToString();
        
        if(m_oDurationText != null) {
            m_oDurationText.text = strDurationText;
        }

        if(m_oStackNumberText != null) {
            // The level is reduced to 1 only when a stack text exists; without one, every level is
            // drawn as an icon.
            if (ImpassStatus.dontStackIcons(_eStatus)) {
                m_oStackNumberText.text = _iLevel.ToString();
                _iLevel = 1;
            } else {
                m_oStackNumberText.text = "";
            }
        }

        for (int i = 0; i < m_oIconContainer.childCount; i++) {
            m_oIconContainer.GetChild(i).gameObject.setActiveDelayed(false);

        }
        float fYOffset = _bPreview ? SceneSingleton<CombatUI>.Instance.m_fStatusSeparationOnYPreview : SceneSingleton<CombatUI>.Instance.m_fStatusSeparationOnY;
        float fYSeparation = 0;
        // Need to instantiate?
        if (m_oIconContainer.childCount - 1 < _iLevel) {
            for (int i = m_oIconContainer.childCount; i < _iLevel; i++) {
                GameObject oNewIcon = GameObject.Instantiate(m_oIconContainer.GetChild(0).gameObject, m_oIconContainer);
                oNewIcon.transform.SetSiblingIndex(0);
                
                // Add stuff to the new icon
                GameEntity oGameEntity = GetComponentInParent<GameEntity>();
                if (oGameEntity != null) {
                    oGameEntity.m_oVisual?.addGameObject(oNewIcon, true, true, true);
                }
            }
        }

        // Counting down stacks upward: with level 3 and offset 10, child 2 sits at y 0, child 1 at
        // 10, child 0 at 20.
        for (int i = _iLevel-1; i > -1; i--) {
            m_oIconContainer.GetChild(i).setLocalPositionX(0);
            m_oIconContainer.GetChild(i).setLocalPositionY(fYSeparation);
            m_oIconContainer.GetChild(i).gameObject.setActiveDelayed(true);

            fYSeparation += fYOffset;
        }

        if(m_oChanceText != null) {
            // A chance of 0.25 shows "25%"; 1 or more hides the text.
            if (_fChance < 1) {
                m_oChanceText.text = (_fChance * 100f).ToString() + "%";
                m_oChanceText.gameObject.setActiveDelayed(true);
            }else{
                m_oChanceText.gameObject.setActiveDelayed(false);
            }
        }
        gameObject.setActiveDelayed(true);
    }

    public void resetTexts() {
        if (m_oDurationText != null) {
            m_oDurationText.gameObject.setActiveDelayed(false);
        }
        if (m_oStackNumberText != null) {
            m_oStackNumberText.gameObject.setActiveDelayed(false);
        }
        if (m_oLevelText != null) {
            m_oLevelText.gameObject.setActiveDelayed(false);
        }
        if (m_oChanceText != null) {
            m_oChanceText.gameObject.setActiveDelayed(false);
        }
    }

    public void resetIcons() {
        gameObject.setActiveDelayed(false);
    }
}
