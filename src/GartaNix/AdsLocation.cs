/*
 * Plain string constants, grouped by prefix: "enter_section_" and "exit_section_" entries,
 * "_banner" variants, and the bare "launch" and "resume". Only the string values travel at
 * runtime, and they do not always spell their identifiers: ENTER_SECTION_BOOSTER_MOTOBOT holds
 * "boostmotobot", and two values use upper-case "IGM". Because they are const, the values are
 * compiled into every caller, so changing one means rebuilding the code that uses it.
 */
using UnityEngine;

namespace GartaNix
{
	public class AdsLocation
	{
		public const string ENTER_SECTION_REVIVE_POPUP 			= "enter_section_revive_popup";
		public const string ENTER_SECTION_BOOSTER_MOTOBOT 		= "enter_section_boostmotobot";
		public const string ENTER_SECTION_BOOSTER_ENERGY 		= "enter_section_boostenergy";
		public const string ENTER_SECTION_MAIN_MENU_ENERGY 		= "enter_section_main_menu_energy";
		public const string EXIT_SECTION_ACHIEVEMENTS 			= "exit_section_achievements";
		public const string EXIT_SECTION_LEADERBOARDS 			= "exit_section_leaderboards";
		public const string EXIT_SECTION_RESULTS 				= "exit_section_results";
		public const string EXIT_SECTION_OPTIONS 				= "exit_section_options";
		public const string EXIT_SECTION_IGM 					= "exit_section_IGM";
		public const string ENTER_SECTION_ACTION_PHASE 			= "enter_section_action_phase";
		public const string ENTER_SECTION_REPLAY 				= "enter_section_replay";
		public const string LAUNCH 								= "launch";
		public const string RESUME 								= "resume";
		public const string ENTER_SECTION_MAIN_MENU_BANNER 		= "enter_section_main_menu_banner";
		public const string ENTER_SECTION_IGM_BANNER 			= "enter_section_IGM_banner";
		public const string ENTER_SECTION_LEADERBOARDS_BANNER 	= "enter_section_leaderboards_banner";
		public const string ENTER_SECTION_ACHIEVEMENTS_BANNER 	= "enter_section_achievements_banner";
		public const string ENTER_SECTION_OPTIONS_BANNER 		= "enter_section_options_banner";
		public const string ENTER_SECTION_REVIVE_BANNER 		= "enter_section_revive_banner";
		public const string ENTER_SECTION_UNLOCK_CHARACTER 		= "enter_section_unlock_character";
	};
}
