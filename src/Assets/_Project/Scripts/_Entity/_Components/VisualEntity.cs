/*
 * Picks and shows one child object per visual part and remembers the choice as SaveData. calculate
 * rolls a random option for each part, keeps the previous equipment list and passes the result to
 * setData. setData stores a copy and activates only the chosen child under each part root. Facing
 * toggles two object lists, and getSpriteBounds unites the bounds of visible sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class VisualEntity : MonoBehaviour
{
    [Serializable]
    public class SaveData
    {
        public eVisualType m_eVisualType;
        public List<string> m_asParts = new List<string>();
        public List<int> m_aiOptions = new List<int>();
        public List<string> m_asEquipment = new List<string>();

        public int getOption(string _sPart)
        {
            // Parts and options are parallel lists matched by index; a missing part, or a missing
            // option for it, gives -1.
            int l_iIndex = m_asParts.IndexOf(_sPart);
            return l_iIndex < 0 || l_iIndex >= m_aiOptions.Count ? -1 : m_aiOptions[l_iIndex];
        }

        public void setOption(string _sPart, int _iOption)
        {
            // An unknown part is appended with its option and a known one is overwritten, so a
            // repeated part name keeps only the last option.
            int l_iIndex = m_asParts.IndexOf(_sPart);
            if (l_iIndex < 0)
            {
                m_asParts.Add(_sPart);
                m_aiOptions.Add(_iOption);
            }
            else
                m_aiOptions[l_iIndex] = _iOption;
        }

        public SaveData copy()
        {
            SaveData l_oCopy = (SaveData)MemberwiseClone();
            // After the shallow clone each list is replaced, so editing the copy's lists leaves
            // the original untouched.
            l_oCopy.m_asParts = new List<string>(m_asParts);
            l_oCopy.m_aiOptions = new List<int>(m_aiOptions);
            l_oCopy.m_asEquipment = new List<string>(m_asEquipment);
            return l_oCopy;
        }
    }

    [Serializable]
    public class VisualPart
    {
        public string m_sName;
        public Transform m_oRoot;
        public bool m_bOptional;
        public List<eVisualType> m_aeOnlyFor = new List<eVisualType>();
    }

    public List<VisualPart> m_aoParts = new List<VisualPart>();
    public List<GameObject> m_aoShowWhenFacingRight = new List<GameObject>();
    public List<GameObject> m_aoShowWhenFacingLeft = new List<GameObject>();
    [NonSerialized]
    public SaveData m_oLastVisualSaveData;

    protected bool m_bFacingRight = true;

    public virtual void calculate(eVisualType _eType)
    {
        SaveData l_oData = new SaveData { m_eVisualType = _eType };
        // Equipment is carried over from the previous data; only part options are rerolled.
        if (m_oLastVisualSaveData != null)
            l_oData.m_asEquipment = new List<string>(m_oLastVisualSaveData.m_asEquipment);
        foreach (VisualPart l_oPart in m_aoParts)
        {
            if (l_oPart.m_oRoot == null)
                continue;
            int l_iCount = l_oPart.m_oRoot.childCount;
            int l_iOption = -1;
            // Range's upper bound is exclusive, so an optional part with 3 children draws from -1
            // to 2, where -1 shows none. Parts with no children, or not allowed for this type, get
            // -1.
            if (l_iCount > 0 && (l_oPart.m_aeOnlyFor.Count == 0 || l_oPart.m_aeOnlyFor.Contains(_eType)))
                l_iOption = UnityEngine.Random.Range(l_oPart.m_bOptional ? -1 : 0, l_iCount);
            l_oData.setOption(l_oPart.m_sName, l_iOption);
        }
        setData(l_oData);
    }

    public virtual void setData(SaveData _oData)
    {
        if (_oData == null)
            return;
        // A copy is stored, so later edits to the caller's object do not change the remembered
        // state.
        m_oLastVisualSaveData = _oData.copy();
        foreach (VisualPart l_oPart in m_aoParts)
        {
            if (l_oPart.m_oRoot == null)
                continue;
            int l_iOption = _oData.getOption(l_oPart.m_sName);
            // Only the child whose index equals the option stays active; -1, or an index past the
            // last child, hides all of them.
            for (int i = 0; i < l_oPart.m_oRoot.childCount; i++)
                l_oPart.m_oRoot.GetChild(i).gameObject.SetActive(i == l_iOption);
        }
    }

    public virtual void updateFacing(bool _bFacingRight)
    {
        m_bFacingRight = _bFacingRight;
        foreach (GameObject l_oObject in m_aoShowWhenFacingRight)
        {
            if (l_oObject != null) l_oObject.SetActive(_bFacingRight);
        }
        foreach (GameObject l_oObject in m_aoShowWhenFacingLeft)
        {
            if (l_oObject != null) l_oObject.SetActive(!_bFacingRight);
        }
    }

    public void setMergedSpriteToLayer(RenderingLayerMask _oLayer)
    {
        // Searches inactive children too; the mask is written as its raw uint value.
        SpriteMerger.SpriteMerger l_oMerger = GetComponentInChildren<SpriteMerger.SpriteMerger>(true);
        if (l_oMerger != null && l_oMerger.MergedSprite != null)
            l_oMerger.MergedSprite.renderingLayerMask = (uint)_oLayer;
    }

    public static Bounds? getSpriteBounds(Component _oRoot, Func<SpriteRenderer, bool> _oInclude)
    {
        // Returns null when no active renderer has a sprite and passes the filter.
        Bounds? l_oBounds = null;
        // Passing false skips inactive renderers, so hidden parts do not widen the bounds.
        foreach (SpriteRenderer l_oRenderer in _oRoot.GetComponentsInChildren<SpriteRenderer>(false))
        {
            if (l_oRenderer.sprite == null || !_oInclude(l_oRenderer))
                continue;
            if (l_oBounds == null)
            {
                l_oBounds = l_oRenderer.bounds;
                continue;
            }
            // Bounds is a struct, so it is copied out, grown and written back.
            Bounds l_oValue = l_oBounds.Value;
            l_oValue.Encapsulate(l_oRenderer.bounds);
            l_oBounds = l_oValue;
        }
        return l_oBounds;
    }
}
