using UnityEngine;
using System;
using TMPro;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using RiftAnalytics;

public class SaveConsoleCommand: ConsoleCommand
{
	public SaveConsoleCommand() { }
	public SaveConsoleCommand(TextMeshProUGUI _oInfoDisplayTMP) : base(_oInfoDisplayTMP) { }
	/**
	 * @biref Executes the save command
	 */
	public override void execute()
	{
		SceneSingleton<DataManager>.Instance.m_bSaveForbidden = false;
		writeLine("Game saved");
	}
	/**
	 * @brief Inputs must be: save
	 */
	public override bool isInputValid(string _sInput)
	{
		// Splitting on a single space keeps empty tokens. Doubled or trailing spaces therefore
		// change the token count, and the input is rejected. All token checks here are
		// case-sensitive.
		string[] asInput = _sInput.Split(" ");
		return asInput.Length == 1 && asInput[0] == "save";
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "save";
		string sHelp = "Saves game state";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "save" };
	}
}

public class LoadConsoleCommand : ConsoleCommand
{
	public LoadConsoleCommand() { }
	public LoadConsoleCommand(TextMeshProUGUI _oInfoDisplayTMP) : base(_oInfoDisplayTMP) { }
	/**
	 * @biref Executes the LoadConsoleCommand command
	 */
	public override void execute()
	{
		SceneSingleton<DataManager>.Instance.load();
		writeLine("Game loaded");
	}
	/**
	 * @brief Inputs must be: load
	 */
	public override bool isInputValid(string _sInput)
	{
		string[] asInput = _sInput.Split(" ");
		return asInput.Length == 1 && asInput[0] == "load";
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "load";
		string sHelp = "Loads game state";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "load" };
	}
}

public class SetRuneCrystalLevelTo : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		int iLevel = parseInt(m_asInput[4]);
	}
	/**
	 * @brief Inputs must be: set crystal rune lvl [integer]
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 5 &&
			m_asInput[0] == "set" &&
			m_asInput[1] == "crystal" &&
			m_asInput[2] == "rune" &&
			m_asInput[3] == "lvl" &&
			parseInt(m_asInput[4]) != -1;
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "set crystal rune lvl [integer]";
		string sHelp = "Level up crystal up to the given level";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "crystal", "lvl", "rune" };
	}
}

/**
 * @brief A command to increase resources
 */
public class GainResources : ConsoleCommand
{
	/// <summary>
	/// Only these items can be added. Their enum names, lowercased, are the accepted resource
	/// words.
	/// </summary>
	emItem[] aoItems = {
		emItem.Gold, emItem.Food, emItem.Booze,
		emItem.Wood, emItem.Herbs, emItem.Scrap,
		emItem.EarthglassPieces, emItem.StrandsOfTime
	};
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		int iAmount = parseInt(m_asInput[3]);
		GameCommon.CurrentRun.addMaterials(getItemType(m_asInput[2]), iAmount);
	}
	/**
	 * @brief Inputs must be: add resource [resource] [integer]
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 4 &&
			m_asInput[0] == "add" &&
			m_asInput[1] == "resource" &&
			isResource() &&
			parseInt(m_asInput[3]) != -1;
	}
	/**
	 * @brief Checks that the given input string is a resource
	 */
	bool isResource()
	{
		string sResource = m_asInput[2];
		for (int i = 0; i < aoItems.Length; i++)
			if (sResource == aoItems[i].ToString().ToLower())
				return true;
		return false;
	}
	/**
	 * @brief Get the type of the resource
	 */
	emItem getItemType(string _sType)
	{
		string sResource = m_asInput[2];
		for (int i = 0; i < aoItems.Length; i++)
			if (sResource == aoItems[i].ToString().ToLower())
				return aoItems[i];
		return emItem.Gold;
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "add resource [resource] [integer]";
		string sHelp = "Adds resources";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "add", "resource" };
	}
}

public class AnalyticsSOSMessage : ConsoleCommand
{
	public override void execute()
	{
		SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new sos_message(formMessage()));
		// handleRiftEvent is called in both cases. The flag only chooses which line is printed
		// here.
		if(DataManager.SaveDataOptions.m_bSendAnalyticsData)
			writeLine("SOS Message sent to amplitude");
		else
			writeLine("Amplitude data send is disabled");
	}
	/// <summary>
	/// Only the "sos" keyword is lowercased. The message keeps its case. Input such as "sos"
	/// followed only by spaces yields a whitespace-only message and is rejected.
	/// </summary>
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return 
			m_asInput.Length > 1 &&
			m_asInput[0].ToLower() == "sos" &&
			!string.IsNullOrWhiteSpace(formMessage());
	}
	/**
	 * @brief Forms the message from given inputs.
	 * @return string
	 */
	string formMessage()
	{
		// Create the SOS message, starts from 1 to skip the "sos" keyword.
		string sMessage = "";
		// Rejoins the tokens after "sos" with single spaces. For example, "sos lost in cave" gives
		// "lost in cave".
		for (int i = 1; i < m_asInput.Length; i++)
		{
			sMessage += m_asInput[i];
			if (i < m_asInput.Length - 1)
				sMessage += " ";
		}
		return sMessage;
	}
	public override string getHelp()
	{
		string sCommand = "sos [message]";
		string sHelp = "Send a custom message to Amplitude server";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	public override string[] getKeyWords()
	{
		return new string[] { "sos", "amplitude" };
	}
}

public class IncreaseHunger : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Helpers.
		GameEntity oTarget = null;
		// Team 0 is searched. The isInCombat check in isInputValid is what makes m_aoTeams usable
		// here.
		GameEntity[] aoEntities = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].getMembers().ToArray();
		string sTargetName = m_asInput[2];
		// Provided values.
		for (int i = 0; i < aoEntities.Length; i++)
		{
			GameEntity oEntity = aoEntities[i];
			// Filter by class name or entity name.
			if (oEntity.m_sClassKey.ToLower() == sTargetName ||
				oEntity.getName(false).ToLower() == sTargetName)
			{
				oTarget = oEntity;
				break;
			}
		}
		// Validate target
		if (oTarget == null)
		{
			writeLine("GameEntity " + sTargetName + " NOT found!");
			return;
		}
		if (oTarget.m_oCharacter == null)
		{
			writeLine("GameEntity " + sTargetName + " is NOT a valid target!");
			return;
		}
		// Increase hunger.
		oTarget.m_oCharacter.increaseHunger();
		// Heroes also re-evaluate their hungry status. Non-hero characters only get the hunger
		// increase.
		oTarget.m_oHero?.checkHungryStatus();

		writeLine("Hunger increased to " + sTargetName);
	}
	/**
	 * @brief Inputs must be: increase hunger [className]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 3 &&
			m_asInput[0] == "increase" &&
			m_asInput[1] == "hunger" &&
			StateMachineSingleton<CombatManager>.Instance.isInCombat();
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "increase hunger [className/entityName]";
		string sHelp = "Increase hunger status of a given member of the part";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "increase", "hunger" };
	}
}

public class SetAmplitudeNick : ConsoleCommand
{
	public override void execute()
	{
		byte[] sKey = Encryption.generateKeyFromString("Veltezo", 32);
		SceneSingleton<AnalyticsManager>.Instance.setGUID(m_asInput[2]);
		writeLine("Amplitude nick set to " + m_asInput[2]);
	}
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 3 &&
			m_asInput[0] == "set" &&
			m_asInput[1] == "nick";
	}
	public override string getHelp()
	{
		string sCommand = "set nick [name]";
		string sHelp = "Set a nick name to be identified in Amplitude";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	public override string[] getKeyWords()
	{
		return new string[] { "set", "nick", "amplitude" };
	}
}

public class AddCorruptionCommand : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Helpers.
		GameEntity oTarget = null; ;
		// Combat is checked here rather than in isInputValid. The command is therefore accepted
		// outside combat and replies "NOT in combat".
		if (!StateMachineSingleton<CombatManager>.Instance.isInCombat())
		{
			writeLine("NOT in combat");
			return;
		}
		GameEntity[] aoAllies = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].getMembers().ToArray();
		// Argument order is value first, then target: "add corruption 3 knight".
		string sTargetName = m_asInput[3];
		int iAmount;
        // Filter by class name or entity name.
        for (int i = 0; i < aoAllies.Length; i++)
        {
            GameEntity oAlly = aoAllies[i];
			// Filter by class name or entity name.
			if (oAlly.m_sClassKey.ToLower() == sTargetName ||
				oAlly.getName(false).ToLower() == sTargetName)
			{
				oTarget = oAlly;
				break;
			}
		}
		// Validate target
		if (oTarget == null)
		{
			writeLine("GameEntity " + sTargetName + " NOT found!");
			return;
		}
		if (oTarget.m_oCharacter == null)
		{
			writeLine("GameEntity " + sTargetName + " is NOT a valid target!");
			return;
		}
		// Add corruption.
		iAmount = parseInt(m_asInput[2]);
		oTarget.m_oHero.addBlight(iAmount, false);
		writeLine(string.Format("Corruption increased by {0} to {1}", iAmount, sTargetName));
	}
	/**
	 * @brief Inputs must be: add corruption [value] [className]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 4 &&
			m_asInput[0] == "add" &&
			m_asInput[1] == "corruption" &&
			isStringParsedAsInt(m_asInput[2]);
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "add corruption [value] [className/entityName]";
		string sHelp = "Add corruption to a given member of the part";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "add", "corruption" };
	}
}

public class GenerateNewMapCommand : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Generate the map.
		StateMachineSingleton<MapManager>.Instance.generateMap(true);
		// Log.
		writeLine(string.Format("New map generated with seed: {0}", RandomUtils.getRandoms()["MAP"].m_iSeed));
	}
	/**
	 * @brief Inputs must be: generate map
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 2 &&
			m_asInput[0] == "generate" &&
			m_asInput[1] == "map";
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "generate map";
		string sHelp = "Generate a new map";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "generate", "map" };
	}
}

public class AddActionPointCommand : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Helpers.
		GameEntity oTarget = null;
		if (!StateMachineSingleton<CombatManager>.Instance.isInCombat())
		{
			writeLine("NOT in combat");
			return;
		}
		GameEntity[] aoAllies = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].getMembers().ToArray();
		// As with corruption, the amount is token 2 and the target is token 3.
		string sTargetName = m_asInput[3];
		int iAmount;
		// Filter by class name or entity name.
		for (int i = 0; i < aoAllies.Length; i++)
		{
			GameEntity oAlly = aoAllies[i];
			// Filter by class name or entity name.
			if (oAlly.m_sClassKey.ToLower() == sTargetName ||
				oAlly.getName(false).ToLower() == sTargetName)
			{
				oTarget = oAlly;
				break;
			}
		}
		// Validate target
		if (oTarget == null)
		{
			writeLine("GameEntity " + sTargetName + " NOT found!");
			return;
		}
		if (oTarget.m_oCharacter == null)
		{
			writeLine("GameEntity " + sTargetName + " is NOT a valid target!");
			return;
		}
		// Add AP.
		iAmount = parseInt(m_asInput[2]);
		oTarget.m_oCombat.addAPs(iAmount);
		writeLine(string.Format("AP increased by {0} to {1}", iAmount, sTargetName));
	}
	/**
	 * @brief Inputs must be: add ap [value] [className]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 4 &&
			m_asInput[0] == "add" &&
			m_asInput[1] == "ap" &&
			isStringParsedAsInt(m_asInput[2]);
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "add ap [value] [className/entityName]";
		string sHelp = "Add action points to a given member of the party";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "add", "ap" };
	}
}

public class ObtainUnlock : ConsoleCommand
{
	/**
	 * @biref Executes the unlock command
	 */
	public override void execute()
	{
		// Helpers.
		Unlockable[] aoUnlocks = SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks.ToArray();
		// Compose the unlock name.
		string sUnlockName = "";
		// Tokens from index 2 on are joined with single spaces to form the unlock name. The name
		// is compared against lowercased unlock names.
		for(int i=2; i<m_asInput.Length; i++)
		{
			sUnlockName += m_asInput[i];
			// Only add space if not last one.
			if (i < m_asInput.Length - 1)
				sUnlockName += " ";
		}
		// Check unlock exists.
		string sUnlockId = "";
		Unlockable oUnlock = null;
		// Only unlocks not already listed in m_asUnlocks are searched.
		for (int i = 0; i < aoUnlocks.Length; i++)
		{
			oUnlock = aoUnlocks[i];
			// Is it obtained?
			if (!DataManager.SaveDataProgression.m_asUnlocks.Contains(oUnlock.ID))
			{
				// Is the name matching?
				if (oUnlock.getName().ToLower() == sUnlockName)
				{
					sUnlockId = oUnlock.ID;
					sUnlockName = oUnlock.getName();
					break;
				}
			}
		}
		// Validate the unlock.
		if (Utils.isNullOrEmpty(sUnlockId))
		{
			// Obtained?
			if (DataManager.SaveDataProgression.m_asUnlocks.Contains(sUnlockId))
				writeLine(oUnlock.name + " already obtained!");
			else // Not found?
				writeLine(sUnlockName + " not found!");
		}
		else // our case...
		{
			// The ID is appended to the saved progression list. The refresh below runs on every
			// path, including when nothing was added.
			DataManager.SaveDataProgression.m_asUnlocks.Add(sUnlockId);
			// Log.
			writeLine(oUnlock.name + " obtained");
		}
		// Update the active alterations in GameCommon.
		SceneSingleton<GameCommon>.Instance.getObtainedUnlocks();
	}
	/**
	 * @brief Inputs must be: obtain unlock [unlockName]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length > 2 &&
			m_asInput[0] == "obtain" &&
			m_asInput[1] == "unlock";
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "obtain unlock [unlockName]";
		string sHelp = "Obtain an unlock";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "add", "ap" };
	}
}

public class PrintUnlocks : ConsoleCommand
{
	/**
	 * @biref Executes the print unlocks command
	 */
	public override void execute()
	{
		// Helpers.
		Unlockable[] aoUnlocks = SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks.ToArray();
		string sAllUnlocks = "";
		// Create the message out of all unlockables.
		for (int i=0; i< aoUnlocks.Length; i++)
		{
			Unlockable oUnlock = aoUnlocks[i];
			sAllUnlocks += oUnlock.getName();
			// Add comma?
			if (i < aoUnlocks.Length - 1)
				sAllUnlocks += ", ";
		}
		// Log.
		writeLine(sAllUnlocks);
	}
	/**
	 * @brief Inputs must be: print unlocks
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 2 &&
			m_asInput[0] == "print" &&
			m_asInput[1] == "unlocks";
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "print unlocks";
		string sHelp = "Print all unlocks";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "print", "unlocks" };
	}
}

public class PrintEnum: ConsoleCommand
{
	System.Type[] aoEnumList = {
		typeof(eStatus),
		typeof(eDurationType),
		typeof(emItem)
	};
	/**
	 * @biref Executes the print enum command
	 */
	public override void execute()
	{
		System.Type oType = getType();
		// Helpers.
		string sEnumeration = "";
		// Create the message out of all enum values.
		foreach(var iVal in Enum.GetValues(oType))
		{
			sEnumeration += Enum.ToObject(oType, iVal).ToString();
			sEnumeration += ", ";
		}
		// Drops the trailing ", ". For example, "Gold, Food, " becomes "Gold, Food". This relies
		// on the enum having at least one value.
		sEnumeration = sEnumeration.Substring(0, sEnumeration.Length - 2);
		// Log.
		writeLine(sEnumeration);
	}
	/**
	 * Gets the system type from the enumeration list.
	 */
	System.Type getType()
	{
		foreach (var sType in aoEnumList)
			if(m_asInput[1] == sType.ToString().ToLower())
				return sType;
		return null;
	}
	/**
	 * @brief Inputs must be: print [enum]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 2 &&
			m_asInput[0] == "print" &&
			getType() != null;
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "print [enum]";
		string sHelp = "Print all values of a given enum";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "print", "enum" };
	}
}

public class SetKillCountCommand : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Helpers.
		GameEntity[] aoGameEntities = SceneSingleton<ContentManager>.Instance.m_aoAllGameEntities.ToArray();
		GameEntity oEntity = null;
		// Do it!
		for (int i = 0; i < aoGameEntities.Length; i++)
		{
			// Only the class key is matched, lowercased, against the argument as typed. The first
			// match wins.
			if (aoGameEntities[i].m_sClassKey.ToLower() == m_asInput[3])
			{
				oEntity = aoGameEntities[i];
				break;
			}
		}
		if(oEntity == null)
		{
			writeLine("Entity " + m_asInput[3] + " could not be found");
			return;
		}
		// Save data.
		DataManager.SaveDataProgression.m_dEntitySeen[oEntity.ID] = true;
		DataManager.SaveDataProgression.m_dEnemyKilled[oEntity.ID] = parseInt(m_asInput[4]);
		// Log.
		writeLine(string.Format("Entity {0} kill count set to {1}", m_asInput[3], parseInt(m_asInput[4])));
	}
	/**
	 * @brief Inputs must be: set kill count [className][value]
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 5 &&
			m_asInput[0] == "set" &&
			m_asInput[1] == "kill" &&
			m_asInput[2] == "count" &&
			m_asInput[3] != "all" &&
			isStringParsedAsInt(m_asInput[4]);
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "set kill count [entityName] [value]";
		string sHelp = "Set the amount of enemies killed";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "set", "kill", "count", "enemy" };
	}
}

public class SetAllKillCountCommand : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Do it!
		GameEntity[] aoGameEntities = SceneSingleton<ContentManager>.Instance.m_aoAllGameEntities.ToArray();
		foreach (var oEntity in aoGameEntities)
		{
			DataManager.SaveDataProgression.m_dEntitySeen[oEntity.ID] = true;
			DataManager.SaveDataProgression.m_dEnemyKilled[oEntity.ID] = parseInt(m_asInput[4]);
		}
		// Log.
		writeLine(string.Format("Entities {0} kill count set to {1}", m_asInput[3], parseInt(m_asInput[4])));
	}
	/**
	 * @brief Inputs must be: set kill count all[value]
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 5 &&
			m_asInput[0] == "set" &&
			m_asInput[1] == "kill" &&
			m_asInput[2] == "count" &&
			m_asInput[3] == "all" &&
			isStringParsedAsInt(m_asInput[4]);
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "set kill count all [value]";
		string sHelp = "Set the amount of all enemies killed";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "set", "kill", "count", "enemies", "all"};
	}
}

public class AddStatus : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Helpers.
		GameEntity oTarget = null;
		GameEntity[] aoEntities;
		// Combat takes priority. The campfire members are used only outside combat, and any other
		// context is refused.
		if (StateMachineSingleton<CombatManager>.Instance.isInCombat())
			aoEntities = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].getMembers().ToArray();
		else if (SceneSingleton<Campfire>.Instance.isInCampfire())
            aoEntities = SceneSingleton<Campfire>.Instance.m_aoMembers.ToArray();
        else
        {
			writeLine("NOT in combat and NOT in campfire");
			return;
		}
		string sTargetName = m_asInput[2];
		// Provided values.
		for (int i = 0; i < aoEntities.Length; i++)
		{
			GameEntity oEntity = aoEntities[i];
			// Filter by class name or entity name.
			if (oEntity.m_sClassKey.ToLower() == sTargetName ||
				oEntity.getName(false).ToLower() == sTargetName)
			{
				oTarget = oEntity;
				break;
			}
		}
		// Validate target
		if (oTarget == null)
		{
			writeLine("GameEntity " + sTargetName + " NOT found!");
			return;
		}
		if (oTarget.m_oCharacter == null)
		{
			writeLine("GameEntity " + sTargetName + " is NOT a valid target!");
			return;
		}
		// Define desired status.
		ImpassStatus oStatus = SceneSingleton<Rift.Console>.Instance.StatusPrefab;
		eStatus eStatus = getMatch<eStatus>(m_asInput[1]);
		int iDuration = parseInt(m_asInput[4]);
		eDurationType eDurationType = getMatch<eDurationType>(m_asInput[3]);
		int iLevel = parseInt(m_asInput[5]);
        // Setup status
        oStatus.m_eStatus = eStatus;
        oStatus.m_iDuration = iDuration;
        oStatus.m_eDurationType = eDurationType;
        oStatus.setLevel(iLevel);
		// Apply status.
		oTarget.m_oModifiers.addStatus(oStatus);
		// Log.
		writeLine(eStatus.ToString() + " applied to " + sTargetName);
	}
	/**
	 * @brief Inputs must be: add [statusString] [className] [durationTypeString][duration][level]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		// Token layout: 1 status, 2 target, 3 duration type, 4 duration, 5 level. The status and
		// duration-type names must match the enum names as isFrom accepts them.
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 6 &&
			m_asInput[0] == "add" &&
			isFrom<eStatus>(m_asInput[1]) &&
			isFrom<eDurationType>(m_asInput[3]) &&
			isStringParsedAsInt(m_asInput[4]) &&
			isStringParsedAsInt(m_asInput[5]);
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "add [status] [className/entityName] [durationType] [duration] [level]";
		string sHelp = "Add status to a given entity";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "add", "status" };
	}
}

public class SetCombatUI : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		bool bActive = parseStringAsBoolean(m_asInput[3]);
		// Get all GameEntityUI.
		GameEntityUI[] aoUIs = GameObject.FindObjectsByType<GameEntityUI>(FindObjectsInactive.Include, FindObjectsSortMode.None);
		// Set their active state.
		for (int i=0; i< aoUIs.Length; i++)
			aoUIs[i].gameObject.SetActive(bActive);
		// End turn button.
		SceneSingleton<CombatUI>.Instance.m_oEndTurn.gameObject.SetActive(bActive);
		// Log.
		string sEnabled = bActive ? "active" : "inactive";
		writeLine("Combat UI " + sEnabled);
	}
	/**
	 * @brief Inputs must be: show combat ui [boolean]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 4 &&
			m_asInput[0] == "show" &&
			m_asInput[1] == "combat" &&
			m_asInput[2] == "ui" &&
			isStringParsedAsBoolean(m_asInput[3]) &&
			StateMachineSingleton<CombatManager>.Instance.isInCombat();
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "show combat ui [boolean]";
		string sHelp = "Show/Hide combat UI";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "show", "combat", "ui" };
	}
}

public class SimulateEndTurnPressed : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// End turn.
		StateMachineSingleton<CombatManager>.Instance.endTurnPressed();
		// The console is hidden right after the turn ends so it does not stay over the combat
		// view.
		SceneSingleton<Rift.Console>.Instance.hideConsole();
		// Log.
		writeLine("End turn button pressed");
	}
	/**
	 * @brief Inputs must be: end turn
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 2 &&
			m_asInput[0] == "end" &&
			m_asInput[1] == "turn" &&
			StateMachineSingleton<CombatManager>.Instance.isInCombat();
	}
	/**
	 * @brief Gets the help information to be printed.
	 */
	public override string getHelp()
	{
		string sCommand = "end turn";
		string sHelp = "Simulae end turn button pressed";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter.
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "show", "combat", "ui" };
	}
}

public class DamageAll : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Helpers.
		int iTeam = m_asInput[3] == "ally" ? 0 : 1;
		GameEntity[] aoEnemies = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[iTeam].getMembers().ToArray();
		float fDamage = parseFloat(m_asInput[1]);
		// Do damage.
		for (int i = 0; i < aoEnemies.Length; i++)
			aoEnemies[i].m_oCombat.receiveHit(fDamage, Vector2.zero, true, Attack.eHitType.Normal);
		// Log.
		string sTeam = m_asInput[3] == "ally" ? "allies" : "enemies";
		writeLine(string.Format("{0} damage dealt to all {1}", fDamage, sTeam));
	}
	/**
	 * @brief Inputs must be: damage [value] all [enemy]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		if (
			m_asInput.Length == 4 &&
			m_asInput[0] == "damage" &&
			m_asInput[2] == "all" &&
			isStringParsedAsInt(m_asInput[1]))
		{
			if(m_asInput[3] == "ally" || m_asInput[3] == "enemy")
				return StateMachineSingleton<CombatManager>.Instance.isInCombat();
		}
		return false;
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "damage [value] all [ally/enemy]";
		string sHelp = "Inflict damage to all allies or enemies";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "damage", "all", "combat" };
	}
}

public class DamageEntity : ConsoleCommand
{
	/**
	* @biref Executes the command
	*/
	public override void execute()
	{
		// Helpers.
		List<GameEntity> aoEntities = new List<GameEntity>();
		aoEntities.AddRange(StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].getMembers());
		aoEntities.AddRange(StateMachineSingleton<CombatManager>.Instance.m_aoTeams[1].getMembers());
		float fDamage = parseFloat(m_asInput[1]);
		string sTargetName = "";
		// Helper to compose the target name.
		for (int i = 2; i < m_asInput.Length; i++)
			sTargetName += " " + m_asInput[i];
		// The target name is rebuilt from token 2 onward with single spaces, and the leading space
		// is then cut off. For example, "damage 10 dark knight" gives "dark knight". Length >= 3
		// guarantees at least one token, so the Substring never runs on an empty string.
		sTargetName = sTargetName.Substring(1);
		// Do damage.
		for (int i = 0; i < aoEntities.Count; i++)
		{
			var oEntity = aoEntities[i];
			// Only the class key is compared, not the display name. Every matching entity in both
			// teams is hit, not just the first.
			if (oEntity.m_sClassKey.ToLower() != sTargetName)
				continue;
			oEntity.m_oCombat.receiveHit(fDamage, Vector2.zero, true, Attack.eHitType.Normal);
		}
		// Log.
		writeLine(string.Format("{0} damage dealt to {1}", fDamage, sTargetName));
	}
	/**
	 * @brief Inputs must be: damage [value] [entityClass]
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		// "damage 5 all enemy" also fits this pattern. Here it would look for the class key "all
		// enemy".
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length >= 3 &&
			m_asInput[0] == "damage" &&
			isStringParsedAsInt(m_asInput[1]) &&
			StateMachineSingleton<CombatManager>.Instance.isInCombat();
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "damage [value] [entityClass]";
		string sHelp = "Inflict damage to a given entity";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "damage", "combat" };
	}
}

public class EquipAllCrystalRunes : ConsoleCommand
{
	/**
	 * @biref Executes the command
	 */
	public override void execute()
	{
		// Equip all Crystal Runes.
		CrystalRune[] aoRunes = SceneSingleton<ContentManager>.Instance.m_aoAllCrystalRunes.ToArray();
		for (int i = 0; i < aoRunes.Length; i++)
		{ 
			// Only attach those with rank 1 or lower.
			if (aoRunes[i].m_iRank <= 1)
			{
				if (!SceneSingleton<GameCommon>.Instance.getAllEquippedRunes().Contains(aoRunes[i]))
					SceneSingleton<GameCommon>.Instance.addEquippedRune(aoRunes[i]);
			}
		}
		// Apply effects.
		var aoMembers = StateMachineSingleton<CombatManager>.Instance.m_aoTeams[0].m_aoMembers.ToArray();
		// Each party member re-initializes its crystal runes so the newly equipped ones take
		// effect in the current combat. Members without m_oSkills are skipped.
		foreach (var oMember in aoMembers)
			oMember.m_oSkills?.initializeCrystalRunes();
		// Show to the user, only if there's a console.
		if (m_oInfoDisplayTMP != null)
			writeLine("All crystal runes equipped");
	}
	/**
	 * @brief Inputs must be: equip all crystal runes
	 * @return bool
	 */
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 4 &&
			m_asInput[0] == "equip" &&
			m_asInput[1] == "all" &&
			m_asInput[2] == "crystal" &&
			m_asInput[3] == "runes" &&
			StateMachineSingleton<CombatManager>.Instance.isInCombat();
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "equip all crystal runes";
		string sHelp = "Equip all crystal runes";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "equip", "crystal", "all", "runes" };
	}
}

public class EraseDataAndLoadMainMenu : ConsoleCommand
{
	/**
	 * @biref Executes the command
	 */
	public override void execute()
	{
		// Erase data.
		SceneSingleton<DataManager>.Instance.createEmptySaveData(true);
		// Log.
		writeLine("Game data deleted");
		// Destroy everything!
		foreach(var oInstance in GameObject.FindObjectsByType<DontDestroyOnLoad>(FindObjectsInactive.Include, FindObjectsSortMode.None))
			Utils.destroy(oInstance.gameObject);
		// Callback when load.
		SceneManager.sceneLoaded += onLoadScene;
		// Unlink states.
		StateMachineSingleton<GameStateManager>.Instance.unlinkSceneStates();
		// Load scene.
		SceneManager.LoadScene("intro_scene");
	}
	/**
	 * @brief Event when scene is loaded
	 */
	void onLoadScene(Scene _oScene, LoadSceneMode _oLoadSceneMode)
	{
		// Restore state.
		StateMachineSingleton<GameStateManager>.Instance.linkSceneStates();
		// Remove callback.
		SceneManager.sceneLoaded -= onLoadScene;
	}
	/**
	* @brief Inputs must be: reset game
	* @return bool
	*/
	public override bool isInputValid(string _sInput)
	{
		m_asInput = _sInput.Split(" ");
		return
			m_asInput.Length == 2 &&
			m_asInput[0] == "reset" &&
			m_asInput[1] == "game";
	}
	/**
	 * @brief Gets the help information to be printed
	 */
	public override string getHelp()
	{
		string sCommand = "reset game";
		string sHelp = "Erase game data and start all over again from main menu";
		return "<b>" + sCommand + "</b> : " + sHelp;
	}
	/**
	 * @brief A simple getter
	 */
	public override string[] getKeyWords()
	{
		return new string[] { "reset", "game", "data", "erase" };
	}
}
