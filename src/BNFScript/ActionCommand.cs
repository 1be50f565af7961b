/*
 * Runs one game action named by the second script word, passing the optional third word as its
 * argument; an unrecognised action name does nothing, and the command always finishes in a single
 * run.
 */
namespace BNFScript{
	public class ActionCommand : Command{   
		protected string actionString;
		protected string param;

		public ActionCommand(string[] str)
		{
			actionString = str[1];
			if(str.Length > 2)
				param = str[2];
			else
				param = null;
		}
		public override bool Run(float dt)
		{	
			if(actionString.Equals("set_fulldash"))
			{
				Game.Instance.SetFullDash();
			}
			else if(actionString.Equals("set_override_reward"))
			{
				Game.Instance.SetOverrideRewardName(param);
			}
			else if(actionString.Equals("unset_override_reward"))
			{
				Game.Instance.SetOverrideRewardName(null);
			}
			return true;
		}
	}
}
