/*
 * Serializable pair holding a list of enum options and a controlled-random override flag, exposed
 * read-only through getters.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct Prizes<T> where T : Enum
{
    [SerializeField]
    private T[] m_aoOptions;
    [SerializeField]
    private bool m_bOverrideControlledRandom;

    public T[] getOptions()
    {
        return this.m_aoOptions;
    }

    public bool getOverrideControlledRandom()
    {
        return this.m_bOverrideControlledRandom;
    }
}
