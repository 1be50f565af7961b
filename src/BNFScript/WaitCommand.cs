/*
 * Builds a wait from the script words: "until" with seconds, "action" with a name, or
 * "marker_range" with a marker and a distance. On each run it asks its condition whether to
 * finish, telling it whether this is the first check.
 */
using UnityEngine;

namespace BNFScript{
    public class WaitCommand : Command
    {   
	    public WaitCondition condition;
	    protected bool isFirstRun;

	    public WaitCommand(string[] str)
	    {
		    isFirstRun = true;

		    var type = str[1];
		    if(type.Equals("until"))
		    {
			    condition = new Time_WaitCondition(float.Parse(str[2], System.Globalization.CultureInfo.InvariantCulture));
		    }
		    else if(type.Equals("action"))
		    {
			    condition = new UserAction_WaitCondition(str[2]);
		    }
			else if(type.Equals("marker_range"))
		    {
				condition = new Marker_WaitCondition(str[2],float.Parse(str[3], System.Globalization.CultureInfo.InvariantCulture));
		    }
	    }

	    public override bool Run(float dt)
	    {	
		    // An unknown wait type leaves condition null, so the wait finishes at once.
		    if(condition == null)
			    return true;

		    bool ret = condition.Check(isFirstRun);
		    // The flag is cleared after the first check; Time_WaitCondition records its start time
		    // on that check.
		    isFirstRun = false;
		    return ret;
	    }
    }

	public abstract class WaitCondition : Token
	{	
		public abstract bool Check(bool isFirstRun);
	}
}
