/*
 * Keeps the scene's menu navigation state: the active menu, a stack of menus to return to, a list
 * of buttons cycled with the triggers, and registered gamepad button actions. selectMenu opens a
 * menu and calls clearMenus(true), which puts the menu being left on the stack. clearMenus(false)
 * closes the current menu and reopens the top of the stack. initialize must run first, or
 * selectMenu does nothing. Each gamepad frame, update ticks the actions, moves between trigger
 * buttons with RT or LT, then updates the current menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : SceneSingleton<MenuManager>
{
    /// <summary>
    /// The button last chosen by trigger cycling, and the starting point when RT or LT moves to a
    /// neighbour.
    /// </summary>
    public MenuButton m_oCurrentMenuButton;
    public List<MenuButton> m_aoMenuButtons = new List<MenuButton>();

    /// <summary>
    /// Filled through addGamepadActionButton and removeGamepadActionButton; these actions are
    /// ticked only while a gamepad is in use, and null entries are skipped.
    /// </summary>
    private List<GamepadButtonAction> m_aoUIGamepadButtonActions = new List<GamepadButtonAction>();
    /// <summary>
    /// Menus to return to, with the most recent at the end; clearMenus(false) reopens and removes
    /// the last one.
    /// </summary>
    public List<Menu> m_aoStackedMenus = new List<Menu>();
    public Menu m_oCurrentMenu;
    /// <summary>
    /// Set in the inspector (defaults 90 and 30) and only handed out by the getters below; this
    /// class never reads them itself.
    /// </summary>
    [SerializeField]
    private float m_fDynamicSelectionAngle = 90;
    [SerializeField]
    private float m_fDynamicSelectionProjectionAngle = 30;

    /// <summary>
    /// Set by selectMenu and cleared by clearMenus; decides whether startMenu resumes the current
    /// menu or starts it again.
    /// </summary>
    private bool m_bMenuStarted;
    /// <summary>
    /// Gate for selectMenu: until initialize sets this, selecting a menu does nothing.
    /// </summary>
    private bool m_bMenuInitialized;

    public void initialize()
    {
        this.m_bMenuInitialized = true;
    }

    public override void update()
    {
        base.update();
        if (RewiredManager.USING_GAMEPAD)
        {
            // Cleared every gamepad frame, so TargetClicked only reflects a click made during this
            // frame, such as one from MenuButton.clicked.
            CursorManager.TargetClicked = null;

            for (int i = 0; i < this.m_aoUIGamepadButtonActions.Count; i++)
            {
                if (this.m_aoUIGamepadButtonActions[i] != null)
                {
                    this.m_aoUIGamepadButtonActions[i].update();
                }
            }

            if (this.m_aoMenuButtons.Count > 0)
            {
                // RT is checked first, so if both triggers go down in one frame only RT moves the
                // selection; selectMenuButton also clicks the new button.
                if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RT"))
                {
                    this.selectMenuButton(GameUtils.getNextItemInList(this.m_aoMenuButtons, this.m_oCurrentMenuButton, false));
                }
                else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LT"))
                {
                    this.selectMenuButton(GameUtils.getNextItemInList(this.m_aoMenuButtons, this.m_oCurrentMenuButton, true));
                }
            }

            if (this.m_oCurrentMenu != null)
            {
                this.m_oCurrentMenu.update();
            }
        }
    }

    public void resetCurrentMenu()
    {
        if (this.m_oCurrentMenu != null)
        {
            this.m_oCurrentMenu.resetCurrentModule();
        }
    }

    /// <summary>
    /// With _bNewMenu true, the menu being left is pushed for a later return, but only if its
    /// object is active in the hierarchy. With false, the top of the stack is reopened with its
    /// previous button selected and then popped.
    /// </summary>
    public void clearMenus(bool _bNewMenu)
    {
        if (this.m_oCurrentMenu != null)
        {
            this.m_oCurrentMenu.resetAllModules();
        }
        this.m_bMenuStarted = false;
        Menu actualMenu = this.m_oCurrentMenu;
        // The field must be cleared before the selectMenu call below, because selectMenu calls
        // clearMenus(true); that call now finds no current menu and pushes nothing back onto the
        // stack.
        this.m_oCurrentMenu = null;

        if (_bNewMenu)
        {
            if (actualMenu && actualMenu.gameObject.activeInHierarchy)
            {
                this.m_aoStackedMenus.Add(actualMenu);
            }
        }
        else
        {
            if (this.m_aoStackedMenus.Count > 0)
            {
                if (this.m_aoStackedMenus[this.m_aoStackedMenus.Count - 1].gameObject.activeInHierarchy)
                    this.selectMenu(this.m_aoStackedMenus[this.m_aoStackedMenus.Count - 1], true);

                // The top entry is popped even when it was inactive and not reopened, or when
                // selectMenu ignored it before initialize.
                Utils.removeLast(this.m_aoStackedMenus);
            }
        }
    }

    public void startMenu()
    {
        if (this.m_oCurrentMenu != null)
        {
            // Already started, so the menu is resumed instead of being set up again through
            // selectMenu.
            if (this.m_bMenuStarted)
            {
                this.m_oCurrentMenu.continueMenu();
            }
            else
            {
                this.selectMenu(this.m_oCurrentMenu);
            }
        }
    }

    public void selectMenu(Menu _oM, bool _bSelectPreviousButton = false)
    {
        if (this.m_bMenuInitialized)
        {
            // Example: with menu A open, selecting B resets A's modules and pushes A if it is
            // active; B then becomes current and is started. A later clearMenus(false) reopens A.
            this.clearMenus(true);
            this.m_bMenuStarted = true;

            this.m_oCurrentMenu = _oM;
            if (this.m_oCurrentMenu != null)
            {
                this.m_oCurrentMenu.startMenu(_bSelectPreviousButton);
            }
        }
    }

    /// <summary>
    /// Returns null when there is no menu, no module stack or an empty stack. Otherwise it returns
    /// the top module, or that module's sub-module when one is set.
    /// </summary>
    public MenuModule getCurrentModule()
    {
        if (this.m_oCurrentMenu == null)
        {
            return null;
        }

        if (this.m_oCurrentMenu.m_oCurrentModulesStacked == null ||
            this.m_oCurrentMenu.m_oCurrentModulesStacked.Count == 0)
        {
            return null;
        }

        MenuModule oModule = this.m_oCurrentMenu.m_oCurrentModulesStacked[this.m_oCurrentMenu.m_oCurrentModulesStacked.Count - 1];
        if (oModule == null)
        {
            return null;
        }

        return oModule.m_oCurrentSubModule != null ? oModule.m_oCurrentSubModule : oModule;
    }

    public MenuButton getCurrentButton()
    {
        if (this.m_oCurrentMenu == null)
        {
            return null;
        }

        if (this.m_oCurrentMenu.m_oCurrentModulesStacked == null ||
            this.m_oCurrentMenu.m_oCurrentModulesStacked.Count == 0)
        {
            return null;
        }

        MenuModule oModule = this.m_oCurrentMenu.m_oCurrentModulesStacked[this.m_oCurrentMenu.m_oCurrentModulesStacked.Count - 1];
        if (oModule == null)
        {
            return null;
        }

        // Follows the same rule as getCurrentModule: the button comes from the active sub-module
        // when there is one, else from the top module.
        return oModule.m_oCurrentSubModule != null ? oModule.m_oCurrentSubModule.m_oCurrentButton : oModule.m_oCurrentButton;
    }

    public bool isInCurrentModule(MenuModule _oModule)
    {
        // True when the given module is the top of the stack or that top module's current
        // sub-module.
        if (this.m_oCurrentMenu != null &&
            this.m_oCurrentMenu.m_oCurrentModulesStacked.Count > 0 &&
            (this.m_oCurrentMenu.m_oCurrentModulesStacked[this.m_oCurrentMenu.m_oCurrentModulesStacked.Count - 1] == _oModule ||
            this.m_oCurrentMenu.m_oCurrentModulesStacked[this.m_oCurrentMenu.m_oCurrentModulesStacked.Count - 1].m_oCurrentSubModule == _oModule))
        {
            return true;
        }

        return false;
    }

    public void lockCurrentModuleInput(bool _bActive)
    {
        if (this.m_oCurrentMenu &&
            this.m_oCurrentMenu.m_oCurrentModulesStacked.Count > 0)
        {
            // Only the top module of the stack is locked or unlocked.
            this.m_oCurrentMenu.m_oCurrentModulesStacked[this.m_oCurrentMenu.m_oCurrentModulesStacked.Count - 1].setLock(_bActive);
        }
    }

    public float getDynamicSelectionAngle()
    {
        return this.m_fDynamicSelectionAngle;
    }
    public float getDynamicSelectionProjectionAngle()
    {
        return this.m_fDynamicSelectionProjectionAngle;
    }

    public void setTriggerButtons(List<MenuButton> _aoMenuButtons)
    {
        // The list is replaced with the given buttons and the first one becomes current, so at
        // least one button must be passed; the new current button is not clicked.
        this.m_aoMenuButtons.Clear();
        this.m_aoMenuButtons.AddRange(_aoMenuButtons);
        this.m_oCurrentMenuButton = this.m_aoMenuButtons[0];
    }

    public void clearMenuButtons()
    {
        this.m_aoMenuButtons.Clear();
    }

    public void selectMenuButton(MenuButton _oM)
    {
        // Choosing a button also activates it: its cursor target gets a click at once.
        this.m_oCurrentMenuButton = _oM;
        this.m_oCurrentMenuButton.clicked();
    }

    public void recalculateCurrentModule()
    {
        // Runs startModule again on the top module with fixed arguments; with no current menu or
        // no stacked module, only a debug message is logged.
        if (this.m_oCurrentMenu != null &&
            this.m_oCurrentMenu.m_oCurrentModulesStacked.Count > 0)
        {
            this.m_oCurrentMenu.m_oCurrentModulesStacked[this.m_oCurrentMenu.m_oCurrentModulesStacked.Count - 1].startModule(false, -1, true);
        }
        else
        {
            Deb.log("dev1 -> dev2 : esto lo puse porque me petaba al cargar un dialogue a medias");
        }
    }

    public void addGamepadActionButton(GamepadButtonAction _o)
    {
        this.m_aoUIGamepadButtonActions.Add(_o);
    }

    public void removeGamepadActionButton(GamepadButtonAction _o)
    {
        this.m_aoUIGamepadButtonActions.Remove(_o);
    }
}
