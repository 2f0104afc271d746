/*
 * Run-history error codes. The Begin entries mark where the database and network groups start, at
 * 1 and 4, and each group's failures follow them.
 */
namespace RunHistory { 
    public enum ErrorCode {
        None,

        // DB errors
        BeginLocalDatabaseErrors,
        FailedToSaveRun,
        FailedToWriteToDatabase,

        // Network (web service) errors
        BeginNetworkErrors,
        FailedToUploadRun,
        FailedToDownloadData,
        FailedToUploadData
    }
}
