/*
 * Defines two plain data holders: one for a logged-in user's profile, company, auth token, device
 * and activity flags, and one pairing an object string with a company configuration.
 */
namespace Zentatec
{
    public class UserSession
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyId { get; set; }
        public Company Company { get; set; }
        public string AuthToken { get; set; }
        public string DeviceId { get; set; }
        public bool IsActive { get; set; }
        public bool IsClientActive { get; set; }
        public bool IsAllowOfflineTask { get; set; }

    }
    public class ActiveW
    {
        public string Object { get; set; }
        public CompanyConfiguration CompanyConfiguration1 { get; set; }

    }
}
