/*
 * Matches the other two EUpdateFlag enums; default(EUpdateFlag) is eNone, value zero.
 */
namespace OBBResUpdate
{
	public enum EUpdateFlag
	{
		eNone = 0,
		eUpdateAsset = 1,
		eUpdateApk = 2,
		eNotNeedUpdate = 3,
		eDecompressAsset = 4,
	}

}
