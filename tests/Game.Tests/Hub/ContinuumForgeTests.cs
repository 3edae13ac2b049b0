using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ContinuumForgeTests : GameTest
{
    private static AyanurCraft craft(string _sID, int _iLevel, int _iPrice)
    {
        AyanurCraft l_oCraft = HubScene.add<AyanurCraft>(_sID);
        l_oCraft.ID = _sID;
        HubScene.set(l_oCraft, "m_iLevel", _iLevel);
        HubScene.set(l_oCraft, "m_iPrice", _iPrice);
        SceneSingleton<ContentManager>.Instance.m_aoAllAyanurCrafts.Add(l_oCraft);
        return l_oCraft;
    }

    // The forge screen: its blocks, the pool of craft items (prefab with its buy button) and its state's behaviours
    private static State forgeScreen()
    {
        StateMachine l_oHub = HubScene.add<StateMachine>("hub", null, false);
        State l_oForge = HubScene.add<State>("forge", l_oHub);
        HubScene.add<State>("idle", l_oHub);
        Transform l_oBlocks = HubScene.child("blocks", l_oForge).transform;
        ContinuumForgeBlock l_oBlock = HubScene.add<ContinuumForgeBlock>("block", l_oBlocks);
        HubScene.set(l_oBlock, "m_oRequirementsText", l_oBlock.gameObject.AddComponent<TextMeshProUGUI>());
        ContinuumFogeUIItem l_oItem = HubScene.add<ContinuumFogeUIItem>("itemPrefab", null, false);
        HubScene.set(l_oItem, "m_oIcon", l_oItem.gameObject.AddComponent<Image>());
        HubScene.set(l_oItem, "m_oTitleText", HubScene.add<TextMeshProUGUI>("title", l_oItem));
        HubScene.set(l_oItem, "m_oDescriptionText", HubScene.add<TextMeshProUGUI>("description", l_oItem));
        HubScene.set(l_oItem, "m_oPriceText", HubScene.add<TextMeshProUGUI>("price", l_oItem));
        HubScene.set(l_oItem, "m_oBuyButton", HubScene.add<CursorTarget>("buy", l_oItem));
        Pool l_oPool = HubScene.add<Pool>("pool", l_oForge, false);
        l_oPool.m_oObjectToPool = l_oItem.gameObject;
        l_oPool.m_iAmountToPool = 2;
        l_oPool.gameObject.SetActive(true);
        ContinuumForgeController l_oController = l_oForge.gameObject.AddComponent<ContinuumForgeController>();
        HubScene.set(l_oController, "m_oParent", l_oBlocks);
        HubScene.set(l_oController, "m_oContinuumForgeUIItemPool", l_oPool);
        AyanurCraftsUpdate l_oUpdate = l_oForge.gameObject.AddComponent<AyanurCraftsUpdate>();
        HubScene.set(l_oUpdate, "m_oCloseButton", HubScene.add<CursorTarget>("close", l_oForge));
        l_oHub.gameObject.SetActive(true);
        return l_oForge;
    }

    [Fact]
    public void buyingAnUpgradeSpendsStrandsOfTimeAndIsSavedAndWithoutEnoughIsRefused()
    {
        HubScene.boot();
        AyanurCraft l_oFirst = craft("sharpness_1", 1, 30);
        AyanurCraft l_oSecond = craft("sharpness_2", 2, 50);
        HubScene.set(l_oFirst, "m_oUpgrade", l_oSecond);
        HubScene.set(l_oSecond, "m_oPrevious", l_oFirst);
        DataManager.SaveDataProgression.m_iStrandsOfTime = 60;
        DataManager.SaveDataProgression.m_bHasAyanurCraftsBeenBought = true;
        State l_oForge = forgeScreen();
        EngineLoop.runFrames(2);
        ContinuumFogeUIItem l_oItem = l_oForge.GetComponentInChildren<ContinuumFogeUIItem>();
        Assert.Same(l_oFirst, l_oItem.getCraft());

        CursorTarget l_oBuy = (CursorTarget)HubScene.get(l_oItem, "m_oBuyButton");
        HubScene.click(l_oBuy);
        Assert.Equal(30, DataManager.SaveDataProgression.m_iStrandsOfTime);
        Assert.Equal(new[] { "sharpness_1" }, DataManager.SaveDataProgression.m_asAyanurCraftsBought);
        Assert.Same(l_oSecond, l_oItem.getCraft());
        Assert.Equal("50 <sprite name=\"strandsSmall\">", ((TextMeshProUGUI)HubScene.get(l_oItem, "m_oPriceText")).text);

        // The upgrade costs 50 of the 30 left: refused with a pop-up, nothing spent
        HubScene.click(l_oBuy);
        Assert.Equal(30, DataManager.SaveDataProgression.m_iStrandsOfTime);
        Assert.Equal(new[] { "sharpness_1" }, DataManager.SaveDataProgression.m_asAyanurCraftsBought);
        Assert.NotNull(CursorManager.Instance.GetComponentInChildren<NumbersUI>(true));
        Assert.Empty(EngineLoop.exceptions);
    }
}
