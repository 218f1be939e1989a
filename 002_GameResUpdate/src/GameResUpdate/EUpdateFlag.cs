/*
 * Same five states and values as the FirstABPackResUpdate enum, fixed numbering.
 */
namespace GameResUpdate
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
