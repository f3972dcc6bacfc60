/*
 * Gathers the string keys and display names used across the application: mostly StateStorage keys,
 * plus navigation item titles and a break reason title. Lookups use each constant's value, which
 * does not always match its identifier.
 */
namespace Zentatec
{

    /// <summary>
    /// Inside SSO a nested enum with the same name hides this class, so code there reaches these
    /// constants only by the full name Zentatec.StateName.
    /// </summary>
    class StateName
    {
        public const string APPLICATION_INSTALLER_DOWNLOAD = "APPLICATION_INSTALLER_DOWNLOAD";
        public const string TIME_UTILITY_INIT_STATE = "TIME_UTILITY_INIT_STATE";
        public const string CURRENT_WORKDATETIME_INSTANCE = "CURRENT_WORKDATETIME_INSTANCE";
        public const string AUTH_TOKEN = "AUTH_TOKEN";
        public const string USER_SESSION = "USER_SESSION";
        public const string COMPANY_SETTINGS = "COMPANY_SETTINGS";
        public const string ONETIME_POPUP = "ONETIME_POPUP";
        public const string DEVICE_SETTINGS = "DEVICE_SETTINGS";
        public const string LOGGED_IN_DEVICE_SETTINGS = "LOGGED_IN_DEVICE_SETTINGS";
        public const string USER_INITIAL_PASSWORD = "USER_INITIAL_PASSWORD";
        public const string USER_COMPANY_INSTANCE = "USER_COMPANY_INSTANCE";
        public const string COMPANY_CONFIGURATION = "COMPANY_CONFIGURATION";
        public const string COMPANY_TIMEZONE = "COMPANY_TIMEZONE";

        public const string USER_TIMEZONE = "USER_TIMEZONE";

        public const string USER_PROFILE_PICTURE = "USER_PROFILE_PICTURE";
        public const string LATEST_TNC_DOCUMENT = "LATEST_TNC_DOCUMENT";
        /// <summary>
        /// Unlike its neighbours, this key is in mixed case. StateStorage keys are compared
        /// case-sensitively, so it should be used through this constant.
        /// </summary>
        public const string WorkSchedule = "WorkSchedule";
        public const string COMPANY_DEFAULT_SHIFT_IN = "COMPANY_DEFAULT_SHIFT_IN";
        public const string COMPANY_DEFAULT_SHIFT_OUT = "COMPANY_DEFAULT_SHIFT_OUT";
        public const string IS_CLIENT_ACTIVE = "IS_CLIENT_ACTIVE";
        public const string DOWNLOAD_VERSION = "DOWNLOAD_VERSION";
        public const string SHIFT_OUT = "SHIFT_OUT";
        /// <summary>
        /// Some keys are also written as literals elsewhere, such as TASK_ID, which SharedTaskTimer
        /// stores and reads as the string "TASK_ID", so the values must stay in step.
        /// </summary>
        public const string USER_ID = "USER_ID";
        public const string IS_ALLOW_OFFLINE_TASK = "IS_ALLOW_OFFLINE_TASK";

        public const string MIN_WORKING_HOURS = "MIN_WORKING_HOURS";

        public const string TASK_ID = "TASK_ID";
        public const string TIME = "TIME";

        /// <summary>
        /// This is static readonly, not const, so it is set at type initialization. It cannot be
        /// used where a compile-time constant is required, such as a switch case label or an
        /// attribute argument.
        /// </summary>
        public static readonly string SourcePng = "sourcepng";

        // ACTIVE WINDOW CAPTURE HANDLING
        public const string ACTIVE_WINDOW = "ACTIVE_WINDOW";
        public const string ACTIVE_WINDOW_LIST = "ACTIVE_WINDOW_LIST";
        public const string ACTIVE_WINDOW_WRITING_SKIPS = "ACTIVE_WINDOW_WRITING_SKIPS";
        public const string ACTIVE_WINDOW_WRITING_THRESHOLD = "ACTIVE_WINDOW_WRITING_THRESHOLD";
        public const string ACTIVE_WINDOW_MAX_FOCUS_DURATION = "ACTIVE_WINDOW_MAX_FOCUS_DURATION";
        // SCREENSHOT HANDLING
        public const string SCREENSHOT_LIST = "SCREENSHOT_LIST";
        public const string PERSIST_SCREEN_SHOTS_LOCAL_DISK = "PERSIST_SCREEN_SHOTS_LOCAL_DISK";
        public const string SCREENSHOT = "SCREENSHOT";
        public const string CURRENT_SCREENSHOT_TIMESLOT_DEFINITION = "CURRENT_SCREENSHOT_TIMESLOT_DEFINITION";

        // URL HANDLING
        public const string URL = "URL";
        public const string URL_LIST = "URL_LIST";
        public const string URL_LIST_WRITING_SKIPS = "URL_LIST_WRITING_SKIPS";
        public const string URL_LIST_WRITING_THRESHOLD = "URL_LIST_WRITING_THRESHOLD";

        public const string AUTO_UPDATE_URL = "AUTO_UPDATE_URL";

        // MAIN WINDOW HANDLING 
        public const string CURRENT_MAIN_SCREEN = "CURRENT_MAIN_SCREEN";

        public const string NO_MAIN_SCREEN = "NO_MAIN_SCREEN";
        public const string MAIN_LOGIN_SCREEN = "MAIN_LOGIN_SCREEN";
        /// <summary>
        /// The stored value reads TERMS_OF_CONDITION_SCREEN, so comparisons must go through this
        /// constant rather than its identifier.
        /// </summary>
        public const string TERMS_OF_SERVICE_SCREEN = "TERMS_OF_CONDITION_SCREEN";
        public const string LOADING_SPLASH_SCREEN = "LOADING_SPLASH_SCREEN";
        public const string FORGET_PASSWORD_SCREEN = "FORGET_PASSWORD_SCREEN";
        public const string CHANGE_PASSWORD_SCREEN = "CHANGE_PASSWORD_SCREEN";
        public const string AUTHENTICATED_MAIN_WINDOW = "AUTHENTICATED_MAIN_WINDOW";
        /// <summary>
        /// The value ends in VIEW_MODEL with an underscore, unlike the identifier.
        /// </summary>
        public const string AUTHENTICATED_MAIN_WINDOW_VIEWMODEL = "AUTHENTICATED_MAIN_WINDOW_VIEW_MODEL";
        public const string PROJECT_VIEWMODEL = "PROJECT_VIEWMODEL";
        public const string LAST_WORK_STATUS_LOG = "LAST_WORK_STATUS_LOG";
        public const string WORK_STATUS_LOG_LIST = "WORK_STATUS_LOG_LIST";

        /// <summary>
        /// These four hold titles rather than key-style names. LOGOUT_NAVIGATION_ITEM and IsLogout
        /// both hold "Logout", so either matches the same string.
        /// </summary>
        public const string LOGOUT_NAVIGATION_ITEM = "Logout";
        public const string DASHBOARD_NAVIGATION_ITEM = "Dashboard";
        public const string PROJECT_NAVIGATION_ITEM = "Projects";
        public const string SETTINGS_NAVIGATION_ITEM = "Settings";

        /// <summary>
        /// Holds the same value as DASHBOARD_NAVIGATION_ITEM.
        /// </summary>
        public const string DEFAULT_ACTIVATED_TAB = "Dashboard";

        public const string CURRENT_SELECTED_PROJECT = "CURRENT_SELECTED_PROJECT";
        public const string CURRENT_TASK = "CURRENT_TASK";
        public const string LAST_TASK_STATUS_LOG = "LAST_TASK_STATUS_LOG";
        public const string TASK_STATUS_LOG_LIST = "TASK_STATUS_LOG_LIST";
        public const string IS_SUCCESS_GET_REMOTE_PROJECT_TASK = "IS_SUCCESSED_FETCHED_REMOTE_PROJECT_TASK"; // There is a spelling mistake which I will longer fix for backward compatibility

        public const string RECENT_WORKING_TASK = "RECENT_WORKING_TASK";

        public const string IS_SYNCING = "IS_SYNCING";
        public const string LAST_SYNCED_TIME = "LAST_SYNCED_TIME";
        /// <summary>
        /// The value IS_STARTED_PERIODIC_SYNC differs from the identifier, and stored states use
        /// the value.
        /// </summary>
        public const string IS_PERIODIC_SYNC_ACTIVE = "IS_STARTED_PERIODIC_SYNC";
        public const string LAST_WORK_STATUS_LOG_SYNCED_TIME = "LAST_WORK_STATUS_LOG_SYNCED_TIME";

        /// <summary>
        /// Unlike CURRENT_BREAK_REASON, the value here is a short title word rather than a
        /// key-style name.
        /// </summary>
        public const string OTHER_BREAK_REASON_TITLE = "Other";

        public const string CURRENT_BREAK_REASON = "CURRENT_BREAK_REASON";

        // This will be the key of state storage where the latest timestamp will be stored
        public const string LATEST_TASK_UPDATED_TIMESTAMP = "LATEST_TASK_UPDATED_TIMESTAMP";

        /// <summary>
        /// Despite the key-style identifier, the value is "Logout", the same as
        /// LOGOUT_NAVIGATION_ITEM. It differs from SSO's enum member IsLogout, whose ToString is
        /// "IsLogout".
        /// </summary>
        public const string IsLogout = "Logout";

    }
}
