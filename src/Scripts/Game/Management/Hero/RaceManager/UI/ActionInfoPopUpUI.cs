/*
 * Tooltip panel for combat actions. Callers fill it piece by piece through the setters, each of
 * which turns on only the parts it writes. resetInfo, run in Awake, blanks the texts and hides the
 * optional parts. setDescription appends by default, so text builds up until resetInfo or a
 * non-appending call. Which separator shows depends on whether the title row is active when a
 * description is set, so setTitle belongs before setDescription. The unavailable-skill sub-panel
 * is itself an ActionInfoPopUpUI, driven through its own setTitle and setIcon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ActionInfoPopUpUI : MonoBehaviour
{
    //-------------------------------------------------------------
    // Variables
    //-------------------------------------------------------------    
    [SerializeField] private GameObject m_oTitleParent; // Usaremos esto no seteandole el padre -> para ahorrarnos un layout
    [SerializeField] private Image       m_oDecoSeparator;

    public  TextMeshProUGUI m_oTitle;               // El titulo se esta tomando su padre y si esta activo on
    [SerializeField] private TextMeshProUGUI m_oSubTitle;                  // El titulo se esta tomando su padre y si esta activo on
    [SerializeField] private TextMeshProUGUI m_oDescription;     

    [SerializeField] private GameObject m_oDescriptionSeparator;     

    [SerializeField] private GameObject m_oIconParent;      // Usaremos esto no seteandole el padre -> para ahorrarnos un layout  
    [SerializeField] private Image      m_oIcon;

    public TextMeshProUGUI m_oTurn;                     // Siempre lo llamaremos mas tarde desde cargamanosUI
    public TextMeshProUGUI m_oClass;                    // El titulo se esta tomando su padre y si esta activo on
    [SerializeField] private Transform m_oRichTextContainer; 

    [SerializeField] private GameObject     m_oComparisonPopUp;
    [SerializeField] private Transform      m_oItemComparisonContainer;

    /// <summary>
    /// Nested popup shown by setSkillUnavailable to carry the unavailability reason.
    /// </summary>
    [SerializeField] private ActionInfoPopUpUI m_oUnavailableSkillInfo;        

    [SerializeField] private Animator m_oAnimator;

	//-------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------
	public Transform RichContainer
    {
        get
        {
            // Reading this property shows the container's parent, so merely accessing it makes the
            // rich text area visible.
            m_oRichTextContainer.parent.gameObject.SetActive(true);
            return m_oRichTextContainer;
        }
    }

    public Transform ItemCompareContainer {
        get {
            // Reading this property likewise shows the comparison popup.
            m_oComparisonPopUp.gameObject.SetActive(true);
            return m_oItemComparisonContainer;
        }
    }

    //-------------------------------------------------------------
    // Methods
    //------------------------------------------------------------- 
    private void Awake() {
        // Starts hidden and empty; m_oTitle and m_oDescription must be assigned, since resetInfo
        // writes them without checks.
        this.resetInfo();
    }

    public void setIcon(string _sKeyword) {
        // Every setIcon overload does nothing without an icon Image; setting a sprite also shows
        // the icon parent.
        if (m_oIcon == null)
            return;

        this.m_oIconParent.SetActive(true);
        // The keyword is resolved to a sprite by CombatUI.
        this.m_oIcon.sprite = SceneSingleton<CombatUI>.Instance.getKeywordSprite(_sKeyword);
    }

    public void setIcon(Sprite _oSprite) {
        if (m_oIcon == null)
            return;

        this.m_oIconParent.SetActive(true);
        this.m_oIcon.sprite = _oSprite;
    }

    public void setIcon(bool _oActive) {
        if (m_oIcon == null)
            return;

        // Only toggles visibility, keeping whatever sprite is already set.
        this.m_oIconParent.SetActive(_oActive);
    }

    public void setTitle(string _s) {
        // Setting a title always hides the subtitle, so setSubTitle must come after setTitle to
        // show both.
        this.m_oTitleParent.SetActive(true);

        if(this.m_oSubTitle != null) {
            this.m_oSubTitle.gameObject.SetActive(false);
        }

        this.m_oTitle.text = _s.minusSignCrashFix();
        this.m_oTitle.gameObject.SetActive(true);        
    }

    public void setTitleColor(Color _oC) {
        // The decorative separator, when present, takes the same color as the title.
        this.m_oTitle.color = _oC;

        if (m_oDecoSeparator != null) {
            this.m_oDecoSeparator.color = _oC;
        }
    }

    public void setFillAnimation() {
    }

    public void setColor(bool _bPositive) {
        // Overrides any earlier setTitleColor with CombatUI's positive or negative color; the
        // separator keeps its color.
        if (_bPositive) {
            this.m_oTitle.color = SceneSingleton<CombatUI>.Instance.m_oPositiveColor;
        }
        else {
            this.m_oTitle.color = SceneSingleton<CombatUI>.Instance.m_oNegativeColor;
        }
    }

    public void setSubTitle(string _s) {
        this.m_oSubTitle.gameObject.SetActive(true);
        this.m_oSubTitle.text = _s.minusSignCrashFix();
    }

    public void setDescription(string _s, bool _bAppend = true) {
        // Input that Utils.isNullOrEmpty rejects changes nothing, even with _bAppend false, so
        // this can't clear the text. Example: setDescription("A") then setDescription("B") shows
        // "AB"; setDescription("B", false) then shows "B".
        if (!Utils.isNullOrEmpty(_s)) {
            this.m_oDescription.gameObject.SetActive(true);

            if (_bAppend) {
                this.m_oDescription.text += _s.minusSignCrashFix();
            }
            else {
                this.m_oDescription.text = _s.minusSignCrashFix();
            }

            if(m_oDecoSeparator != null) {
                // With the title row active, the decorative separator shows; otherwise the
                // description separator shows. The check uses activeSelf at the moment of the
                // call.
                m_oDecoSeparator.gameObject.SetActive(m_oTitleParent.gameObject.activeSelf);
            }

            if(m_oDescriptionSeparator != null) {
                m_oDescriptionSeparator.gameObject.SetActive(!m_oTitleParent.gameObject.activeSelf);
            }            
        }
    }

    public void setClass(string _s) {
        this.m_oClass.gameObject.SetActive(true);
        // Wraps the text in parentheses: "Mage" becomes "(Mage)".
        this.m_oClass.text = "(" + _s + ")";
    }   

    public void setSkillUnavailable(string _s)
    {
        m_oUnavailableSkillInfo.gameObject.SetActive(true);
        // On the nested popup, setTitle hides its subtitle and shows its title row, and
        // setIcon(true) shows its icon parent if it has an icon Image.
        m_oUnavailableSkillInfo.setTitle(_s.minusSignCrashFix());
        m_oUnavailableSkillInfo.setIcon(true);
    }
    
    public void playClassAvailableEvents(bool _bIsAvailable)
    {
    }

    /// <summary>
    /// Reinicio la informacion de la carta.
    /// </summary>
    public void resetInfo()  {
        // Reiniciador con todo null.

        if (m_oTurn != null) {
            // The turn text is cleared, but its object's visibility is left as it is.
            this.m_oTurn.text = "";
        }
        
        this.m_oTitle.text = "";
        // Clearing here is what ends text built up by appending descriptions.
        this.m_oDescription.text = "";        

        if (m_oIcon != null) {
            // Hidden only when an icon Image exists, matching the guard in setIcon.
            this.m_oIconParent.SetActive(false);
        }

        if (m_oTitleParent != null) {
            this.m_oTitleParent.SetActive(false);
        }

        if (m_oSubTitle != null) {
            this.m_oSubTitle.gameObject.SetActive(false);
        }        

        if (m_oClass != null) {
            this.m_oClass.gameObject.SetActive(false);
        }

        if (m_oRichTextContainer != null) {
            // Hides the same parent that the RichContainer property shows.
            this.m_oRichTextContainer.parent.gameObject.SetActive(false);
        }
        
        if (this.m_oDescription != null) {
            this.m_oDescription.gameObject.SetActive(false);
        }

        if (this.m_oUnavailableSkillInfo != null)
            this.m_oUnavailableSkillInfo.gameObject.SetActive(false);

        if (this.m_oComparisonPopUp != null)
        {
            this.m_oComparisonPopUp.SetActive(false);
        }

        if(m_oDecoSeparator != null) {
            m_oDecoSeparator.gameObject.SetActive(false);
        }

        if(m_oDescriptionSeparator != null) {
            m_oDescriptionSeparator.gameObject.SetActive(false);
        }
    }    
}
