/*
 * Sends a named action with up to two parameters to the current tutorial popup. The overload is
 * chosen by how many extra words the script line has, and the command finishes in one run.
 */
namespace BNFScript{
	public class UIActionCommand : Command
	{
		private string actionString;
		private string param1;
		private string param2;
		private int type;

		public UIActionCommand(string[] str)
		{
			actionString = str[1];
			if(str.Length > 2)
				param1 = str[2];
			else
				param1 = null;

			if(str.Length > 3)
				param2 = str[3];
			else
				param2 = null;
		}
		public override bool Run(float dt)
		{	
			// e.g. "ui_command blink arrow" sets only param1, so the two-argument overload is
			// called.
			if(param1 == null)
				TutorialManager.Instance.RunUICommand(actionString);
			else if(param2 == null)
				TutorialManager.Instance.RunUICommand(actionString, param1);
			else
				TutorialManager.Instance.RunUICommand(actionString, param1, param2);
			return true;
		}
	}
}
