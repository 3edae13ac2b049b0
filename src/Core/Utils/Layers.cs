/*
 * Named layer indices and the bit masks built from them, plus a test of whether a layer is in a
 * mask.
 */
using UnityEngine;

public static class Layers
{
    public static int ms_iLayerUI = 5;
    public static int ms_iLayerMenu3D = 6;
    public static int ms_iLayerCharactersStatic = 7;
    public static int ms_iLayerTrigger = 8;
    public static int ms_iCombatColliders = 9;
    public static int ms_iCombatCollidersProjectiles = 10;
    public static int ms_iLayer2DColliders = 11;
    public static int ms_iLayerScene = 12;
    public static int ms_iLayerSelectable = 13;
    public static int ms_iLayerXRay = 14;
    public static int ms_iLayerXRayUI = 15;
    public static int ms_iHidden = 16;
    public static int ms_iLayerUI_dont_overlap = 17;
    public static int ms_iLayerUI_SpriteMergeCache = 18;

    /// <summary>
    /// The masks are computed once, when the class initializes, from the index fields declared
    /// above them. Changing an index field later does not update them.
    /// </summary>
    public static int ms_maskCombatColliders = 1 << ms_iCombatColliders;
    /// <summary>
    /// Layers 9 and 10 give 512 | 1024 = 1536.
    /// </summary>
    public static int ms_maskCombatCollidersProjectiles = ms_maskCombatColliders | 1 << ms_iCombatCollidersProjectiles;
    public static int ms_maskCombatCollidersWithTriggers = ms_maskCombatColliders | 1 << ms_iLayerTrigger;
    public static int ms_maskCombat2DColliders = 1 << ms_iLayer2DColliders;
    public static int ms_maskScene = 1 << ms_iLayerScene;
    public static int ms_maskSelectable = 1 << ms_iLayerSelectable | 1 << ms_iLayerCharactersStatic;

    /// <summary>
    /// Tests bit _iLayer of the mask: layer 9 against ms_maskCombatColliders (512) gives true.
    /// </summary>
    public static bool isInMask(int _iLayer, LayerMask _oMask)
    {
        return (_oMask.value & (1 << _iLayer)) != 0;
    }
}
