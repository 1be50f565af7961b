using UnityEngine;
using System.Linq;
namespace GartaNix
{
	class Coppa
	{
		/// <summary>
		/// The numbers in the comments are the stored enum values; keep them if values are compared
		/// or persisted elsewhere.
		/// </summary>
		public enum COPPA_FLOW
		{
			UNCHECKED = 0,	//0
			NORMAL,			//1
			COPPA,			//2
			SHOW_AGEGATE, 	//3
			BLOCKED,
		}
		protected  static int minAge = 13;
		protected  static int minAgeEU = 16;
		protected static string[] coppaCountryUS = new string[]{"US", //United States
			"AS", //American Samoa
			"UM", //United States Minor Outlying Islands
			"VI", //United States Virgin Islands
			"GU", //Guam
			"MP", //Nothern Mariana Islands
			"PR", //Puerto Rico
		};

		protected static string[] coppaCountryEU = new string[]{"AT", //Austria 
			"BE", //Belgium 
			"BG", //Bulgaria 
			"IC", //Canary Islands 
			"BQ", //CaribbeanNetherlands 
			"HR", //Croatia 
			"CY", //Cyprus 
			"CZ", //Czech Republic 
			"DK", //Denmark 
			"EE", //Estonia 
			"FO", //Faroe Islands 
			"FI", //Finland 
			"FR", //France 
			"PF", //French Polynesia 
			"TF", //French Southern and Antarctic Lands 
			"DE", //Germany 
			"GR", //Greece 
			"GP", //Guadeloupe 
			"HU", //Hungary 
			"IE", //Ireland 
			"IT", //Italy 
			"LV", //Latvia 
			"LT", //Lithuania 
			"LU", //Luxembourg 
			"MT", //Malta 
			"MQ", //Martinique 
			"NL", //Netherlands 
			"NC", //New Caledonia 
			"PL", //Poland 
			"PT", //Portugal 
			"RE", //Réunion 
			"RO", //Romania 
			"SX", //Sint Maarten 
			"SK", //Slovakia 
			"SI", //Slovenia 
			"ES", //Spain 
			"BL", //Saint Barthélemey 
			"MF", //Saint Martin 
			"PM", //Saint Pierre and Miquelon 
			"SE", //Sweden 
			"GB", //United Kingdom 
			"WF", //Wallis and Futuna

		};

		protected static string[] coppaBlockedCountryEU = new string[]{
			"IT", //Italy 
			"DE", //Germany  
			"GB", //United Kingdom 
			"UK", //United Kingdom 		
		};

		private static COPPA_FLOW coppaStatus = COPPA_FLOW.UNCHECKED;

		public static COPPA_FLOW GetCoppaFlow()
		{

			// A compliance flag already set on the wrapper takes priority over the age and country
			// rules.
			if(Singleton<LoopWrapper>.Instance.GetCompliantType() != LoopWrapper.COMPLIANT_TYPE.NOT_SET)
			{
				SetIsCompliant(Singleton<LoopWrapper>.Instance.GetCompliantType());
				return coppaStatus;
			}

			// The status is recomputed only while unknown or waiting on the age gate; any other
			// result is kept for the session.
			if (coppaStatus == COPPA_FLOW.UNCHECKED || coppaStatus == COPPA_FLOW.SHOW_AGEGATE)
			{
				uint age = Singleton<LoopWrapper>.Instance.GetAge();
				string country = Singleton<LoopWrapper>.Instance.GetCountryCode();
				country = country.ToUpper();

				// Blocked countries are checked first because IT, DE and GB also appear in the EU
				// list and would otherwise get COPPA.
				if (coppaBlockedCountryEU.Contains(country) && age > 0 && age < minAgeEU)
				{
					coppaStatus = COPPA_FLOW.BLOCKED;
				}
				else if (coppaCountryUS.Contains(country) && age > 0 && age < minAge) //COPPA rule
				{
					coppaStatus = COPPA_FLOW.COPPA;
				}
				else if (coppaCountryEU.Contains(country) && age > 0 && age < minAgeEU) //COPPA rule
				{ 
					coppaStatus = COPPA_FLOW.COPPA;
				}
				else if (age == 0)
				{
					//Age Gate not shown yet	
					coppaStatus = COPPA_FLOW.SHOW_AGEGATE;
				}
				else
				{
					coppaStatus = COPPA_FLOW.NORMAL;
				}
			}

			return coppaStatus;
		}

		public static int GetMinAge()
		{
			string country = Singleton<LoopWrapper>.Instance.GetCountryCode();
			country = country.ToUpper();

			if(coppaCountryEU.Contains(country) || coppaBlockedCountryEU.Contains(country))
			{
				return minAgeEU;
			}
			return minAge;

		}
		
		public static bool ShouldDisplayCoppaMessage()
		{
			bool result=false;
			if(GetCoppaFlow() == COPPA_FLOW.COPPA)
			{
				uint age = Singleton<LoopWrapper>.Instance.GetAge();
				uint ageFromBirthday = Singleton<LoopWrapper>.Instance.GetAgeFromBirthday();
				string country = Singleton<LoopWrapper>.Instance.GetCountryCode();
				country = country.ToUpper();
				// A difference between the stored age and the age from the birthday means the
				// player has had a birthday since it was saved.
				if(age != ageFromBirthday)
				{
					if ((coppaCountryUS.Contains(country) && ageFromBirthday >= minAge) || //COPPA rule
						(coppaCountryEU.Contains(country) && ageFromBirthday >= minAgeEU)) //COPPA rule
					{ 
						// True only for a player who has reached the regional minimum age, for
						// example a US player going from 12 to 13.
						result = true;
					}
					// Syncs the stored age so the message shows only once per change.
					Singleton<LoopWrapper>.Instance.UpdateAgeFromBirthday();
				}
			}
			return result;
		}

		public static void SetAge(uint age)
		{
			string country = Singleton<LoopWrapper>.Instance.GetCountryCode();
			country = country.ToUpper();
			if ((coppaCountryUS.Contains(country) && age > 0 && age < minAge) || //COPPA rule
				(coppaCountryEU.Contains(country) && age > 0 && age < minAgeEU)) //COPPA rule				
			{ 
				// Under-age players keep an age of 0 in the wrapper while the real age is written
				// to the save file.
				Singleton<LoopWrapper>.Instance.SetAge(0);
				Singleton<LoopWrapper>.Instance.WriteAgeToSaveFile(age);
			}
			else
			{
				Singleton<LoopWrapper>.Instance.SetAge(age);
			}
		}

		public static bool isEUCountry()
		{
			string country = Singleton<LoopWrapper>.Instance.GetCountryCode();
			country = country.ToUpper();
			return coppaCountryEU.Contains(country);	
		}

		public static bool isUSCountry()
		{
			string country = Singleton<LoopWrapper>.Instance.GetCountryCode();
			country = country.ToUpper();
			return coppaCountryUS.Contains(country);	
		}

		public static void SetIsCompliant(LoopWrapper.COMPLIANT_TYPE value)
		{
			if(value == LoopWrapper.COMPLIANT_TYPE.TRUE)
			{
				coppaStatus = COPPA_FLOW.NORMAL;
			}
			else
			{
				string country = Singleton<LoopWrapper>.Instance.GetCountryCode();
				country = country.ToUpper();
				// A non-compliant player is blocked in the blocked EU countries and restricted
				// everywhere else.
				if (coppaBlockedCountryEU.Contains(country))
				{
					coppaStatus = COPPA_FLOW.BLOCKED;
				}
				else
				{
					coppaStatus = COPPA_FLOW.COPPA;
				}
			}
		}

		public Coppa()
		{
		}
	}
}
