/*
 * Serializable wrapper around a string ID that compares and hashes by the string's value.
 */
using UnityEngine;

[System.Serializable]
public class Identifier
{
    [SerializeField]
    private string m_sID;

    public Identifier()
    {
    }

    public Identifier(string _sID)
    {
        m_sID = _sID;
    }

    public string ID
    {
        get { return m_sID; }
        set { m_sID = value; }
    }

    public bool isNull()
    {
        // Null and empty both count as unset.
        return string.IsNullOrEmpty(m_sID);
    }

    public override bool Equals(object _oOther)
    {
        Identifier l_oOther = _oOther as Identifier;
        // Equality follows string equality, so a null ID and an empty ID are unequal, even though
        // isNull treats both as unset. The == operator is not overloaded and still compares
        // references.
        return !ReferenceEquals(l_oOther, null) && l_oOther.m_sID == m_sID;
    }

    public override int GetHashCode()
    {
        return m_sID == null ? 0 : m_sID.GetHashCode();
    }

    public override string ToString()
    {
        return m_sID;
    }
}
