/*
 * Job data download states; without explicit values they number from 0 (progress) to 6
 * (cancelled).
 */
namespace Obrefen.UAT.ServerCore
{

    public enum JOB_DATA_DOWNLOAD_STATUS
    {
        JobDataDownloadProgress,
        JobDataDownloadFailure,
        JobDataDownloadComplete,
        JobDataDownloadDateMismatch,
        JobDataDownloadNoRecordsToUpdate,
        JobDataDownloadDisabled,
        jobDataDownloadCancelled
    }
}
