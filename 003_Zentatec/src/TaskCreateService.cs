/*
 * Creates a project task through ApiService according to its type and passes the resulting
 * Response to the OnSucceeded handlers. Offline tasks and meeting tasks each have their own API
 * call; any other type gets a not-implemented Response without a request.
 */
using Zentatec;

namespace Zentatec
{
    public class TaskCreateService
    {
        private readonly ProjectTask _projectTask;
        private readonly bool _isNewTask;
        public event Func<Response, Task>? OnSucceeded;

        public TaskCreateService(ProjectTask projectTask, bool isNewTask)
        {
            _projectTask = projectTask;
            _isNewTask = isNewTask;
        }

        public async Task Start()
        {
            var userSession = StateStorage.GetCurrentState<UserSession>("USER_SESSION");

            Response response;
            if (_projectTask.type == "offline")
            {
                ApiService api = new ApiService();
                response = await api.CreateOfflineTask(_projectTask);
            }
            else if (_projectTask.type == "MEETING_TASK_TYPE")
            {
                // The meeting branch needs a USER_SESSION state. Without one, userSession is null
                // and this line throws to the caller.
                _projectTask.companyId = userSession.CompanyId;
                ApiService api = new ApiService();
                response = await api.CreateMeetingTask(_projectTask);
                if (response.IsError())
                {
                    PopupPage popupPage = new PopupPage("User already has meeting task", "Error");
                    await Application.Current.MainPage.Navigation.PushModalAsync(popupPage);
                }
            }
            
            else
            {
                response = new Response(true, StatusCode.TASK_NOT_IMPLEMENTED, "Task Type not implemented");
            }

            // Handlers are awaited for every response, error responses included.
            if (OnSucceeded != null)
            {
                await OnSucceeded(response);
            }
        }
    }
}
