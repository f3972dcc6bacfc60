/*
 * Data holder for company settings, shift bounds and minimum working hours; nullable numbers stay
 * null when their values are absent.
 */
using Newtonsoft.Json;


namespace Zentatec;
public class Company
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Timezone { get; set; }
    public string TimeFormat { get; set; }
    public string OwnerId { get; set; }
    public string Email { get; set; }
    public string ConfigurationId { get; set; }
    public long? CreatedAt { get; set; }
    public long? UpdatedAt { get; set; }
    public int? StartShift { get; set; }
    public int? EndShift { get; set; }
    /// <summary>
    /// Maps the JSON key minWorkHours; Newtonsoft.Json reads this attribute, System.Text.Json does
    /// not.
    /// </summary>
    [JsonProperty("minWorkHours")]
    public int? MinWorkingHours { get; set; }
}
