/*
 * Builds and runs the forge's craft shop. init groups the enabled level-1 crafts into tiers by
 * unlock cost and fills the tier blocks in ascending cost order. In each tier it places one card
 * per craft chain, showing the next tier after the highest bought one. updateItems handles one buy
 * click per frame: it replaces the previous tier's ID with the new one in the save, recomputes
 * total strands spent and refreshes the cards. Total spent drives the tier locks through
 * ContinuumForgeBlock.setRequirement.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Groups crafts that share one block unlock cost. It is a struct, but its list is a reference, so
/// adding through a copy still reaches the stored block.
/// </summary>
internal struct Block
{
    public int m_iUnlock;

    public List<AyanurCraft> m_aoCrafts;

    public Block(AyanurCraft _oCraft)
    {
        m_aoCrafts = new List<AyanurCraft>();
        m_aoCrafts.Add(_oCraft);
          
        m_iUnlock = _oCraft.getBlockUnlock();
    }

    public bool isParentTo(AyanurCraft _oCraft)
     {
       return m_iUnlock == _oCraft.getBlockUnlock();
     }

    public void add(AyanurCraft _oCraft)
    {
        m_aoCrafts.Add(_oCraft);
    }
}

//--------------------------------------------------------------
public class ContinuumForgeController : Behavior
{
	[SerializeField] private GameObject m_oCraftItemPrefab = null; // OBSOLETE
	[SerializeField] private Transform	m_oParent		   = null;

	[SerializeField] private Pool       m_oContinuumForgeUIItemPool = null;

	private List<ContinuumFogeUIItem>	m_aoItems		= new List<ContinuumFogeUIItem>();
	/// <summary>
	/// Tier blocks in hierarchy order under m_oParent. init assumes there are at least as many
	/// blocks as distinct unlock costs.
	/// </summary>
	private ContinuumForgeBlock[]		m_aoBlocks		= null;
	private bool						m_bIsInit		= false;
	/// <summary>
	/// Sum of the prices of every bought craft and all tiers before it. It is recomputed after each
	/// purchase.
	/// </summary>
	private int							m_iTotalStrandsOfTimeSpent	= 0;

	//--------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		m_aoBlocks		= m_oParent.GetComponentsInChildren<ContinuumForgeBlock>();
	}

	//--------------------------------------------------------------
	public override void activate()
	{
		base.activate();
		if (!m_bIsInit)
		{
			init();
		}
	}

	//--------------------------------------------------------------
	public void	init()
	{
		m_bIsInit = true;	

        // The craft list is copied so that removing entries does not change the content manager's
        // list.
        var aoCrafts = Utils.copy(SceneSingleton<ContentManager>.Instance.getAllAyanurCrafts());

        for (int i = 0 ; i < aoCrafts.Count; )
        {
            AyanurCraft _oCurrentCraft = aoCrafts[i];
            
            // Only first-level enabled crafts start a chain. i advances only when nothing is
            // removed, so no entry is skipped.
            if (_oCurrentCraft.getLevel() != 1 || !_oCurrentCraft.isEnabled())
            {
	            aoCrafts.RemoveAt(i);
            }
            else
            {
		        ++i;
            }
        }

        Dictionary<int, Block> aoBlocks = new Dictionary<int, Block>();

        foreach (var oAyanurCraft in aoCrafts)
        {
            var iBlockUnlock = oAyanurCraft.getBlockUnlock();
            if (aoBlocks.ContainsKey(iBlockUnlock))
            {
                // The copy shares its list with the stored Block, so add reaches the dictionary
                // entry.
                var aoBlock = aoBlocks[iBlockUnlock];
                aoBlock.add(oAyanurCraft);
            }
            else
            {
                aoBlocks.Add(iBlockUnlock, new Block((oAyanurCraft)));
            }
        }

        var iBlockNumber = -1;
        // Blocks are activated in ascending unlock order. For example, costs 0, 100 and 250 go to
        // blocks 0, 1 and 2.
        foreach (var oAyanurBlock in aoBlocks.OrderBy(pair => pair.Value.m_iUnlock).Select(pair => pair.Value))
        {
	        iBlockNumber++;
	        m_aoBlocks[iBlockNumber].gameObject.SetActive(true);
	        m_aoBlocks[iBlockNumber].init(oAyanurBlock.m_aoCrafts[0].getBlockUnlock());
        }

        // Computed before the cards are built, so init can pass the current total to each card.
        calculateTotalStrandsOfTimeSpent();
        iBlockNumber = -1;
        foreach (var pair in aoBlocks.OrderBy(pair => pair.Value.m_iUnlock))
        {
	        AyanurCraft oAyanurCraft;
	        iBlockNumber += 1;
	      
	        //Bucle para atras de los AyanurCrafts de un bloque
	        var oBlock = m_aoBlocks[iBlockNumber];
	        // Crafts are walked from last to first and each card is moved to first sibling, so the
	        // final order matches the group order.
	        for(var i = (pair.Value.m_aoCrafts.Count-1);i >= 0 ;i--)
	        {
		        oAyanurCraft = pair.Value.m_aoCrafts[i];
                AyanurCraft oAyanurCraftAux2 = oAyanurCraft;             
                
                    
    		        //Bucle para adelante
		            if (DataManager.SaveDataProgression.m_asAyanurCraftsBought.Contains(oAyanurCraft.ID))
		            {
			            oAyanurCraftAux2 = oAyanurCraft.getUpgrade();
		            }
		            else
		            {
                        while (oAyanurCraft.hasUpgrade())
                        {
                            oAyanurCraft = oAyanurCraft.getUpgrade();

                            if (DataManager.SaveDataProgression.m_asAyanurCraftsBought.Contains(oAyanurCraft.ID))
                            {
                                oAyanurCraftAux2 = oAyanurCraft.getUpgrade();
                                break;
                            }
                        }
		            }
            
                
		        var oGo = m_oContinuumForgeUIItemPool.getPoolObject();
		        ContinuumFogeUIItem oItem = oGo.GetComponent<ContinuumFogeUIItem>();
		        oItem.transform.SetParent(oBlock.transform);
		        // Combined with the reverse loop, this keeps the cards in list order.
		        oItem.transform.SetAsFirstSibling();
		        oItem.init(oAyanurCraftAux2, m_iTotalStrandsOfTimeSpent);
		        oItem.gameObject.SetActive(true);
		        m_aoItems.Add(oItem);
	        }									      
        }

        // DEACTIVATE REST OF BLOCKS
		for (int i = iBlockNumber + 1; i < m_aoBlocks.Length; i++)
		{
			  // Blocks beyond the number of unlock groups stay hidden.
			  m_aoBlocks[i].gameObject.SetActive(false);
		}
	}
        
	//--------------------------------------------------------------
	public void	updateItems()
	{
		// Returns after the first clicked card, so at most one purchase or refusal happens per
		// frame.
		for (int i = 0; i < m_aoItems.Count ; i++)
		{
			ContinuumFogeUIItem oItem = m_aoItems[i];
			if (oItem.hasBeenBoughtThisFrame())
			{
				if (oItem.canBeBought())
				{
					string rNewCraftID = oItem.getCraft().ID;
                    string rPreviousCraftID = oItem.getCraft().getPrevious().ID;
                    // The previous tier's ID and thread instance are replaced by the new ones,
                    // which keeps one entry per chain in the save.
                    DataManager.SaveDataProgression.m_asAyanurCraftsBought.Remove(rPreviousCraftID);
                    SceneSingleton<GameCommon>.Instance.removeThreadInstance(rPreviousCraftID);
					DataManager.SaveDataProgression.m_asAyanurCraftsBought.Add(rNewCraftID);
					SceneSingleton<GameCommon>.Instance.createThreadInstance(SceneSingleton<ContentManager>.Instance.getAyanurCraft(rNewCraftID));

					// Must run before updateVisuals, which passes the new total to every card and
					// reevaluates tier locks.
					calculateTotalStrandsOfTimeSpent();

					int iPrice = oItem.getCraft().getPrice();
					DataManager.SaveDataProgression.m_iStrandsOfTime -= iPrice;
					SceneSingleton<ManagementUI>.Instance.m_oStrandsOfTime.animate(-iPrice);

					// Cards whose craft is now bought move on to their upgrade.
					updateVisuals();

					oItem.setupTexts();
                    return;
				}
				else
				{
					PopUpManager.instantiatePopUpMessage(Utils.getTranslation("cantBuyMessage", "forge"));
					return;
				}
			}
		}
	}

	//--------------------------------------------------------------
	private void	updateVisuals()
	{
		SceneSingleton<ManagementUI>.Instance.updateTexts();

		for (int i = 0; i < m_aoItems.Count ; i++)
		{
			ContinuumFogeUIItem oItem = m_aoItems[i];
			string rCraftID = oItem.getCraft().ID;
			if (DataManager.SaveDataProgression.m_asAyanurCraftsBought.Contains(rCraftID))
			{
				AyanurCraft oAyanurCraft = oItem.getCraft().getUpgrade();
				oItem.init(oAyanurCraft, m_iTotalStrandsOfTimeSpent);
			}
			oItem.update(m_iTotalStrandsOfTimeSpent);
		}
	}

	//--------------------------------------------------------------
	private void	calculateTotalStrandsOfTimeSpent()
	{
		// For each bought craft, the price is added for it and for every earlier tier until a
		// craft's previous has its own ID. Example: tiers priced 10, 20 and 40 with the second
		// bought give 30.
		m_iTotalStrandsOfTimeSpent		= 0;
		
		foreach (AyanurCraft oAyanurCraftAux in SceneSingleton<ContentManager>.Instance.m_aoAllAyanurCrafts)
		{
			AyanurCraft oAyanurCraft = oAyanurCraftAux;
			string rCraftID = oAyanurCraft.ID;
			if (DataManager.SaveDataProgression.m_asAyanurCraftsBought.Contains(rCraftID))
			{
				m_iTotalStrandsOfTimeSpent += oAyanurCraft.getPrice();

				// PRICES OF PREVIOUS AYANUR CRAFTS
				while (oAyanurCraft.getPrevious().ID != oAyanurCraft.ID)
				{
					oAyanurCraft = oAyanurCraft.getPrevious();
					m_iTotalStrandsOfTimeSpent += oAyanurCraft.getPrice();
				}
			}
		}

		// Every tier block is updated with the new total, so locks change right after a purchase.
		foreach (ContinuumForgeBlock oBlock in m_aoBlocks)
        {
            oBlock.setRequirement(m_iTotalStrandsOfTimeSpent);
        }
	}
}
