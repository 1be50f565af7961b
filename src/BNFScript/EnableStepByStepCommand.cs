/*
 * Turns the tutorial runner's step-by-step mode on or off; the second word must parse as a
 * boolean, or construction throws.
 */
namespace BNFScript{
	public class EnableStepByStepCommand : Command{
		bool value;
		public EnableStepByStepCommand(string[] str)
		{
			value = bool.Parse(str[1]);
		}
		public override bool Run(float dt)
		{
			TutorialManager.Instance.EnableStepByStep(value);
			return true;
		}
	}
}
