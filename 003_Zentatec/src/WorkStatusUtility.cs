/*
 * Records one work-status change for the logged-in user. It refreshes the work date in shared
 * state storage, builds a single WorkStatusLog from the stored session and date, and posts it to
 * the API. On success it emits the sync time on a shared subject and stores the log. A session
 * must already be stored under "USER_SESSION".
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Zentatec.Utilities;
using Zentatec.Utility;
using static Zentatec.WorkStatusLog;

namespace Zentatec
{
    public class WorkStatusUtility
    {
        public static async Task<Response> RecordWorkStatusLogAsync(long actionTimestamp, LogWorkStatus workStatus, BreakReason breakReason)
        {
            // The work date is stored and then read back from storage below, so the log uses
            // whatever instance that key holds.
            var workDateTime = await TimeUtility.InitWorkDateTimeAsync();
            StateStorage.Set("CURRENT_WORKDATETIME_INSTANCE", workDateTime);

            var workStatusLog = new WorkStatusLog();

            var currentLoggedInUser = StateStorage.GetCurrentState<UserSession>("USER_SESSION");
            workStatusLog.userId = currentLoggedInUser.Id;

            var currentWorkDateTime = StateStorage.GetCurrentState<WorkDateTime>("CURRENT_WORKDATETIME_INSTANCE");
            workStatusLog.userDate = currentWorkDateTime.FormattedDate;

            workStatusLog.date = currentWorkDateTime.DateStartedTimestamp;

            workStatusLog.actionTimestamp = actionTimestamp;
            workStatusLog.workStatus = workStatus;
            // This flag is reset to false only if the API call returns an error.
            workStatusLog.isSynced = true;

            workStatusLog.deviceId = currentLoggedInUser.DeviceId.ToString();

            if (workStatus == LogWorkStatus.BREAK && breakReason != null)
            {
                var breakReasonId = breakReason.Id;
                // Only a title of exactly "Other" gets the free-text reason appended, e.g. "Other_
                // errand"; other titles pass through unchanged.
                var breakReasonTitle = breakReason.Title.Equals("Other") ? breakReason.Title + "_ " + breakReason.OtherReason : breakReason.Title;
                var isStartedAutomatically = breakReason.IsStartedAutomatically;
                var duration = breakReason.Duration;
                workStatusLog.breakReasonId = breakReasonId;
                workStatusLog.breakReasonTitle = breakReasonTitle;
                workStatusLog.isBreakAutomaticallyStart = isStartedAutomatically;
                workStatusLog.breakAutomaticalltStartDuration = duration;

            }

            var workStatusLogs = new List<WorkStatusLog>
            {
                workStatusLog
            };

            var apiService = new ApiService();
            Response resp = await apiService.CallPostCreateWorkStatusLogs(currentLoggedInUser.Id, workStatusLogs);
            // On error, the last-log and break-reason keys keep their previous values, and the
            // failed response goes back to the caller.
            if (resp.IsError())
            {
                workStatusLog.isSynced = false;
                return resp;
            }

            UpdateWorkStatusObserver();

            StateStorage.Set("LAST_WORK_STATUS_LOG", workStatusLogs);
            StateStorage.Set<BreakReason>("CURRENT_BREAK_REASON", null);

            return resp;
        }

        /// <summary>
        /// Creates the shared subject on first use and stores it so later calls reuse it, then
        /// emits the current time in milliseconds to its subscribers.
        /// </summary>
        private static void UpdateWorkStatusObserver()
        {
            var syncedTimeSubject = StateStorage.GetCurrentState<Subject<long>>("LAST_WORK_STATUS_LOG_SYNCED_TIME");
            if (syncedTimeSubject == null)
            {
                syncedTimeSubject = new Subject<long>();
                StateStorage.Set("LAST_WORK_STATUS_LOG_SYNCED_TIME", syncedTimeSubject);
            }
            long currentTimeStamp = TimeUtility.GetCurrentTimeStampMilleseconds();
            syncedTimeSubject.OnNext(currentTimeStamp);
        }
    }
}
