/*
 * Loads a popup from a path under the UI folder into the back layer and makes it the tutorial's
 * current popup, retiring the previous one.
 */
using System.IO;

namespace BNFScript{
	public class ShowUICommand : Command
	{   
		private string path;
		public ShowUICommand(string[] str)
		{
			path = str[1];
		}
		public override bool Run(float dt)
		{
			// If the loaded element is not a TutorialPopup, the cast gives null and the old popup
			// is retired with nothing shown.
			TutorialPopup ui = UIManager.Instance.AddUIElement(Path.Combine("UI",path), UIManager.ElementLayer.BACK) as TutorialPopup;
			TutorialManager.Instance.SetUIElement(ui);
			return true;
		}
	}
}
