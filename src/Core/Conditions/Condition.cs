/*
 * Base for serializable conditions that are bound to a GameObject through initialize, with
 * translated texts and shallow cloning.
 */
using UnityEngine;

[System.Serializable]
public abstract class Condition : ICondition, System.ICloneable
{
    protected GameObject m_oGameObject;

    public virtual void initialize(GameObject _oGameObject)
    {
        m_oGameObject = _oGameObject;
    }

    public abstract bool isMet(ICondition iC = null);

    public virtual object Clone()
    {
        // Shallow copy: reference fields, such as the bound GameObject, are shared with the
        // original.
        return MemberwiseClone();
    }

    public virtual string getConditionText()
    {
        return "";
    }

    public virtual string getUnavailableText()
    {
        // Defaults to the normal condition text unless a subclass overrides it.
        return getConditionText();
    }

    protected string getConditionKeywordTranslation(string _sKey)
    {
        // Keys get a prefix, e.g. "x" becomes "condition_x", and are looked up with "combat" as
        // the second argument.
        return Utils.getTranslation("condition_" + _sKey, "combat");
    }

    protected string getUnavailableConditionKeywordTranslation(string _sKey)
    {
        return Utils.getTranslation("condition_unavailable_" + _sKey, "combat");
    }
}
