/*
 * Pops up a combat number. On first init it hides itself and its text and icon children, adds
 * itself to CombatManager's m_aoNumbersSpawned list and creates a StopWhenPaused timer. Callers
 * store the texts with setNumbers and then call start, which activates the object. The texts and
 * icons are shown either at once or after a delay that Update polls. OnDestroy takes the object
 * off the list again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NumbersUI : MonoBehaviour
{
    public TMP_Text m_oNumber;
    public TMP_Text m_oWord;
    public GameObject m_oEvents;
    public Timer m_oTimer;
    public SpriteRenderer m_oIcon;
    public Image m_oIconImage;
    public Transform m_oScalator;
    private string m_sNumber;
    private string m_sWord;
    private bool m_bInitialised;

    void Awake()
    {
        init();
    }
    /// <summary>
    /// Guarded by m_bInitialised so it runs once: start can call it before Awake has run on an
    /// inactive object, and the Awake that follows activation then skips it instead of hiding the
    /// object again.
    /// </summary>
    private void init(){
        if(!m_bInitialised){
            m_bInitialised = true;
            GameUtils.setActive(gameObject, false);
            transform.localRotation = Quaternion.identity;
            if (m_oNumber != null)
                m_oNumber.gameObject.SetActive(false);
            if (m_oWord != null)
                m_oWord.gameObject.SetActive(false);
            if (m_oIcon != null)
                m_oIcon.gameObject.SetActive(false);
            if (m_oIconImage != null)
                m_oIconImage.gameObject.SetActive(false);
            StateMachineSingleton<CombatManager>.Instance.m_aoNumbersSpawned.Add(this);

            m_oTimer = new Timer(eType.StopWhenPaused);
        }
    }
    public void start(float _fInitialDelay = 0){
        init();
        GameUtils.setActive(gameObject, true);
        // Only an exact zero shows immediately; any other delay is counted by the timer and shown
        // from Update.
        if (_fInitialDelay == 0)
        {
            showNumbers();
        }
        else
        {
            m_oTimer.start(_fInitialDelay);
        }
    }

    public void setNumbers(string _sNumber, string _sWord = "")
    {
        m_sNumber = _sNumber;
        m_sWord = _sWord;
    }

    void Update()
    {
        // Checking isActive as well keeps a finished timer from showing the numbers again on later
        // frames once it has been deactivated.
        if (m_oTimer.isFinished() && m_oTimer.isActive())
        {
            showNumbers();
            m_oTimer.deactivate();
        }
    }

    public virtual void showNumbers()
    {
        if (m_oWord != null)
        {
            m_oWord.text = m_sWord;
            m_oWord.gameObject.SetActive(true);
        }   

        if (m_oNumber != null)
        {
            m_oNumber.text = m_sNumber;
            m_oNumber.gameObject.SetActive(true);
        }
        if (m_oIcon != null)
        {
            m_oIcon.gameObject.SetActive(true);
        }

        if (m_oIconImage != null)
        {
            m_oIconImage.gameObject.SetActive(true);
        }

        if (m_oEvents != null)
        {
            HOCUtils.playHOCEvents(m_oEvents);
        }

    }

    public void setSprite(Sprite _oSprite)
    {
        if (m_oIconImage != null)
        {
            m_oIconImage.sprite = _oSprite;
        }

        if (m_oIcon != null)
        {
            m_oIcon.sprite = _oSprite;
        }
    }
    public void OnDestroy() {
        // The CombatManager may already be gone when this object is destroyed, so the list is left
        // alone in that case.
        if(StateMachineSingleton<CombatManager>.isNull()){
            return;
        }
        if (StateMachineSingleton<CombatManager>.Instance.m_aoNumbersSpawned.Contains(this))
        {
            StateMachineSingleton<CombatManager>.Instance.m_aoNumbersSpawned.Remove(this);
        }
    }
}
