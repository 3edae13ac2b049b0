/*
 * Builds a branching node map on a grid of columns and rows and places pooled node objects over
 * the terrain between four limit transforms of a Map. A map is built in a fixed order. The grid is
 * sized first, then the start and end nodes are found by scanning for ground free of water. The
 * second column is fanned out from the start, and grid cells are kept or dropped by physics scans
 * and by connectivity passes in both directions. After that, the next-column links are chosen,
 * crossing links are resolved, unreachable nodes are deleted and every node is jittered. The
 * boolean grid and the object grid are shared by all steps, and the helpers at the end turn
 * tutorial or run save data into per-map column counts and node indices.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
//--------------------------------------------------------
public class MapNodeGenerator : MonoBehaviour
{
    /// <summary>
    /// Per map part, Columns is the grid width from start node to end node inclusive, and
    /// StraightNodes is the shortest run of dry rows that setFirstNode accepts in column 0.
    /// </summary>
    [Header("First Map")]
    [SerializeField]
    int m_iFirstMapColumns;
    [SerializeField]
    int m_iFirstMapStraightNodes;
    [Header("Second Map")]
    [SerializeField]
    int m_iSecondMapColumns;
    [SerializeField]
    int m_iSecondMapStraightNodes;
    [Header("Third Map")]
    [SerializeField]
    int m_iThirdMapColumns;
    [SerializeField]
    int m_iThirdMapStraightNodes;
    [Header("Tutorial")]
    [SerializeField]
    int m_iTutorialMapColumns;
    [SerializeField]
    int m_iTutorialMapStraightNodes;
    [SerializeField]
    AnimationCurve m_oMinToMaxNodesCurve = new AnimationCurve();
    public bool m_bDeleteCrossedPaths;
    public Vector2 m_vSeparationBetweenNodes = new Vector2(-0.5f, 0.5f);
    /// <summary>
    /// Horizontal step taken each time the start or end scan finds no usable run of rows and
    /// retries further inward.
    /// </summary>
    private float m_fInitialOffset = 0.1f;
    /// <summary>
    /// Straight nodes at the initial columns
    /// </summary>
    public int m_iMoveToCenterFirstXNodes = 0;
    /// <summary>
    /// Max straight nodes in a row
    /// </summary>
    public int m_iMaxStraightNodes = 3;
    /// <summary>
    /// Scan radius for the first and last columns, which are searched on their own before the grid
    /// spacing is known.
    /// </summary>
    public float m_fNodeInitialRadius = 0.4f;
    /// <summary>
    /// Scan radius for the middle columns in enableNodePositions.
    /// </summary>
    public const float NODE_RADIUS = 0.3f;

    [Range(20, 40)]
    public int m_iMaxNumberOfNodes;

    /// <summary>
    /// Chance that each extra link after the first is added in createNodes, unless checkStraight
    /// already forces it.
    /// </summary>
    public float m_fBifurcationProb = 1f;
    /// <summary>
    /// Upper bound on links per node; getMaxNumberOfNodes sets it to 3 for its trial run and
    /// restores it afterwards.
    /// </summary>
    public int m_iBifurcationCount = 2;
    /// <summary>
    /// Horizontal spacing, computed as the start-to-end distance divided by the number of column
    /// gaps.
    /// </summary>
    private float m_fNodeDistanceBetweenColumns;
    private float m_fNodeDistanceBetweenRows;
    /// <summary>
    /// Holds the start node position until setNodesSecondRow overwrites it with the last
    /// second-column position it placed.
    /// </summary>
    private Vector2 m_vFirstNodePos;
    private Vector2 m_vEndNodePos;
    /// <summary>
    /// Grid origin: the start node's x and the lower limit's y. Row index grows upward from here.
    /// </summary>
    private Vector2 m_vStartingPoint;
    /// <summary>
    /// Indexed [column, row]. A true cell is a node position that is still in use, and most passes
    /// only ever clear cells.
    /// </summary>
    private bool[,] m_aoMapNodeCoordinates;
    /// <summary>
    /// Parallel to the flag grid and holding the placed object for each cell. It is reallocated by
    /// createNewMap, so only the current attempt's nodes are present.
    /// </summary>
    [System.NonSerialized]
    public PooledObject[,] m_aoAll;
    private bool m_bMapCreated = false;
    //-------------------------------------
    Map m_oMap;
    /// <summary>
    /// Row of the end node in the last column, set by setEndNode.
    /// </summary>
    int m_iEndNodeRowIndex;
    Pool m_oNodePool;

    void Awake()
    {
        // Every node object is taken from and returned to this pool on the same GameObject.
        m_oNodePool = GetComponent<Pool>();
    }
    //-------------------------------------
    int m_iStartNodeRowIndex;
    //--------------------------------
    public bool generateMap(Map _oMap)
    {
        // Each attempt is accepted only when it yields more flagged cells than the minimum;
        // otherwise up to 10 attempts are made and the last one stays in place.
        m_oMap = _oMap;
        bool bGenerateNew = true;
        // Dry run with maximal branching, used only to calibrate the threshold.
        int iMaxNodes = getMaxNumberOfNodes();
        // Example: a trial count of 30 that the curve maps to 18 means an attempt needs at least
        // 19 nodes.
        int iMinNodes = (int)m_oMinToMaxNodesCurve.Evaluate(iMaxNodes);
        int iNumberOfNodes;
        int iTries = 0;
        do
        {
            iTries++;
            tryGenerateMap();
            iNumberOfNodes = getNumberOfNodes();
            // True means success; it ends the loop and becomes the return value.
            bGenerateNew = iNumberOfNodes > iMinNodes;

        } while (!bGenerateNew && iTries < 10);

        Deb.log($"Nodes generated: {iNumberOfNodes}", eLogFlags.MAP);

        return bGenerateNew;
    }
    //--------------------------------
    public bool tryGenerateMap()
    {
        // Clears the previous attempt's nodes so that the first node added below lands at index 0
        // of MapNodes, where connectFirstNodeToAllNodesInSecondRow looks for it.
        StateMachineSingleton<MapManager>.Instance.deleteNodes();

        createNewMap();

        setFirstNode();
        setEndNode();
        // Needs both end positions first. Example: start x 0, end x 10 and 11 columns give a
        // spacing of 1.
        m_fNodeDistanceBetweenColumns = Mathf.Abs((m_vEndNodePos.x - m_vFirstNodePos.x) / (getCurrentMapTotalNodes() - 1));
        // Must be set before any call that places or scans by column index, because addNodeNew and
        // verticalScan measure from it.
        m_vStartingPoint = new Vector2(m_vFirstNodePos.x, m_oMap.m_oLimitDown.transform.position.y);

        // First "real" row
        setNodesSecondRow();

        // Set nodes in middle rows
        enableNodePositions();

        // Runs before link selection so that the candidate rows offered by checkNodeTowardsCenter
        // already lie on paths that can reach the end.
        checkConnectionsWithEndAndStart();

        // Create middle rows paths
        createNodes();

        // Delete unused nodes/coords
        checkCrossing();

        // Comes after crossing removal because removing a link can leave a node with no incoming
        // link.
        deleteIsolatedNodes();

        m_bMapCreated = true;

        // Move final positions
        moveNodesRandomly();

        // Draws every grid cell green or red for inspection; it changes no state.
        debugNodePositions();

        return true;
    }
    //--------------------------------
    void createNewMap()
    {
        // Example: limits 10 units apart with a row distance of 2 give 5 rows, and the row spacing
        // becomes 10 / 4 = 2.5, so the top and bottom rows sit exactly on the limits.
        int iRows = Mathf.RoundToInt(Mathf.Abs((m_oMap.m_oLimitUp.transform.position.y - m_oMap.m_oLimitDown.transform.position.y) / m_oMap.m_fDistanceBetweenRows));
        m_fNodeDistanceBetweenRows = Mathf.Abs((m_oMap.m_oLimitUp.transform.position.y - m_oMap.m_oLimitDown.transform.position.y) / (iRows - 1));
        m_aoAll = new PooledObject[getCurrentMapTotalNodes(), iRows];
        m_aoMapNodeCoordinates = new bool[getCurrentMapTotalNodes(), iRows];

        // All possible positions are active true in the beginning
        for (int j = 0; j < getColumns(); j++)
        {
            for (int i = 0; i < getRows(); i++)
            {
                // Everything starts enabled; later scans and passes switch cells off.
                m_aoMapNodeCoordinates[j, i] = true;
            }
        }
    }
    //----------------------------------
    void setFirstNode()
    {
        // Starts at the lower-left corner and moves right until column 0 has a long enough dry
        // run.
        Vector2 vStart = new Vector2(m_oMap.m_oLimitLeft.transform.position.x, m_oMap.m_oLimitDown.transform.position.y);
        bool bFoundFirstPos = true;
        int iCenterIndex = -1;

        // find first node position
        while (bFoundFirstPos)
        {
            // Writes its results into column 0 of the flag grid, which getCenterTerrainIndex then
            // reads.
            verticalScan(0, m_fNodeInitialRadius, vStart);
            // Requires a streak at least as long as the current map's straight-node setting.
            iCenterIndex = getCenterTerrainIndex(0, getCurrentMapStraightNodes());

            if (iCenterIndex != -1)
            {
                bFoundFirstPos = false;
            }
            else
            {
                // The loop only ends once a position with a valid run is found.
                vStart = vStart + new Vector2(m_fInitialOffset, 0);
            }
        }

        // The node sits on the middle row of the longest dry run, at the height of that row.
        m_vFirstNodePos = vStart + new Vector2(0, m_fNodeDistanceBetweenRows) * iCenterIndex;
        m_iStartNodeRowIndex = iCenterIndex;
        addNodeNew(0, iCenterIndex, m_vFirstNodePos);
    }
    //----------------------------------
    void setNodesSecondRow()
    {
        // Places the second column as a fan of rows centred on the start row and links the start
        // node to each of them.
        int iInitialNodes = m_oMap.InitialNodesRange.rangeInt("MAP", "[MapNodeGenerator] Initial nodes for secont row");
        int iY;
        // Odd counts include the start row itself. Even counts skip it, so the fan is symmetric.
        // Example: start row 4 with 3 nodes gives rows 3, 4, 5, and with 2 nodes gives rows 3 and
        // 5.
        bool bIsPair = iInitialNodes % 2 == 0;
        if (bIsPair)
        {
            iY = m_iStartNodeRowIndex - iInitialNodes / 2;
        }
        else
        {
            iY = m_iStartNodeRowIndex - (iInitialNodes - 1) / 2;
        }
        // Clamped at the bottom. Example: start row 0 with 3 nodes gives rows 0, 1, 2.
        iY = Mathf.Max(iY, 0);
        Vector2 vTopPos = new Vector2(m_vFirstNodePos.x + m_fNodeDistanceBetweenColumns, m_vFirstNodePos.y - Mathf.Abs(m_iStartNodeRowIndex - iY) * m_fNodeDistanceBetweenRows);
        int iting = 0;
        // The loop counts placed nodes, not iterations, so the skipped start row does not reduce
        // the number placed.
        for (int i = 0; iting < iInitialNodes; i++)
        {
            int iIndex = iY + i;
            if(bIsPair && iIndex == m_iStartNodeRowIndex)
            {
                continue;
            }

            Vector2 vNewPos = vTopPos + new Vector2(0, m_fNodeDistanceBetweenRows * i);
            addNodeNew(1, iIndex, vNewPos);
            SceneSingleton<Deb>.Instance.drawCircle(vNewPos, 0.5f, 20, Color.white, 10f);
            // After the loop this holds the last placed second-column position rather than the
            // start node.
            m_vFirstNodePos = vNewPos;
            iting++;
        }

        // Relies on MapNodes holding only the start node and these second-column nodes at this
        // point.
        connectFirstNodeToAllNodesInSecondRow();
    }
    //----------------------------------
    void connectFirstNodeToAllNodesInSecondRow()
    {
        // Treats list index 0 as the start node and every later entry as a second-column node, and
        // links each by its row.
        MapNode oFirst = StateMachineSingleton<MapManager>.Instance.MapNodes[0];
        for (int i = 1; i < StateMachineSingleton<MapManager>.Instance.MapNodes.Count; i++)
        {
            MapNode oSecRowNode = StateMachineSingleton<MapManager>.Instance.MapNodes[i];
            oFirst.addToNextColumnConnection(oSecRowNode.m_iRow);
        }
    }
    //-------------------------------------
    void setEndNode()
    {
        // Mirrors setFirstNode from the lower-right corner, stepping left. It records the row
        // only, and createNodes places the end node.
        Vector2 vEnd = new Vector2(m_oMap.m_oLimitRight.transform.position.x, m_oMap.m_oLimitDown.transform.position.y);
        bool bFoundEndPos = true;
        int iCenterIndex = -1;
        int iColumn = (getColumns() - 1);
        
        // find end node position
        while (bFoundEndPos)
        {
            verticalScan(iColumn, m_fNodeInitialRadius, vEnd);
            // Requires at least 3 dry rows in a row.
            iCenterIndex = getCenterTerrainIndex(iColumn, 3);

            if (iCenterIndex != -1)
            {
                bFoundEndPos = false;
            }
            else
            {
                vEnd = vEnd - new Vector2(m_fInitialOffset, 0);
            }
        }

        m_vEndNodePos = vEnd + new Vector2(0, m_fNodeDistanceBetweenRows) * iCenterIndex;
        m_iEndNodeRowIndex = iCenterIndex;
    }
    //----------------------------------
    /// <summary>
    /// Create filling nodes only if they are in places are not surrounded by water and have a parent nearby.
    /// </summary>
    void enableNodePositions()
    {
        for (int row = 0; row < getRows(); row++)
        {
            // The edge columns are reduced to the fixed start and end rows, and column 1 to rows
            // that already hold an object.
            m_aoMapNodeCoordinates[0, row] = row == m_iStartNodeRowIndex;
            // Every cell left true in column 1 is therefore backed by an object, which createNodes
            // relies on when it reads m_aoAll.
            m_aoMapNodeCoordinates[1, row] = m_aoAll[1, row] != null;
            m_aoMapNodeCoordinates[getColumns() - 1, row] = row == m_iEndNodeRowIndex;
        }

        for (int column = 2; column < getColumns() - 1; column++)
        {
            // Overwrites each middle column with the water scan result, using the grid origin and
            // column spacing.
            verticalScan(column, NODE_RADIUS);
        }
    }
    //-------------------------------------
    void checkConnectionsWithEndAndStart()
    {
        // Right to left, a cell survives only if the same row or a neighbouring row is enabled in
        // the next column, so cells that cannot reach the end are cleared in a cascade. Only the
        // flags change here; objects already placed in columns 0 and 1 stay.
        for (int column = getColumns() - 2; column > -1; column--)
        {
            for (int row = 0; row < getRows(); row++)
            {
                if (m_aoMapNodeCoordinates[column, row])
                {
                    bool bConnected = false;
                    if (m_aoMapNodeCoordinates[column + 1, row])
                    {
                        bConnected = true;
                    }
                    if (row != 0 && m_aoMapNodeCoordinates[column + 1, row - 1])
                    {
                        bConnected = true;
                    }
                    if (row != getRows() - 1 && m_aoMapNodeCoordinates[column + 1, row + 1])
                    {
                        bConnected = true;
                    }
                    m_aoMapNodeCoordinates[column, row] = bConnected;
                }
            }
        }

        // Left to right from column 2, the same test against the previous column clears cells that
        // cannot be reached from the start.
        for (int column = 2; column < getColumns(); column++)
        {
            for (int row = 0; row < getRows(); row++)
            {
                if (m_aoMapNodeCoordinates[column, row])
                {
                    bool bConnected = false;
                    if (m_aoMapNodeCoordinates[column - 1, row])
                    {
                        bConnected = true;
                    }
                    if (row != 0 && m_aoMapNodeCoordinates[column - 1, row - 1])
                    {
                        bConnected = true;
                    }
                    if (row != getRows() - 1 && m_aoMapNodeCoordinates[column - 1, row + 1])
                    {
                        bConnected = true;
                    }
                    m_aoMapNodeCoordinates[column, row] = bConnected;
                }
            }
        }
    }
    //-------------------------------------
    void createNodes()
    {
        // Works column by column. It places objects for enabled cells and chooses each node's
        // next-column rows. It then disables next-column cells that no node chose, so the cells
        // that survive are exactly those with an incoming link.
        for (int column = 0; column < getColumns(); column++)
        {
            if (column == 0)
            {
                // First node already created in map initializer
                continue;
            }

            List<int> vNextRowNodesCon = new List<int>();

            for (int row = 0; row < getRows(); row++)
            {
                if (m_aoMapNodeCoordinates[column, row])
                {
                    // Second nodde is already created in map initializer
                    if (column != 1 && column != getColumns() - 1)
                    {
                        addNodeNew(column, row);
                    }

                    // When connections are restricted to the tutorial columns, later columns
                    // collect no links, so every cell of the next column is cleared below.
                    if (!m_oMap.m_bOnlyConnectTutorialNodes || column < m_oMap.m_iInitialStraightNodes)
                    {
                        List<int> vSelectedMapCoords = new List<int>();
                        if (column < getColumns() - 2)
                        {
                            List<int> vAvailableMapCoords = checkNodeTowardsCenter(column, row);
                            for (int b = 0; b < m_iBifurcationCount; b++)
                            {
                                // Stops once every candidate is used. Within the initial straight
                                // columns it also stops after the first link.
                                if (b == vAvailableMapCoords.Count || (column < m_oMap.m_iInitialStraightNodes && b != 0))
                                {
                                    break;
                                }

                                // The first link is always taken. Extra links are forced after a
                                // long single-link chain and otherwise depend on the bifurcation
                                // chance.
                                if (b == 0 || checkStraight(column, row, m_iMaxStraightNodes) || RandomUtils.value("MAP", "[MapNodeGenerator] Bifurcation check") <= m_fBifurcationProb)
                                {
                                    // Draws a candidate row, passing the rows already chosen for
                                    // this node.
                                    int iSelectedMapCoord = RandomUtils.getRandomWithoutRepeating(vAvailableMapCoords, vSelectedMapCoords, "MAP", "[MapNodeGenerator] Select node for bifurcations");
                                    vSelectedMapCoords.Add(iSelectedMapCoord);
                                }
                            }
                        }
                        // If this node is in the before last column -> connect it with the end point node
                        else if (column < getColumns() - 1)
                        {
                            // Every node in the second-to-last column links to the end row only.
                            vSelectedMapCoords.Add(m_iEndNodeRowIndex);
                        }
                        else
                        {
                            // The last column holds only the end row, so the first enabled cell
                            // there creates the end node at its scanned position and the row loop
                            // ends.
                            addNodeNew(column, m_iEndNodeRowIndex, m_vEndNodePos);
                            break;
                        }

                        // Replaces any earlier links, including the start node's links when the
                        // column is 1.
                        MapNode oNodeCoordinate = m_aoAll[column, row].GetComponent<MapNode>();
                        oNodeCoordinate.m_aiNextColumnConnections.Clear();
                        oNodeCoordinate.addToNextColumnConnection(vSelectedMapCoords);

                        vNextRowNodesCon.AddRange(vSelectedMapCoords);
                    }
                }
            }


            // Example: if column 4 chose rows 2 and 3, every other enabled cell in column 5 is
            // cleared and gets no object on the next iteration.
            if (column < getColumns() - 1)
            {
                // compare finished col with next col.
                for (int i = 0; i < getRows(); i++)
                {
                    if (m_aoMapNodeCoordinates[column + 1, i])
                    {
                        if (!vNextRowNodesCon.Contains(i))
                        {
                            m_aoMapNodeCoordinates[column + 1, i] = false;
                        }
                    }
                }
            }
        }
    }
    //----------------------------------
    public void returnNode(MapNode _oNode)
    {
        // Sends the node's object back to its pool; the grids and MapNodes are left as they are.
        _oNode.gameObject.GetComponent<PooledObject>().returnToPool();
    }
    //-------------------------------------
    public void addNodeNew(int _iColumn, int _iRow)
    {
        // Grid position: origin plus column times column spacing, and row times row spacing.
        Vector2 vPos = new Vector2(m_vStartingPoint.x + m_fNodeDistanceBetweenColumns * _iColumn, m_vStartingPoint.y + m_fNodeDistanceBetweenRows * _iRow);
        addNodeNew(_iColumn, _iRow, vPos);
    }
    //-------------------------------------
    void addNodeNew(int _iColumn, int _iRow, Vector2 vPos)
    {
        // Each new node is reset: it is re-parented under the manager's container, given a default
        // transform, has its reset events played and is marked unvisited.
        PooledObject oI = m_oNodePool.getPoolObject(true).GetComponent<PooledObject>();

        oI.transform.SetParent(StateMachineSingleton<MapManager>.Instance.m_oNodesContainer);
        oI.transform.position = vPos.toVector3xy();
        oI.transform.rotation = Quaternion.identity;
        oI.transform.localScale = Vector3.one;

        MapNode oMN = oI.GetComponent<MapNode>();
        oMN.m_oOnReset.playHOCEvents(false);
        oMN.setUnvisited();

        // Registers the node in both the object grid and the manager's list. Its index is the list
        // position at the time of adding, and deleteNode does not renumber it.
        m_aoAll[_iColumn, _iRow] = oI;
        StateMachineSingleton<MapManager>.Instance.MapNodes.Add(oMN);
        oMN.m_iIndexInMap = StateMachineSingleton<MapManager>.Instance.MapNodes.Count - 1;
        StateMachineSingleton<MapManager>.Instance.MapNodes[StateMachineSingleton<MapManager>.Instance.MapNodes.Count - 1].m_iRow = _iRow;
        StateMachineSingleton<MapManager>.Instance.MapNodes[StateMachineSingleton<MapManager>.Instance.MapNodes.Count - 1].m_iColumn = _iColumn;
        // The node is named after its column and row.
        StateMachineSingleton<MapManager>.Instance.MapNodes[StateMachineSingleton<MapManager>.Instance.MapNodes.Count - 1].name = new Vector2(_iColumn, _iRow).ToString();

    }
    //-------------------------------------
    /// <summary>
    /// Check if this node position is useful for map creation.
    /// </summary>
    public void verticalScan(int _iColumn, float _fRadius, bool _bDebug = false)
    {
        // Scans a column at its grid x, starting from the bottom limit.
        Vector2 vCenter = new Vector2(m_vStartingPoint.x + m_fNodeDistanceBetweenColumns * _iColumn, m_vStartingPoint.y);
        verticalScan(_iColumn, _fRadius, vCenter, _bDebug);
    }
    //-------------------------------------
    public void verticalScan(int _iColumn, float _fRadius, Vector2 _vPos, bool _bDebug = false)
    {
        for (int row = 0; row < getRows(); row++)
        {
            // A row is unusable if any collider overlapping the circle uses the manager's water
            // material.
            Collider2D[] aSpheres = Physics2D.OverlapCircleAll(_vPos + new Vector2(0, m_fNodeDistanceBetweenRows * row), _fRadius);
            bool bSafePath = true;
            foreach (var item in aSpheres)
            {
                if (item.sharedMaterial == StateMachineSingleton<MapManager>.Instance.m_oWater)
                {
                    bSafePath = false;
                    break;
                }
            }
            // Writes the flag directly, replacing whatever the cell held before.
            m_aoMapNodeCoordinates[_iColumn, row] = bSafePath;

            Vector3 vPathPos = (_vPos + new Vector2(0, m_fNodeDistanceBetweenRows * row)).toVector3xy();
            if (_bDebug)
            {
                SceneSingleton<Deb>.Instance.drawCircle(vPathPos, _fRadius, 12, bSafePath ? Color.green : Color.red, 5f);
            }
        }
    }
    //-------------------------------------
    public void debugNodePositions()
    {
        // Debug-only drawing: edge columns at the initial radius and the rest at NODE_RADIUS,
        // green for enabled cells and red for disabled ones.
        for (int column = 0; column < getColumns(); column++)
        {
            bool bFirstOrLast = column == 0 || column == (getColumns() - 1);
            Vector2 vCenter = new Vector2(m_vStartingPoint.x + m_fNodeDistanceBetweenColumns * column, m_vStartingPoint.y);
            for (int row = 0; row < getRows(); row++)
            {
                Vector3 vPathPos = (vCenter + new Vector2(0, m_fNodeDistanceBetweenRows * row)).toVector3xy();
                SceneSingleton<Deb>.Instance.drawCircle(vPathPos, bFirstOrLast ? m_fNodeInitialRadius : NODE_RADIUS, 12, m_aoMapNodeCoordinates[column, row] ? Color.green : Color.red, 10f);
            }
        }

    }
    //-----------------------------------------
    List<int> checkNodeTowardsCenter(int _iColumn, int _iRow)
    {
        // Returns candidate next-column rows that keep a path able to drift toward the centre band
        // before the end.
        List<int> vNodes = new List<int>();
        int iRemainingColumns = getColumns() - 1 - _iColumn;

        int iDistanceToCenter = distanceToCenterRow(_iRow);

        // Slack is the number of columns left beyond those needed to reach the centre band.
        // Example: 10 columns, column 5 and a distance of 3 leave 4 - 3 = 1.
        int iSteps = iRemainingColumns - Mathf.Abs(iDistanceToCenter);

        // Columns before m_iMoveToCenterFirstXNodes skip free choice and are pushed toward the
        // centre.
        bool bNoConnect = _iColumn - m_iMoveToCenterFirstXNodes < 0;

        if (!bNoConnect)
        {
            // With no slack, only a step toward the centre is considered. With a slack of 1 the
            // straight row is kept if it is enabled, and a step toward the centre is also added. A
            // negative slack adds nothing here and falls through to the last fallback.
            if (iSteps == 0)
            {
                bNoConnect = true;
            }
            else if (iSteps == 1)
            {
                // The straight row is offered only if that cell is enabled.
                if (isNode(_iColumn + 1, _iRow))
                {
                    vNodes.Add(_iRow);
                }

                bNoConnect = true;
            }
            else if (iSteps > 1)
            {
                if (isNode(_iColumn + 1, _iRow))
                {
                    vNodes.Add(_iRow);
                }

                if (_iRow - 1 >= 0 && isNode(_iColumn + 1, _iRow - 1))
                {
                    vNodes.Add(_iRow - 1);
                }

                if (_iRow + 1 < getRows() && isNode(_iColumn + 1, _iRow + 1))
                {
                    vNodes.Add(_iRow + 1);
                }
            }
        }

        if (bNoConnect)
        {
            // Negative distance means the row is above the centre band, so it steps down; positive
            // means it steps up.
            if (iDistanceToCenter < 0)
            {
                if (isNode(_iColumn + 1, _iRow - 1))
                {
                    vNodes.Add(_iRow - 1);
                }
            }
            else if (iDistanceToCenter > 0)
            {
                if (isNode(_iColumn + 1, _iRow + 1))
                {
                    vNodes.Add(_iRow + 1);
                }
            }

            // If no step toward the centre is enabled, the neighbour nearer the centre is added
            // anyway, without checking its flag. Row 0 always goes up.
            if (vNodes.isNullOrEmpty())
            {
                float fUp = distanceToCenterRow(_iRow + 1);
                float fDown = distanceToCenterRow(_iRow - 1);
                if (_iRow + 1 < getRows() && (_iRow == 0 || Mathf.Abs(fUp) < Mathf.Abs(fDown)))
                {
                    vNodes.Add(_iRow + 1);
                }
                else
                {
                    vNodes.Add(_iRow - 1);
                }
            }
        }

        // Last resort: any enabled neighbouring row in the next column. The row count is recovered
        // from the grid's total length.
        if (vNodes.isNullOrEmpty())
        {
            int iTotalColumns = getCurrentMapTotalNodes();
            int iTotalRows = m_aoMapNodeCoordinates.Length / iTotalColumns;
            if (_iColumn < iTotalColumns - 1 && isNode(_iColumn + 1, _iRow))
            {
                vNodes.Add(_iRow);
            }

            if (_iColumn < iTotalColumns - 1 && _iRow > 0 && isNode(_iColumn + 1, _iRow - 1))
            {
                vNodes.Add(_iRow - 1);
            }

            if (_iColumn < iTotalColumns - 1 && _iRow < iTotalRows - 1 && isNode(_iColumn + 1, _iRow + 1))
            {
                vNodes.Add(_iRow + 1);
            }
        }

        return vNodes;
    }
    //--------------------------------------
    int distanceToCenterRow(int _iRow)
    {
        // Odd counts treat the three middle rows as distance 0. Example: 7 rows give 0 for rows 2
        // to 4, 3 for row 0 and -3 for row 6.
        int iCenterRow = getRows() / 2;
        if (getRows() % 2 != 0)
        {
            if (_iRow == iCenterRow || _iRow == iCenterRow + 1 || _iRow == iCenterRow - 1)
            {
                return 0;
            }
            return iCenterRow - _iRow;
        }
        else
        {
            // Even counts treat the two middle rows as distance 0. Example: 6 rows give 0 for rows
            // 2 and 3, 2 for row 0 and -2 for row 5.
            if (_iRow >= iCenterRow)
            {
                return iCenterRow - _iRow;
            }
            return iCenterRow - 1 - _iRow;
        }
    }
    //--------------------------------------
    bool checkStraight(int _iX, int _iY, int _iIteration)
    {
        // Reports whether node (_iX, _iY) ends a chain of _iIteration single-link predecessors.
        // Initial straight columns always count as straight.
        if (_iX < m_oMap.m_iInitialStraightNodes)
        {
            return true;
        }

        if (_iX == 0)
        {
            return false;
        }

        // The budget is used up, so a long enough chain was found.
        if (_iIteration == 0)
        {
            return true;
        }

        _iIteration--;

        bool bHasToNodeCon = false;
        // Only predecessors whose one link is this row extend the chain. Example: a budget of 3 at
        // column 8 needs single-link nodes in columns 7, 6 and 5.
        for (int i = 0; i < getRows(); i++)
        {
            if (isNode(_iX - 1, i))
            {
                MapNode oNode = m_aoAll[_iX - 1, i].GetComponent<MapNode>();
                if (oNode.m_aiNextColumnConnections.Contains(_iY) && oNode.m_aiNextColumnConnections.Count == 1)
                {
                    bHasToNodeCon |= checkStraight(_iX - 1, i, _iIteration);
                }
            }
        }

        return bHasToNodeCon;
    }
    //-------------------------------------
    void checkCrossing()
    {
        // Checks every pair of vertically adjacent nodes in each column for links that cross.
        for (int c = 0; c < getColumns(); c++)
        {
            for (int r = 0; r < getRows(); r++)
            {
                if (isNode(c, r) && r + 1 < getRows() && isNode(c, r + 1))
                {
                    checkCrossingConditions(m_aoAll[c, r].GetComponent<MapNode>(), m_aoAll[c, r + 1].GetComponent<MapNode>());
                }
            }
        }
    }
    //-------------------------------------
    void checkCrossingConditions(MapNode _oCoord1, MapNode _oCoord2)
    {
        // An X-shaped crossing exists when each node links to the other's row.
        if (_oCoord1.m_aiNextColumnConnections.Contains(_oCoord2.m_iRow) && _oCoord2.m_aiNextColumnConnections.Contains(_oCoord1.m_iRow))
        {
            if (_oCoord1.m_aiNextColumnConnections.Count == _oCoord2.m_aiNextColumnConnections.Count)
            {
                // With equal multi-link counts, a coin flip decides which node drops its diagonal
                // link.
                if (_oCoord1.m_aiNextColumnConnections.Count > 1)
                {
                    if (RandomUtils.value("MAP", "[MapNodeGenerator] Crossing check") >= 0.5f)
                    {
                        _oCoord1.m_aiNextColumnConnections.Remove(_oCoord2.m_iRow);
                    }
                    else
                    {
                        _oCoord2.m_aiNextColumnConnections.Remove(_oCoord1.m_iRow);
                    }
                }
                else
                {
                    // With one link each, both links are turned into straight links to their own
                    // rows.
                    _oCoord1.m_aiNextColumnConnections.Remove(_oCoord2.m_iRow);
                    _oCoord1.m_aiNextColumnConnections.Add(_oCoord1.m_iRow);
                    _oCoord2.m_aiNextColumnConnections.Remove(_oCoord1.m_iRow);
                    _oCoord2.m_aiNextColumnConnections.Add(_oCoord2.m_iRow);
                }
            }
            else
            {
                // With unequal counts, the node with more links gives up its diagonal, so neither
                // node is left without links.
                if (_oCoord1.m_aiNextColumnConnections.Count > _oCoord2.m_aiNextColumnConnections.Count)
                {
                    _oCoord1.m_aiNextColumnConnections.Remove(_oCoord2.m_iRow);
                }
                else
                {
                    _oCoord2.m_aiNextColumnConnections.Remove(_oCoord1.m_iRow);
                }
            }
        }
    }
    //-------------------------------------
    void moveNodesRandomly()
    {
        // Runs last, so the grid logic, which works only on indices, is unaffected by the
        // displacement.
        for (int i = 0; i < getColumns(); i++)
        {
            for (int j = 0; j < getRows(); j++)
            {
                if (isNode(i, j))
                {
                    moveNodeRandomly(i, j);
                }
            }
        }
    }
    //----------------------------------
    public void moveNodeRandomly(int _iColumn, int _iRow)
    {
        // Adds an independent offset on x and on y, drawn by RandomUtils.range from
        // m_vSeparationBetweenNodes, which defaults to (-0.5, 0.5).
        m_aoAll[_iColumn, _iRow].transform.position = new Vector3(
                 m_aoAll[_iColumn, _iRow].transform.position.x + RandomUtils.range(m_vSeparationBetweenNodes, "MAP", "[MapManager] Move node X"),
                 m_aoAll[_iColumn, _iRow].transform.position.y + RandomUtils.range(m_vSeparationBetweenNodes, "MAP", "[MapManager] Move node Y"),
                 m_aoAll[_iColumn, _iRow].transform.position.z);
    }
    //-------------------------------------
    bool isNode(int _iColumn, int _iRow)
    {
        // Reads the flag grid only, so it does not check whether an object exists.
        return m_aoMapNodeCoordinates[_iColumn, _iRow];
    }
    //-------------------------------------
    int getCenterTerrainIndex(int _iColumn, int _iMinStreak = 1)
    {
        // Finds the longest run of enabled rows and returns its middle row, or -1 if there is no
        // run or it is shorter than _iMinStreak.
        int iMaxLenght = 0;
        int iMaxIndex = -1;

        int iRows = getRows();

        for (int row = 0; row < iRows; row++)
        {
            if (m_aoMapNodeCoordinates[_iColumn, row])
            {
                int iStreak = 1;
                int iAux = row;
                // The extra increments skip past the run; the disabled cell that ended it is
                // skipped too, which is harmless because it cannot start a run.
                row++;

                while (row < iRows && m_aoMapNodeCoordinates[_iColumn, row])
                {
                    iStreak++;
                    row++;
                }

                // Strict comparison, so the lowest of several equally long runs wins.
                if (iStreak > iMaxLenght)
                {
                    iMaxLenght = iStreak;
                    iMaxIndex = iAux;
                }
            }
        }

        if (iMaxIndex == -1)
        {
            return -1;
        }

        if (iMaxLenght < _iMinStreak)
        {
            return -1;
        }

        // Example: rows 2 to 6 give 2 + 2 = 4, and rows 2 to 5 give 2 + 1 = 3, the lower of the
        // two middle rows.
        return iMaxIndex + Mathf.FloorToInt((iMaxLenght - 1) / 2f);
    }
    //--------------------------------
    public void clear()
    {
        // Returns every object the pool holds, whether or not it is on the current map.
        for (int i = 0; i < m_oNodePool.m_aoPool.Count; i++)
        {
            m_oNodePool.m_aoPool[i].returnToPool();
        }
    }
    //--------------------------------
    void deleteIsolatedNodes()
    {
        // Left to right, so deleting a node clears its flag before the next column is checked, and
        // nodes fed only by it are removed in turn.
        for (int column = 1; column < getColumns(); column++)
        {
            for (int row = 0; row < getRows(); row++)
            {
                if (isNode(column, row))
                {
                    bool bIsolated = true;
                    // A node is kept if any enabled node in the previous column links to its row.
                    for (int nRow = 0; nRow < getRows(); nRow++)
                    {
                        if (isNode(column - 1, nRow) && m_aoAll[column - 1, nRow].GetComponent<MapNode>().m_aiNextColumnConnections.Contains(row))
                        {
                            bIsolated = false;
                            break;
                        }
                    }

                    if (bIsolated)
                    {
                        // Column 1 is the smallest index checked, so deleteNode can always read
                        // column _iX - 1.
                        deleteNode(column, row);
                    }
                }
            }
        }
    }
    //-------------------------------------
    void deleteNode(int _iX, int _iY)
    {
        // Unregisters the node from the manager and returns its object to the pool.
        StateMachineSingleton<MapManager>.Instance.MapNodes.Remove(m_aoAll[_iX, _iY].GetComponent<MapNode>());
        m_aoAll[_iX, _iY].returnToPool();

        // Clears the flag and removes this row from the links of every previous-column object.
        m_aoMapNodeCoordinates[_iX, _iY] = false;
        for (int i = 0; i < getRows(); i++)
        {
            if (m_aoAll[_iX - 1, i] != null && m_aoAll[_iX - 1, i].GetComponent<MapNode>().m_aiNextColumnConnections.Contains(_iY))
            {
                m_aoAll[_iX - 1, i].GetComponent<MapNode>().m_aiNextColumnConnections.Remove(_iY);
            }
        }
    }
    //-----------------------------------------------
    public int getRows()
    {
        // Both sizes come from the flag grid, so they are valid only after createNewMap.
        return m_aoMapNodeCoordinates.GetLength(1);
    }
    //-----------------------------------------------
    public int getColumns()
    {
        return m_aoMapNodeCoordinates.GetLength(0);
    }
    //---------------------------------
    public int EndNodeRowIndex { get { return (int)((m_vEndNodePos.x - m_vFirstNodePos.x) / m_fNodeDistanceBetweenColumns); } }
    //---------------------------------
    public Vector2 getNodePosition(int _indexColumn, int _indexRow)
    {
        // Measured from the left and lower limits, not from m_vStartingPoint as addNodeNew is.
        return new Vector2(m_oMap.m_oLimitLeft.transform.position.x, m_oMap.m_oLimitDown.transform.position.y) + new Vector2(m_fNodeDistanceBetweenColumns * _indexColumn, m_fNodeDistanceBetweenRows * _indexRow);
    }
    //--------------------------------
    int getMaxNumberOfNodes()
    {
        // Saves the tuning values and forces three links with certainty, so the trial map is as
        // branched as the pipeline allows.
        int iBifurcationCountAux = m_iBifurcationCount;
        float fBifurcationProbAux = m_fBifurcationProb;
        m_iBifurcationCount = 3;
        m_fBifurcationProb = 1f;

        createNewMap();

        setFirstNode();
        setEndNode();
        m_fNodeDistanceBetweenColumns = Mathf.Abs((m_vEndNodePos.x - m_vFirstNodePos.x) / (getCurrentMapTotalNodes() - 1));
        m_vStartingPoint = new Vector2(m_vFirstNodePos.x, m_oMap.m_oLimitDown.transform.position.y);

        // First "real" row
        setNodesSecondRow();

        // Set nodes in middle rows
        enableNodePositions();

        checkConnectionsWithEndAndStart();

        // Stops after link selection. Crossing removal, isolation cleanup and jitter are not
        // applied.
        createNodes();

        m_iBifurcationCount = iBifurcationCountAux;
        m_fBifurcationProb = fBifurcationProbAux;

        // Counts flags before the trial nodes are deleted; the flag grid keeps this state until
        // the next createNewMap.
        int iNodes =  getNumberOfNodes();

        // Removes the trial nodes so that the real attempts start from an empty list.
        StateMachineSingleton<MapManager>.Instance.deleteNodes();

        return iNodes;

    }
    //--------------------------------
    int getNumberOfNodes()
    {
        // Counts enabled cells in the flag grid rather than placed objects.
        int iResult = 0;

        for(int i=0; i < m_aoMapNodeCoordinates.GetLength(0); i++)
        {
            for(int j=0; j < m_aoMapNodeCoordinates.GetLength(1); j++)
            {
                if(m_aoMapNodeCoordinates[i, j])
                {
                    iResult++;
                }
            }
        }

        return iResult;
    }
    //-----------------------------------------------
    eMapPart getMapPart(int _iMap)
    {
        // Maps 0, 1 and 2 to the three parts; any other index gets the enum's default value.
        switch (_iMap)
        {
            case 0:
                return eMapPart.First;
            case 1:
                return eMapPart.Second;
            case 2:
                return eMapPart.Third;
        }

        return default(eMapPart);
    }
    //--------------------------------
    public int getNumberOfColumns(int _iMap)
    {
        // While the tutorial is in the save data, every map index reports the tutorial width.
        if (SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData())
        {
            return getTutorialTotalNodes();
        }

        eMapPart ePart = getMapPart(_iMap);
        return getMapTotalNodes(ePart);
    }
    //--------------------------------
    /// <summary>
    /// Returns the index of the map (important for showing the visited nodes in the world map)
    /// </summary>
    /// <param name="_iNodeIndex"></param>
    /// <returns></returns>
    public int getMapIndex(int _iNodeIndex)
    {
        // Walks the cumulative column counts. Example: widths 10, 12 and 14 put node 15 in map 1,
        // and node 36 or higher gives -1.
        if(_iNodeIndex < 0)
        {
            return -1;
        }

        int iResult = 0;

        for (int i = 0; i < 3; i++)
        {
            iResult += getNumberOfColumns(i);
            if(_iNodeIndex < iResult)
            {
                return i;
            }
        }

        return -1;
    }
    //--------------------------------
    /// <summary>
    /// Returns the index of the node in its own map (important for showing the visited nodes in the world map)
    /// </summary>
    /// <param name="_iNodeIndex"></param>
    /// <returns></returns>
    public int getNodeIndexInMap(int _iNodeIndex)
    {
        if (_iNodeIndex < 0)
        {
            return -1;
        }

        // Subtracts each map's width until the index fits. Example: widths 10, 12 and 14 give node
        // 15 position 5 in map 1.
        int iResult = _iNodeIndex;

        for (int i = 0; i < 3; i++)
        {
            int iNumberColumns = getNumberOfColumns(i);
            if (iResult < iNumberColumns)
            {
                return iResult;
            }

            iResult -= iNumberColumns;
        }

        return -1;
    }
    //--------------------------------
    public int getMapTotalNodes(eMapPart _ePart)
    {
        // An unlisted part gives 0 columns.
        switch (_ePart)
        {
            case eMapPart.First:
                return m_iFirstMapColumns;
            case eMapPart.Second:
                return m_iSecondMapColumns;
            case eMapPart.Third:
                return m_iThirdMapColumns;
        }

        return 0;
    }
    //--------------------------------
    int getTutorialTotalNodes()
    {
        return m_iTutorialMapColumns;
    }
    //--------------------------------
    int getMapStraightNodes(eMapPart _ePart)
    {
        switch (_ePart)
        {
            case eMapPart.First:
                return m_iFirstMapStraightNodes;
            case eMapPart.Second:
                return m_iSecondMapStraightNodes;
            case eMapPart.Third:
                return m_iThirdMapStraightNodes;
        }

        return 0;
    }
    //--------------------------------
    int getTutorialStraightNodes()
    {
        return m_iTutorialMapStraightNodes;
    }
    //-------------------------------
    public int getTotalNodes()
    {
        int iResult = 0;

        // Sums the three parts' widths and ignores the tutorial.
        iResult += getMapTotalNodes(eMapPart.First);
        iResult += getMapTotalNodes(eMapPart.Second);
        iResult += getMapTotalNodes(eMapPart.Third);

        return iResult;
    }
    //-------------------------------
    public int getCurrentMapTotalNodes()
    {
        int iResult = 0;

        // The tutorial width takes precedence over the run's current map part.
        if(SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData())
        {
            iResult = getTutorialTotalNodes();
        }
        else
        {
            // The current run's save data selects the part.
            eMapPart ePart = DataManager.SaveDataRun.m_eMapPart;
            iResult = getMapTotalNodes(ePart);
        }

        return iResult;
    }
    //-------------------------------
    public int getCurrentMapStraightNodes()
    {
        // Same precedence as getCurrentMapTotalNodes; setFirstNode uses this as its minimum dry
        // streak.
        if(SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData())
        {
            return getTutorialStraightNodes();
        }
        else
        {
            eMapPart ePart = DataManager.SaveDataRun.m_eMapPart;
            return getMapStraightNodes(ePart);
        }

    }
}
