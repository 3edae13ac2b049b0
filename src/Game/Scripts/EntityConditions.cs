using System.Collections;
using System.Collections.Generic;

// mira cuantas acciones ha hecho el personaje este turno
public class GameEntityActionTurnsCondition : GameEntityCondition
{
    // ** attributes

    public Comparer m_oComparer;

    // ** methods

    public override bool isMet(ICondition iC = null)
    {
        int iTurns = getGameEntity().m_iActionsDoneThisTurn;

        return m_oComparer.checkFrom(iTurns);
    }
}
