/*
 * Five update states with explicit integer values; eNone is the zero default.
 */
namespace FirstABPackResUpdate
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
