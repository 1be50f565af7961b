/*
 * Unlocks one input kind named by the second script word (all, jump, down or dash); any other word
 * throws KeyNotFoundException when run.
 */
using System.Collections.Generic;

namespace BNFScript{
	public class UnlockCommand : Command{  
		private string actionString;
		
		public Dictionary<string, Game.KeyType> keyMasksType = new Dictionary<string, Game.KeyType> {
			{"all",Game.KeyType.ALL},
			{"jump", Game.KeyType.JUMP},
			{"down", Game.KeyType.DOWN},
			{"dash", Game.KeyType.DASH}
		};
		public UnlockCommand(string[] str)
		{
			actionString = str[1];
		}
		public override bool Run(float dt)
		{	
			Game.Instance.UnlockKeyMasks(keyMasksType[actionString]);
			return true;
		}
	}
}
