/*
 * Retires the current tutorial popup by passing null to the manager, which leaves no popup shown.
 */
namespace BNFScript{
	public class HideUICommand : Command
	{	
		public HideUICommand(string[] str)
		{
			
		}
		public override bool Run(float dt)
		{
			TutorialManager.Instance.SetUIElement(null);
			return true;
		}
	}
}
