/*
 * Starts a forced section spawn on the first run, then keeps returning false, which holds the
 * script, until the spawner's callback marks it finished.
 */
namespace BNFScript{
public class SpawnSectionCommand : Command
{
	private string name;
	private bool hasStarted;
	private bool hasFinished;

	public SpawnSectionCommand(string[] str)
	{
		name = str[1];
		hasStarted = false;
		hasFinished = false;
	}
	public override bool Run(float dt)
	{
		if(!hasStarted)
		{
			hasStarted=true;
			SectionSpawner.Instance.ForceSpawn(name, delegate { 
				hasFinished = true;
			});	
		}
		return hasFinished;
	}
}
}
