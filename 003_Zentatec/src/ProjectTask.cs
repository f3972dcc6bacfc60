/*
 * Plain data holders for projects and their tasks. A Project and a ProjectTask each start with
 * empty task lists, and a Project also starts with an empty list of ProjectTask. ProjectTaskType
 * pairs a key with a display name and offers two shared instances, whose keys match the string
 * constants on ProjectTask.
 */
namespace Zentatec
{
    
    public class Tasks
    {
        public string? TaskId { get; set; }
        public string? TaskTitle { get; set; }
        public long TaskEstimate { get; set; }
        public long TaskDueDate { get; set; }
        public string? Descriptions { get; set; }
        public long taskspentTime { get; set; }
    }
    public class Project
    {
        public string? ProjectId { get; set; }
        public string? ProjectName { get; set; }
        public string? ProjectCode { get; set; }
        /// <summary>
        /// Both lists start empty, so a new Project can be enumerated or added to without a null
        /// check unless a caller assigns null.
        /// </summary>
        public List<Tasks> Tasks { get; set; } = new List<Tasks>();
        public List<ProjectTask> ProjectTask { get; set; } = new List<ProjectTask>();
        public long TaskEstimate { get; set; }
        public long TaskDueDate { get; set; }
    }
    public class ProjectTask
    {
        public List<Tasks> Tasks { get; set; } = new List<Tasks>();
        public string? ProjectTaskId { get; set; }
        public string? ProjectTaskName { get; set; }
        public string? ProjectTaskCode { get; set; }

        public string? TaskDescription { get; set; }
        public string? title { get; set; }
        public string? description { get; set; }
        public string? projectName { get; set; }
        public long estimate { get; set; }
        public long dueDate { get; set; }
        public string? type {  get; set; }
        public string? projectId { get; set; }
        public string? userId { get; set; }
        public string? companyId { get; set; }
        /// <summary>
        /// These values equal the keys of ProjectTaskType.MeetingTask and offlineTask, so comparing
        /// type with either a constant or a key gives the same result; change the two together.
        /// </summary>
        public const string MEETING_TASK_TYPE = "MEETING_TASK_TYPE";
        public const string offline = "offline";


    }
    public class ProjectTaskType { 
        public string? key { get; set; }
        public string? Name { get; set; }
        /// <summary>
        /// This is one shared static instance with public setters, so changing its key or Name
        /// changes it for every place that uses it.
        /// </summary>
        public static readonly ProjectTaskType offlineTask = new ProjectTaskType
        {
            key = "offline",
            Name = "Offline/Manual Task"
        };
        public static readonly ProjectTaskType MeetingTask = new ProjectTaskType
        {
            key = "MEETING_TASK_TYPE",
            Name = "Meetings"
        };

    }
}
