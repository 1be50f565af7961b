/*
 * Root type shared by script commands and wait conditions; it holds no state.
 */
namespace BNFScript
{
	public abstract class Token
	{
		protected Token()
		{

		}
	}
}
