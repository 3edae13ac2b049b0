/*
 * Links a UI object to its CursorTarget so gamepad input can drive it like mouse input. Awake, or
 * the first getCursorTarget call, looks up the target and an optional SliderPlus. On each update
 * with an enabled target, the button marks itself as the current cursor target. Unless clicking is
 * disabled, it also moves the slider with UILeft or UIRight and calls clicked on the accept
 * button.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour
{
    [System.NonSerialized]
    private CursorTarget m_oCursorTarget;
    [System.NonSerialized]
    private SliderPlus m_oSlider;

    private bool m_bInitialized;
    public bool m_bSelectThisButtonFirst;
    [SerializeField]
    private bool m_bCannotBeClicked;

    void Awake()
    {
        this.m_oCursorTarget = null;

        this.initialize();
    }

    public void initialize()
    {
        if (this.m_oCursorTarget == null)
        {
            this.m_oCursorTarget = this.GetComponent<CursorTarget>();
            if (this.m_oCursorTarget == null)
            {
                this.m_oCursorTarget = this.GetComponentInChildren<CursorTarget>();
            }
        }

        if (this.m_oSlider == null)
        {
            this.m_oSlider = this.GetComponent<SliderPlus>();
        }

        this.m_bInitialized = true;
    }

    public void update()
    {
        if (this.m_oCursorTarget.isEnabled())
        {
            CursorManager.TargetCurrent = this.m_oCursorTarget;

            if (!this.m_bCannotBeClicked)
            {
                if (this.m_oSlider != null)
                {
                    if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRight"))
                    {
                        // Each press moves the slider by one unit, e.g. from 4 to 5; if both
                        // directions go down together, UIRight is applied.
                        this.m_oSlider.slider.value += 1.0f;
                    }
                    else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UILeft"))
                    {
                        this.m_oSlider.slider.value -= 1.0f;
                    }
                }

                if (GameUtils.acceptButton(false))
                {
                    this.clicked();
                }
            }
        }
    }

    public void clicked()
    {
        this.m_oCursorTarget.onMouseClick();
        // Recorded so other code can see what was clicked; MenuManager clears it at the start of
        // each gamepad frame.
        CursorManager.TargetClicked = this.m_oCursorTarget;
    }

    public CursorTarget getCursorTarget()
    {
        if (this.m_bInitialized == false)
        {
            this.initialize();
        }

        return this.m_oCursorTarget;
    }
}
