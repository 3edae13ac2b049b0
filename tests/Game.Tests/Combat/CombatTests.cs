using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CombatTests : GameTest
{
    private readonly ITestOutputHelper m_oOutput;

    public CombatTests(ITestOutputHelper _oOutput)
    {
        m_oOutput = _oOutput;
    }

    [Fact]
    public void probe()
    {
        CombatScene l_oScene = null;
        try
        {
            l_oScene = CombatScene.build();
        }
        finally
        {
            foreach (System.Exception e in EngineLoop.exceptions) m_oOutput.WriteLine(e.ToString());
        }
    }
}
