/*
 * Builds a CompanyConfiguration from JSON with System.Text.Json: a flag read from a number, and
 * break reasons held as a string of nested JSON that is parsed in a second pass.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Zentatec;
public class JsonDeserializer
{
    public CompanyConfiguration DeserializeCompanyConfiguration(string json)
    {
        var jsonDocument = JsonSerializer.Deserialize<JsonElement>(json);  // Parse the JSON string into a JsonElement

        jsonDocument.TryGetProperty("allowUsersToAddBreakReasons", out var allowUsersElement);
        // A missing property leaves an Undefined element, giving false; only the number 1 counts
        // as true, so true or "1" also give false.
        bool allowUsersToAddBreakReasons = allowUsersElement.ValueKind == JsonValueKind.Number && allowUsersElement.GetInt32() == 1;

        if (jsonDocument.TryGetProperty("breakReasons", out var breakReasonsElement))
        {
            // The value must be a JSON string holding an array, such as "[{...}]"; a bare array
            // makes GetString throw.
            var breakReasonsString = breakReasonsElement.GetString();
            var breakReasons = JsonSerializer.Deserialize<List<BreakReason>>(breakReasonsString);
            return new CompanyConfiguration()
            {
                AllowUsersToAddBreakReasons = allowUsersToAddBreakReasons,
                BreakReasons = breakReasons
            };
        }
        // Without break reasons the setting is still returned, with BreakReasons null.
        return new CompanyConfiguration() { AllowUsersToAddBreakReasons = allowUsersToAddBreakReasons };
    }
}
