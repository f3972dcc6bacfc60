namespace Zentatec
{
    public enum Status
    {
         // Status values for tasks or activities.
        COMPLETE,
        INCOMPLETE,
        HOLIDAY,
        Holiday,
        Present
    }

    /// <summary>
    /// Values are fixed explicitly, so reordering members does not change their numbers.
    /// </summary>
    public enum StatusCode
    {
      
        // Success status code.
        SUCCESS = 0,

        // Session-related error.
        SESSION_INVALID = 1,

        // Validation error (e.g., input validation).
        VALIDATION_ERROR = 2,

        // Application-related error.
        APPLICATION_ERROR = 3,

        // Network-related error.
        NETWORK_ERROR = 4,

        // Database-related exception.
        DATABASE_EXCEPTION = 5,

        // General database error.
        DATABASE_ERROR = 6,

        // Resource not found error.
        NOT_FOUND = 7,

        // Bad request error.
        BAD_REQUEST = 8,

        // Synchronization error.
        SYNC_ERROR = 9,

        // Task already stopped.
        TASK_ALREADY_STOPPED = 10,

        // Task already completed.
        TASK_ALREADY_COMPLETED = 11,

        // Task not found.
        TASK_NOT_FOUND = 12,

        // Task not implemented.
        TASK_NOT_IMPLEMENTED = 13,

        // Project not found.
        PROJECT_NOT_FOUND = 14,

        // Task view model not found.
        TASK_VIEWMODEL_NOT_FOUND = 15,

        // File already downloading.
        FILE_ALREADY_DOWNLOADING = 16,

        // Null reference error.
        NULL_REFERENCE_ERROR = 17,

        // Platform not supported.
        PLATFORM_NOT_SUPPORTED = 18,

        // No action taken.
        NO_ACTION = 19
    }
}
