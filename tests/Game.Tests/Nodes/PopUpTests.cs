/*
 * Checks a chain of two pop-up states in one state machine: a notice that shows its key as text,
 * then a generic confirm pop-up, then a done state. A click on a button that belongs to neither
 * pop-up must leave the current state enabled. Only each pop-up's own accept cursor hides that
 * pop-up and moves the machine on.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static NodeScene;

public class PopUpTests : GameTest
{
    [Fact]
    public void popUpStatesShowTheirPopUpAndOnlyTheirAcceptButtonMovesOn()
    {
        managers();
        StateMachine l_oNode = inactive<StateMachine>();
        State l_oNotice = child<State>(l_oNode, "Notice");
        State l_oConfirm = child<State>(l_oNode, "Confirm");
        State l_oDone = child<State>(l_oNode, "Done");
        GameObject l_oNoticePopUp = new GameObject("NoticePopUp");
        CursorTarget l_oNoticeOk = button(l_oNoticePopUp.transform, "Ok");
        UpdatePopUp l_oUpdateNotice = l_oNotice.gameObject.AddComponent<UpdatePopUp>();
        set(l_oUpdateNotice, "m_oPopUp", l_oNoticePopUp);
        set(l_oUpdateNotice, "m_oAcceptCursor", l_oNoticeOk);
        set(l_oUpdateNotice, "m_oText", child<TextMeshProUGUI>(l_oNoticePopUp.transform, "Text"));
        set(l_oUpdateNotice, "m_sKeyI2", "ui_notice");
        // UpdatePopUp moves on through the public m_oNextState, while UpdateGenericPopUp takes its
        // target from m_oTransitionTo, which is set by name below.
        l_oUpdateNotice.m_oNextState = l_oConfirm;
        GameObject l_oConfirmPopUp = new GameObject("ConfirmPopUp");
        CursorTarget l_oConfirmOk = button(l_oConfirmPopUp.transform, "Accept");
        UpdateGenericPopUp l_oUpdateConfirm = l_oConfirm.gameObject.AddComponent<UpdateGenericPopUp>();
        set(l_oUpdateConfirm, "m_oPopUp", l_oConfirmPopUp);
        set(l_oUpdateConfirm, "m_oAcceptCursor", l_oConfirmOk);
        set(l_oUpdateConfirm, "m_oTransitionTo", l_oDone);
        CursorTarget l_oElsewhere = button(null, "Elsewhere");
        l_oNode.gameObject.SetActive(true);
        // Two frames let the machine enter Notice and show its pop-up; the test expects the raw
        // key ui_notice as the text.
        EngineLoop.runFrames(2);
        Assert.True(l_oNoticePopUp.activeSelf);
        Assert.Equal("ui_notice", l_oNoticePopUp.GetComponentInChildren<TextMeshProUGUI>().text);

        // A click outside the pop-up is ignored, and Notice stays enabled.
        click(l_oElsewhere);
        Assert.True(l_oNotice.enabled);
        click(l_oNoticeOk);
        Assert.False(l_oNoticePopUp.activeSelf);
        Assert.True(l_oConfirmPopUp.activeSelf);

        click(l_oElsewhere);
        Assert.True(l_oConfirm.enabled);
        // The confirm pop-up's own Accept button hides that pop-up and enables Done.
        click(l_oConfirmOk);
        Assert.True(l_oDone.enabled);
        Assert.False(l_oConfirmPopUp.activeSelf);
        Assert.Empty(EngineLoop.exceptions);
    }
}
