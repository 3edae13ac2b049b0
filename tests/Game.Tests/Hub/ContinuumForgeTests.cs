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
        set(l_oCraft, "m_iLevel", _iLevel);
        set(l_oCraft, "m_iPrice", _iPrice);
        // The forge is given no craft list of its own; each craft goes into the content's list of
        // all crafts.
        SceneSingleton<ContentManager>.Instance.m_aoAllAyanurCrafts.Add(l_oCraft);
        return l_oCraft;
    }

    // The forge screen under the tower: its blocks, the pool of craft items (prefab with its buy button), its state's behaviours
    private static State forgeScreen(HubScreenState _oTower)
    {
        State l_oForge = HubScene.add<State>("forge", _oTower);
        Transform l_oBlocks = HubScene.child("blocks", l_oForge).transform;
        ContinuumForgeBlock l_oBlock = HubScene.add<ContinuumForgeBlock>("block", l_oBlocks);
        set(l_oBlock, "m_oRequirementsText", l_oBlock.gameObject.AddComponent<TextMeshProUGUI>());
        // The item prefab is inactive and outside the forge. The item the forge shows is a pooled
        // copy of it.
        ContinuumFogeUIItem l_oItem = HubScene.add<ContinuumFogeUIItem>("itemPrefab", null, false);
        set(l_oItem, "m_oIcon", l_oItem.gameObject.AddComponent<Image>());
        set(l_oItem, "m_oTitleText", HubScene.add<TextMeshProUGUI>("title", l_oItem));
        set(l_oItem, "m_oDescriptionText", HubScene.add<TextMeshProUGUI>("description", l_oItem));
        set(l_oItem, "m_oPriceText", HubScene.add<TextMeshProUGUI>("price", l_oItem));
        set(l_oItem, "m_oBuyButton", HubScene.add<CursorTarget>("buy", l_oItem));
        // Inactive while its object and amount are set, so it wakes with both. Two copies are
        // pooled.
        Pool l_oPool = HubScene.add<Pool>("pool", l_oForge, false);
        l_oPool.m_oObjectToPool = l_oItem.gameObject;
        l_oPool.m_iAmountToPool = 2;
        l_oPool.gameObject.SetActive(true);
        ContinuumForgeController l_oController = l_oForge.gameObject.AddComponent<ContinuumForgeController>();
        set(l_oController, "m_oParent", l_oBlocks);
        set(l_oController, "m_oContinuumForgeUIItemPool", l_oPool);
        AyanurCraftsUpdate l_oUpdate = l_oForge.gameObject.AddComponent<AyanurCraftsUpdate>();
        set(l_oUpdate, "m_oCloseButton", HubScene.add<CursorTarget>("close", l_oForge));
        set(_oTower, "m_oAyanurCraftsState", l_oForge);
        return l_oForge;
    }

    // The pop-up that sells the forge itself
    private static UnlockContinuumForge unlockPopUp(HubScreenState _oTower, State _oForge)
    {
        State l_oUnlock = HubScene.add<State>("unlockForge", _oTower);
        UnlockContinuumForge l_oPopUp = l_oUnlock.gameObject.AddComponent<UnlockContinuumForge>();
        set(l_oPopUp, "m_oPopUp", HubScene.child("popUp", l_oUnlock, false));
        set(l_oPopUp, "m_oAcceptBuy", HubScene.add<CursorTarget>("accept", l_oUnlock));
        set(l_oPopUp, "m_oCancelBuy", HubScene.add<CursorTarget>("cancel", l_oUnlock));
        BasicLocalize l_oMessage = HubScene.add<BasicLocalize>("message", l_oUnlock);
        l_oMessage.m_oText = l_oMessage.gameObject.AddComponent<TextMeshProUGUI>();
        // {0} takes the forge's price, 100 in the test below.
        l_oMessage.m_oText.text = "Unlock the forge for {0} strands of time?";
        set(l_oPopUp, "m_oMessageLocalize", l_oMessage);
        set(l_oPopUp, "m_oTransitionToOnBuy", _oForge);
        set(l_oPopUp, "m_oTransitionToOnCancel", _oTower.transform.Find("towerIdle").GetComponent<State>());
        set(_oTower, "m_oAyanurCraftsUnlockState", l_oUnlock);
        return l_oPopUp;
    }

    [Fact]
    public void buyingAnUpgradeSpendsStrandsOfTimeAndIsSavedAndWithoutEnoughIsRefused()
    {
        HubScene.boot();
        // The two crafts are chained as upgrade and previous, so buying the first puts the second
        // on the same item.
        AyanurCraft l_oFirst = craft("sharpness_1", 1, 30);
        AyanurCraft l_oSecond = craft("sharpness_2", 2, 50);
        set(l_oFirst, "m_oUpgrade", l_oSecond);
        set(l_oSecond, "m_oPrevious", l_oFirst);
        // 160 strands: 100 for the forge leaves 60, and 30 for the first craft leaves 30, short of
        // the 50 for its upgrade.
        DataManager.SaveDataProgression.m_iStrandsOfTime = 160;
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        HubScreenState l_oTower = HubScene.hub(out State l_oStartRun);
        State l_oForge = forgeScreen(l_oTower);
        UnlockContinuumForge l_oUnlock = unlockPopUp(l_oTower, l_oForge);
        // The main menu holds the tower; activating it wakes the whole hub at once.
        l_oTower.transform.parent.gameObject.SetActive(true);
        EngineLoop.runFrames(2);

        // The forge button of the tower first sells the forge itself (100), then opens it
        CursorTarget l_oForgeButton = (CursorTarget)HubScene.get(l_oTower, "m_oAyanurCraftsButton");
        Assert.True(l_oForgeButton.gameObject.activeSelf);
        HubScene.click(l_oForgeButton);
        Assert.True(((GameObject)HubScene.get(l_oUnlock, "m_oPopUp")).activeSelf);
        Assert.Equal("Unlock the forge for 100 strands of time?", ((BasicLocalize)HubScene.get(l_oUnlock, "m_oMessageLocalize")).m_oText.text);
        HubScene.click((CursorTarget)HubScene.get(l_oUnlock, "m_oAcceptBuy"));
        Assert.True(DataManager.SaveDataProgression.m_bHasAyanurCraftsBeenBought);
        Assert.Equal(60, DataManager.SaveDataProgression.m_iStrandsOfTime);
        Assert.True(l_oForge.enabled);
        // Only active children are searched, so this is the pooled item in use, not the inactive
        // prefab. It shows the first craft, not its upgrade.
        ContinuumFogeUIItem l_oItem = l_oForge.GetComponentInChildren<ContinuumFogeUIItem>();
        Assert.Same(l_oFirst, l_oItem.getCraft());

        CursorTarget l_oBuy = (CursorTarget)HubScene.get(l_oItem, "m_oBuyButton");
        HubScene.click(l_oBuy);
        Assert.Equal(30, DataManager.SaveDataProgression.m_iStrandsOfTime);
        Assert.Equal(new[] { "sharpness_1" }, DataManager.SaveDataProgression.m_asAyanurCraftsBought);
        Assert.Same(l_oSecond, l_oItem.getCraft());
        // The price text ends in a sprite tag for the strands icon.
        Assert.Equal("50 <sprite name=\"strandsSmall\">", ((TextMeshProUGUI)HubScene.get(l_oItem, "m_oPriceText")).text);

        // The upgrade costs 50 of the 30 left: refused with a pop-up, nothing spent
        HubScene.click(l_oBuy);
        Assert.Equal(30, DataManager.SaveDataProgression.m_iStrandsOfTime);
        Assert.Equal(new[] { "sharpness_1" }, DataManager.SaveDataProgression.m_asAyanurCraftsBought);
        // The refusal puts its pop-up under the cursor manager; inactive children count too.
        Assert.NotNull(CursorManager.Instance.GetComponentInChildren<NumbersUI>(true));
        Assert.Empty(EngineLoop.exceptions);
    }
}
