/*
 * Coarse and verbose stages of content preparation, update and download.
 */
namespace EvsaVex.Core.Mobile
{
    public enum ProgressType { PreparingContent, UpdatingContent, DownloadingExtraContent }
    public enum VerboseProgressType { CheckingForUpdatedContent, FetchingLocal, FetchingInternet, FetchingUpdateInternet, Unzipping }
}
