/*
 * Plain data classes describing a company's settings and its nested work schedule. A
 * CompanySetting holds one WorkSchedule, whose Schedule holds a list of Shift entries. Each Shift
 * has start and end ShiftTime values and a list of Break entries. The classes carry no logic or
 * validation, so other code sets and reads every property directly.
 */
using System;
using System.Collections.Generic;

namespace Zentatec.Models
{
    public class CompanySetting
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Timezone { get; set; }
        public string TimeFormat { get; set; }
        public string OwnerId { get; set; }
        public string ConfigurationId { get; set; }
        public string PackageId { get; set; }
        /// <summary>
        /// Nullable, so null means no value was supplied; callers must check HasValue before
        /// reading it.
        /// </summary>
        public long? ExpiredAt { get; set; }
        public long? StartShift { get; set; }
        public long? EndShift { get; set; }
        public WorkSchedule WorkSchedule { get; set; }
    }

    public class WorkSchedule
    {
        public string Id { get; set; }
        public string CompanyId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        public Schedule Schedule { get; set; }

        public int? MinimumShiftDuration { get; set; }
        public int? IsTemplate { get; set; }
        public long? CreatedAt { get; set; }
        public long? UpdatedAt { get; set; }
    }

    public class Schedule
    {
        public string ScheduleStartAt { get; set; }
        public string ScheduleEndAt { get; set; }

        public List<Shift> Shifts { get; set; }
    }

    public class Shift
    {
        public int Index { get; set; }
        public ShiftTime ShiftStart { get; set; }
        public ShiftTime ShiftEnd { get; set; }
        public int MinWorkHours { get; set; }
        public int WorkingHours { get; set; }
        public List<Break> BreakList { get; set; }
    }

    public class ShiftTime
    {
        public string Day { get; set; }
        public int Time { get; set; }
    }

    /// <summary>
    /// Has no members, so a BreakList entry carries no data beyond its presence in the list.
    /// </summary>
    public class Break
    {

    }
}
