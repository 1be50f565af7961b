/*
 * Base for every script step: Run returns true once the step is done, and the default finishes
 * immediately.
 */
namespace BNFScript{
	public abstract class Command : Token
	{   
		public virtual bool Run(float dt)
		{
			return true;
		}
	}
}
