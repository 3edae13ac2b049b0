/*
 * Runs one menu as a stack of MenuModule objects. Index 0 holds the root module, which startMenu
 * or startOnlyModule chooses. addStackedModule pushes modules on top of it, and
 * resetLastStackedModule pops them off. update passes input only to the top module, and while only
 * the root is stacked, RB and LB switch the root to its right or left neighbour. After enabling,
 * LateUpdate skips one frame and then selects the menu with MenuManager once, unless handling is
 * manual.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Rebuilt by startMenu. It keeps only modules that are not sub-modules and are either active
    /// or flagged m_bSetModuleIfInactive.
    /// </summary>
    public List<MenuModule> m_aoMenusModule = new List<MenuModule>();
    /// <summary>
    /// Index 0 is the root and the last entry is the module receiving input. An empty list means no
    /// module is running.
    /// </summary>
    public List<MenuModule> m_oCurrentModulesStacked;
    public bool m_bManualMenuHandle;
    public bool m_bBlock;

    /// <summary>
    /// Set on each enable so that LateUpdate skips one frame before selecting.
    /// </summary>
    private bool m_bWait;
    /// <summary>
    /// Limits the selectMenu call to once per enable.
    /// </summary>
    private bool m_bSelected;

    void OnEnable()
    {
        this.m_bWait = true;
        this.m_bSelected = false;
    }

    void OnDisable()
    {
        // Returns early when no MenuManager instance exists, so the lines below never dereference
        // it.
        if (SceneSingleton<MenuManager>.isNull()) return;

        // If this is the manager's current menu, its menus are cleared first. In every case this
        // menu is then removed from the stacked list.
        if (SceneSingleton<MenuManager>.Instance.m_oCurrentMenu == this)
        {
            SceneSingleton<MenuManager>.Instance?.clearMenus(false);
        }
        SceneSingleton<MenuManager>.Instance.m_aoStackedMenus.Remove(this);
    }

    void LateUpdate()
    {
        if (!this.m_bManualMenuHandle)
        {
            if (this.m_bWait)
            {
                // The first LateUpdate after enabling only clears the flag.
                this.m_bWait = false;
                return;
            }

            if (!this.m_bSelected)
            {
                this.m_bSelected = true;
                SceneSingleton<MenuManager>.Instance?.selectMenu(this);
            }
        }
    }

    public void update()
    {
        if (this.m_bBlock) return;

        // Switching sides only works while no sub-modules are stacked. A neighbour counts if it is
        // active or flagged m_bSetModuleIfInactive.
        if (this.m_oCurrentModulesStacked.Count == 1)
        {
            if (this.m_oCurrentModulesStacked[0].m_oOnRightModule != null)
            {
                if (this.m_oCurrentModulesStacked[0].m_oOnRightModule.gameObject.activeSelf ||
                    this.m_oCurrentModulesStacked[0].m_oOnRightModule.m_bSetModuleIfInactive)
                {
                    if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RB"))
                    {
                        this.startOnlyModule(this.m_oCurrentModulesStacked[0].m_oOnRightModule);
                    }
                }
            }

            if (this.m_oCurrentModulesStacked[0].m_oOnLeftModule != null)
            {
                if (this.m_oCurrentModulesStacked[0].m_oOnLeftModule.gameObject.activeSelf ||
                    this.m_oCurrentModulesStacked[0].m_oOnLeftModule.m_bSetModuleIfInactive)
                {
                    if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LB"))
                    {
                        // LB passes true for _bFromEnd, so the left neighbour starts from its end.
                        this.startOnlyModule(this.m_oCurrentModulesStacked[0].m_oOnLeftModule, true);
                    }
                }
            }
        }

        // Runs after any RB/LB switch, so a newly started root already gets its update in this
        // same call.
        if (this.m_oCurrentModulesStacked.Count > 0)
        {
            this.m_oCurrentModulesStacked[this.m_oCurrentModulesStacked.Count - 1].update();
        }
    }

    public void resetCurrentModule()
    {
        if (this.m_oCurrentModulesStacked.Count > 0)
            this.m_oCurrentModulesStacked[this.m_oCurrentModulesStacked.Count - 1].resetModule();
    }

    public void resetAllModules()
    {
        if (this.m_oCurrentModulesStacked.Count > 0)
        {
            // Resets every module from the root up to the top, then empties the stack.
            for (int i = 0; i < this.m_oCurrentModulesStacked.Count; i++)
            {
                this.m_oCurrentModulesStacked[i].resetModule();
            }
            this.m_oCurrentModulesStacked.Clear();
        }
    }

    public void resetLastStackedModule()
    {
        if (this.m_oCurrentModulesStacked.Count > 0)
        {
            this.m_oCurrentModulesStacked[this.m_oCurrentModulesStacked.Count - 1].resetModule();

            this.m_oCurrentModulesStacked.RemoveAt(this.m_oCurrentModulesStacked.Count - 1);

            // After the pop, the module now on top restarts with _bFromEnd set to false.
            if (this.m_oCurrentModulesStacked.Count > 0)
                this.m_oCurrentModulesStacked[this.m_oCurrentModulesStacked.Count - 1].startModule(false);
        }
    }

    public void addStackedModule(MenuModule _oM)
    {
        // Needs a non-empty stack, because Count - 1 must be a valid index. The old top is reset
        // but kept, so popping later returns to it.
        this.m_oCurrentModulesStacked[this.m_oCurrentModulesStacked.Count - 1].resetModule();

        this.m_oCurrentModulesStacked.Add(_oM);

        this.m_oCurrentModulesStacked[this.m_oCurrentModulesStacked.Count - 1].startModule(false);
    }

    public void startMenu(bool _bSelectPreviousButton = false)
    {
        this.m_aoMenusModule = this.GetComponentsInChildren<MenuModule>(true).Where(module => !module.m_bIsSubModule  && (module.gameObject.activeSelf || module.m_bSetModuleIfInactive)).ToList();

        bool bModuleSelected = false;
        //search for first module to start:
        for (int i = 0; i < this.m_aoMenusModule.Count && !bModuleSelected; i++)
        {
            // The first module with either flag wins, and bModuleSelected ends the loop. Otherwise
            // index 0 starts, in the order GetComponentsInChildren returns.
            if (this.m_aoMenusModule[i].m_bSetThisModuleFirst || this.m_aoMenusModule[i].m_bForceFocus)
            {
                this.startOnlyModule(this.m_aoMenusModule[i], _bSelectPreviousButton: _bSelectPreviousButton);
                bModuleSelected = true;
            }
        }

        if (!bModuleSelected)
        {
            if (this.m_aoMenusModule.Count > 0)
            {
                this.startOnlyModule(this.m_aoMenusModule[0], _bSelectPreviousButton: _bSelectPreviousButton);
            }
        }
    }

    public void continueMenu()
    {
        if (this.m_oCurrentModulesStacked.Count > 0)
        {
            // Restarts the top module with default arguments and leaves the stack unchanged.
            this.m_oCurrentModulesStacked[this.m_oCurrentModulesStacked.Count - 1].startModule();
        }
    }

    public void startOnlyModule(MenuModule _oM, bool _bFromEnd = false, int _iXposition = -1, bool _bSelectPreviousButton = false)
    {
        // Asking for the current root does nothing, so anything stacked above it stays. For
        // example, with [A, B], startOnlyModule(A) leaves [A, B].
        if (this.m_oCurrentModulesStacked.Count > 0 && this.m_oCurrentModulesStacked[0] == _oM)
        {
            return;
        }
        
        // Any other module resets the whole stack, which then becomes just [_oM].
        this.resetAllModules();
        this.m_oCurrentModulesStacked.Add(_oM);
        this.m_oCurrentModulesStacked[0].startModule(_bFromEnd, _iXposition, _bSelectPreviousButton: _bSelectPreviousButton);
    }
}
