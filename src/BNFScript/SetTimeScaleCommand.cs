/*
 * Sets the game time scale through the tutorial manager, which records the value so Unload can put
 * the scale back to 1.
 */
namespace BNFScript{
	public class SetTimeScaleCommand : Command {   
		private float timeScale;

		public SetTimeScaleCommand(string[] str)
		{
			timeScale = float.Parse(str[1], System.Globalization.CultureInfo.InvariantCulture);
		}
		public override bool Run(float dt)
		{
			TutorialManager.Instance.SetTimeScale(timeScale);
			return true;
		}
	}
}
