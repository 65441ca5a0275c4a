/// <summary>
/// Cloud action states numbered from zero; None, at 0, is the default value.
/// </summary>
public enum eCloudActionRequired
{
	None                 ,

	ProcessDownloadedDataPending,

	ProcessingDownloadedData,

	DownloadedDataReady,

	NotifyClientUpdateRequired,

	ConflictResolution
}
