/*
 * Runs one tutorial step from activation to its end. The tutorial manager gets a popup container
 * and a text popup template with a continue button, and tutorials are switched on in the
 * progression save. The tutorial holds a SequencedState with a text step, then a step that waits
 * for the Continue event of that text. After activateTutorial and 30 frames, the popup's text
 * contains prefix and keyword joined, combat1_move, and its continue button is shown.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static NodeScene;

public class TutorialTests : GameTest
{
    [Fact]
    public void aTutorialStepShowsItsTextAndEndsOnlyWhenItsContinueButtonIsClicked()
    {
        managers();
        TutorialManager l_oTutorials = SceneSingleton<TutorialManager>.Instance;
        l_oTutorials.m_oTutorialPopupsContainer = new GameObject("TutorialPopups").transform;
        TutorialPopupText l_oTemplate = fill(new GameObject("TutorialPopupText").AddComponent<TutorialPopupText>());
        button(l_oTemplate.m_oContinueButton.transform, "Continue");
        l_oTutorials.m_oTutorialPopUpTextTemplate = l_oTemplate;
        DataManager.SaveDataProgression.m_bTutorialActive = true;

        // The tutorial of the combat scene: one step, its text then the wait for its continue button
        Tutorial l_oTutorial = inactive<Tutorial>();
        l_oTutorial.m_sTutorialPrefix = "combat1_";
        l_oTutorial.gameObject.AddComponent<SequencedState>();
        TutorialShowText l_oText = l_oTutorial.gameObject.AddComponent<TutorialShowText>();
        l_oText.m_sKeyword = "move";
        l_oText.m_bShowContinue = true;
        l_oText.m_oPositioner = new Tutorial.TutorialPositioner();
        TutorialUpdateCursorTarget l_oWait = l_oTutorial.gameObject.AddComponent<TutorialUpdateCursorTarget>();
        l_oWait.m_eTutorialEvent = eTutorialEvent.Continue;
        l_oWait.m_oTutorialShowTextEvent = l_oText;
        l_oTutorial.gameObject.SetActive(true);
        EngineLoop.runFrame();

        // As DialogueCombat starts the fight
        l_oTutorial.activateTutorial();
        EngineLoop.runFrames(30);
        Assert.True(l_oTutorials.isInTutorialActiveInScene());
        // The popup instance is read from the text step, not from the template.
        TutorialPopupText l_oPopup = l_oText.m_oTutorialPopUp;
        Assert.Contains("combat1_move", l_oPopup.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(l_oPopup.m_oContinueButton.activeSelf);
        // Clicking the template's own continue button must not end the step; only the button on
        // the shown popup does.
        click(l_oTemplate.m_oContinueButton.GetComponentInChildren<CursorTarget>());
        Assert.True(l_oTutorials.isInTutorialActiveInScene());

        click(l_oPopup.m_oContinueButton.GetComponentInChildren<CursorTarget>(), 3);
        // After that click the tutorial is no longer active in the scene, and the wait step
        // reports finished.
        Assert.False(l_oTutorials.isInTutorialActiveInScene());
        Assert.True(l_oWait.isFinished());
        Assert.Empty(EngineLoop.exceptions);
    }
}
