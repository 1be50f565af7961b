/*
 * Locks one input kind named by the second script word, mapping all, jump, down or dash to a key
 * type; any other word throws KeyNotFoundException when run.
 */
using System.Collections.Generic;

namespace BNFScript{
	public class LockCommand : Command{  
		private string actionString;
		public Dictionary<string, Game.KeyType> keyMasksType = new Dictionary<string, Game.KeyType> {
			{"all",Game.KeyType.ALL},
			{"jump", Game.KeyType.JUMP},
			{"down", Game.KeyType.DOWN},
			{"dash", Game.KeyType.DASH}
		};
		public LockCommand(string[] str)
		{
			actionString = str[1];
		}
		public override bool Run(float dt)
		{	
			Game.Instance.LockKeyMasks(keyMasksType[actionString]);
			return true;
		}
	}
}
