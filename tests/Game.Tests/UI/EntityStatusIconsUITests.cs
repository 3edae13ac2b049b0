/*
 * Checks how GameEntityUI shows statuses. Each status has one EntityStatusIconsUI, and a stacking
 * status shows one image per level with its remaining duration as text. Marked shows a single
 * image with its level as a number and, in preview, a chance as a percentage. activeIcons counts
 * only the active images in an icon's container, while icons finds the icon objects for a status,
 * inactive ones included.
 */
using UnityEngine;
using Xunit;

public class EntityStatusIconsUITests : GameTest
{
    private static int activeIcons(EntityStatusIconsUI _oIcon)
    {
        return _oIcon.m_oIconContainer.GetComponentsInChildren<UnityEngine.UI.Image>(false).Length;
    }

    private static EntityStatusIconsUI[] icons(GameEntityUI _oUI, eStatus _eStatus)
    {
        return System.Array.FindAll(_oUI.GetComponentsInChildren<EntityStatusIconsUI>(true), i => i.m_eStatusIcon == _eStatus);
    }

    [Fact]
    public void statusIconsFollowTheEntityStatuses()
    {
        // CombatUI's Awake wants the whole combat HUD: kept inactive, it still answers getKeywordSprite
        GameObject l_oCombatObject = new GameObject("combatUI");
        l_oCombatObject.SetActive(false);
        CombatUI l_oCombatUI = l_oCombatObject.AddComponent<CombatUI>();
        // This is the sprite the keyword table gives for Poisoned, and every image of the poison
        // icon is expected to use it.
        Sprite l_oPoisonSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        l_oCombatUI.m_aoStatusKeyWordsUI.Add(new CombatUI.StatusKeywordUI { m_eKeyword = eStatus.Stunned });
        l_oCombatUI.m_aoStatusKeyWordsUI.Add(new CombatUI.StatusKeywordUI { m_eKeyword = eStatus.Poisoned, m_oSprite = l_oPoisonSprite });
        GameEntityUI l_oUI = new GameObject("entityUI").AddComponent<GameEntityUI>();

        ImpassStatus l_oPoison = new ImpassStatus(eStatus.Poisoned, 3) { m_iCurrentDuration = 3 };
        l_oPoison.setLevel(2);
        // Level 2 shows two active images and the duration 3.
        l_oUI.setStatus(l_oPoison, true);
        EntityStatusIconsUI l_oIcon = Assert.Single(icons(l_oUI, eStatus.Poisoned));
        Assert.True(l_oIcon.gameObject.activeInHierarchy);
        Assert.Equal("3", l_oIcon.m_oDurationText.text);
        Assert.Equal(2, activeIcons(l_oIcon));
        Assert.All(l_oIcon.m_oIconContainer.GetComponentsInChildren<UnityEngine.UI.Image>(true), i => Assert.Same(l_oPoisonSprite, i.sprite));

        // Raising the level to 3 and the duration to 2 updates the same icon object rather than
        // adding a second one.
        l_oPoison.addLevel(1);
        l_oPoison.m_iCurrentDuration = 2;
        l_oUI.setStatus(l_oPoison, true);
        Assert.Same(l_oIcon, Assert.Single(icons(l_oUI, eStatus.Poisoned)));
        Assert.Equal(3, activeIcons(l_oIcon));
        Assert.Equal("2", l_oIcon.m_oDurationText.text);

        // Marked does not stack icons: one icon, its level written beside it; a preview shows the chance
        ImpassStatus l_oMarked = new ImpassStatus(eStatus.Marked);
        l_oMarked.setLevel(4);
        // The preview chance of 0.5 is shown as 50%.
        l_oUI.setStatus(l_oMarked, true, true, 0.5f);
        EntityStatusIconsUI l_oMarkedIcon = Assert.Single(icons(l_oUI, eStatus.Marked));
        Assert.Equal(1, activeIcons(l_oMarkedIcon));
        Assert.Equal("4", l_oMarkedIcon.m_oStackNumberText.text);
        Assert.Equal("50%", l_oMarkedIcon.m_oChanceText.text);

        l_oUI.setStatus(l_oPoison, false);
        // Turning poison off destroys its icon; the frame lets the destruction happen, after which
        // the old reference compares equal to null through Unity's == operator and only the Marked
        // icon is left.
        EngineLoop.runFrame();
        Assert.Empty(icons(l_oUI, eStatus.Poisoned));
        Assert.True(l_oIcon == null);
        Assert.Single(l_oUI.GetComponentsInChildren<EntityStatusIconsUI>(true));
        Assert.Empty(EngineLoop.exceptions);
    }
}
