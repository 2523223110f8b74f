/*
 * Holds localized text as public string fields, one per message key, and Localize reads a field by
 * its name through reflection. The tr helpers replace a single "{0}" placeholder in a given
 * string.
 */
using UnityEngine;
using System.Reflection;

public class Translation : MonoBehaviour {

	public string trString(string str, string replace1){
		return str.Replace("{0}", replace1);
	}

	public string trInt(string str, int intvalue1){
		return str.Replace("{0}", intvalue1.ToString());
	}

	/// <summary>
	/// Only one or two decimals have a fixed format; any other count logs an error and falls
	/// through to the default float ToString.
	/// </summary>
	public string trFloat(string str, float floatvalue1, int decimals = 1){
		if(decimals == 1)
			return str.Replace("{0}", floatvalue1.ToString("0.0"));
		else if(decimals == 2)
			return str.Replace("{0}", floatvalue1.ToString("0.00"));
		else
			Debug.LogError("unsupported number of decimals: "+decimals);

		return str.Replace("{0}", floatvalue1.ToString());
	}


	public string Localize(string messageKey)
	{
		System.Type type = typeof(Translation);

		try{
			// The key must exactly match a public instance field of this class, and InvokeMember
			// reads that field on this instance. An unknown key throws, which is caught below.
			string value = (string) type.InvokeMember(messageKey, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField, null, this, null);

			// Replace linebreaks
			value = value.Replace("\\n", System.Environment.NewLine);

			return value;
		}catch(System.Exception e){
			Debug.LogWarning("Translation::Localize - translation of '" + messageKey + "' caused exception " + e);
		}

		// Null is returned both for an unknown key and for a field whose value is null, since
		// Replace then throws and lands in the catch.
		return null;
	}

	// Language
	public string languageCode;
	public string languageNative;
	public string languageEnglish;

	// Menu
	public string simulateDay;
	public string populationInThousands;
	public string goldYieldPerDay;
	public string saveGame;
	public string resetGame;


	// Alerts
	public string conratulationsFirstUltimateConquest, conratulationsSecondUltimateConquest, conratulationsThirdUltimateConquest;
	public string warnChedirreanRetaliationFirstUltimateConquest, warnChedirreanRetaliationSecondUltimateConquest;
	public string conratulationsFirstConquest, adviseConquestMore;
	public string conratulationsArdaleanSideConquest, adviseGuardBorder, adviseConquestHarderInChedirrea, firstChedirreanConquest, adviseSoldierExpenseAndAvailability;
	public string informReachedBorderArea;
	public string informArmiesCommandedToBaseNeighbours, forRegainingArdaleanAreas, adviseMoveArmies;
	public string adviseMoveAllArmiesEveryDay;
	public string explainDiamonds;

	public string forUltimateConquest1, forUltimateConquest2, forUltimateConquest3;
	public string forEnduringMassAttack1;

	public string informAllArmiesVanished;
	public string adviceStayBehindWithSomeArmies;
	public string informChedirreanDiamondTransferAtEnghard;
	public string chedirreanDiamondTransferAtEnghardIntercepted;
	public string conratulationsAfterStoppingFirstMassAttack;
	public string enemyFocusingHeavilyOnThisArea, enemyFocusingMostHeavilyOnThisArea;
	public string adviseEnemyBaseLocation;
	public string adviseSaveMoneyBeforeAttack;
	public string kingHasNoticedPlayerEffort;
	public string titleGeneralOfHonorAvailable;
	public string youHaveAchievedTheUltimateRank;
	public string youCanContinueKickingAss;

	// Soldiers skill
	public string rookie;
	public string seasoned;
	public string veteran;
	public string elite;
	public string commando;
	public string hero;

	// Enemy difficulty
	public string low;
	public string medium;
	public string high;
	public string extreme;

	// Demo
	public string demoTextTapToSkip;
	public string demoTextPressButtonToSkip;
	public string demoText1;
	public string demoText2;
	public string demoText3;
	public string demoText4;
	public string demoText5;
	public string demoTextLoading;

	// IAP
	public string informPurchaseProcessed;
	public string informPurchaseFailed;
}
