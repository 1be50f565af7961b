/*
 * Passes a string id to native Atlas code, returning its string result.
 */
using System.Runtime.InteropServices;

namespace atlas
{
	public class CELib
	{
		[DllImport("Atlas")]
		public static extern string ATLAS_GetTLEData(string id);
	}
}
