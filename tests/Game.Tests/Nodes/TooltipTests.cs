/*
 * Checks that hovering the HUD's gold counter opens the gold tooltip only after its delay, and
 * that moving off the counter closes it. prefab fills an inactive component, names it and
 * activates it, which supplies the pop-up manager's info and child pop-up templates. Tooltips are
 * expected to appear under a fresh Tooltips container, so its child count shows whether one is
 * open.
 */
using UnityEngine;
using Xunit;
using static NodeScene;

public class TooltipTests : GameTest
{
    private static T prefab<T>(string _sName) where T : Component
    {
        T l_oPrefab = fill(inactive<T>());
        l_oPrefab.name = _sName;
        l_oPrefab.gameObject.SetActive(true);
        return l_oPrefab;
    }

    [Fact]
    public void hoveringTheGoldCounterShowsTheGoldTooltipAfterItsDelayAndLeavingItHidesIt()
    {
        managers();
        hud();
        Item l_oGold = inactive<Item>();
        l_oGold.ID = "gold";
        l_oGold.m_iType = emItem.Gold;
        l_oGold.m_sItemI2Key = "gold";
        inactive<LootManager>().m_oGoldItem = l_oGold;
        PopUpManager l_oPopUps = SceneSingleton<PopUpManager>.Instance;
        l_oPopUps.m_oPopUpContainer = new GameObject("Tooltips").transform;
        PopUpFather l_oFather = prefab<PopUpFather>("InfoPopup");
        l_oFather.gameObject.AddComponent<PopUpCheckScreenSpace>().m_oMainRect = l_oFather.gameObject.AddComponent<RectTransform>();
        l_oPopUps.m_oInfoPopup = l_oFather.gameObject;
        l_oPopUps.m_oChildPopup = prefab<ActionInfoPopUpUI>("ChildPopup").gameObject;
        l_oPopUps.gameObject.SetActive(true);

        // The gold counter of the HUD: its hover target and its tooltip, shown after half a second
        GameObject l_oCounter = new GameObject("GoldCounter");
        l_oCounter.SetActive(false);
        l_oCounter.AddComponent<Animator>();
        l_oCounter.AddComponent<ResourcesPopUp>().m_oResource = emItem.Gold;
        l_oCounter.AddComponent<CursorTarget>();
        // With a 0.5 second delay, the test expects no tooltip after 20 hovered frames and exactly
        // one after 40.
        l_oCounter.AddComponent<PopUpInfo>().m_fTimeToShowPopUpMouse = 0.5f;
        l_oCounter.SetActive(true);
        GameObject l_oElsewhere = button(null, "Elsewhere").gameObject;
        EngineLoop.runFrame();

        // Putting the counter in the event system's hit list makes the counter what the pointer is
        // over on the following frames.
        UnityEngine.EventSystems.EventSystem.standInHits.Add(l_oCounter);
        EngineLoop.runFrames(20);
        Assert.Equal(0, l_oPopUps.m_oPopUpContainer.childCount);
        EngineLoop.runFrames(20);
        PopUpFather l_oTooltip = Assert.Single(l_oPopUps.m_oPopUpContainer.GetComponentsInChildren<PopUpFather>());
        // The title is built from the gold item's key, gold, and reads items/gold_title.
        Assert.Equal("items/gold_title", l_oTooltip.GetComponentInChildren<ActionInfoPopUpUI>(true).m_oTitle.text);

        UnityEngine.EventSystems.EventSystem.standInHits.Clear();
        // Moving the hit to another button for two frames is enough to remove the tooltip.
        UnityEngine.EventSystems.EventSystem.standInHits.Add(l_oElsewhere);
        EngineLoop.runFrames(2);
        // The hit list is cleared so that it does not carry into later frames.
        UnityEngine.EventSystems.EventSystem.standInHits.Clear();
        Assert.Equal(0, l_oPopUps.m_oPopUpContainer.childCount);
        Assert.Empty(EngineLoop.exceptions);
    }
}
