/*
 * Checks user input for the account screens and reports the outcome as a Response carrying an
 * error flag, a StatusCode and a message or a JSON error object. Login, change-password and
 * forgot-password inputs arrive as Newtonsoft JObjects and are checked field by field, stopping at
 * the first failure. ValidatePassword builds one combined message listing every strength rule that
 * the password misses. ValidateUserSession reports failure by throwing instead of returning a
 * Response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Zentatec
{
    internal class AppValidator
    {
        public Response ValidateLoginDetails(JObject loginDetails)
        {
            JToken usernameToken = loginDetails["username"];
            JToken passwordToken = loginDetails["password"];

            if (usernameToken == null)
            {
                return new Response(true, StatusCode.VALIDATION_ERROR, $"username field has not been set in login object");
            }


            if (passwordToken == null)
            {
                return new Response(true, StatusCode.VALIDATION_ERROR, $"password field has not been set in login object");
            }

            string username, password;
            // A present token that cannot convert to string, such as a nested object, throws here
            // and is reported as a type error; a JSON null converts to a null string and is caught
            // by the emptiness check below.
            try
            {
                username = usernameToken.Value<string>();
                password = passwordToken.Value<string>();
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException)
            {
                return new Response(true, StatusCode.VALIDATION_ERROR, $"Either username or password value is not a valid type of string");
            }


            if (string.IsNullOrWhiteSpace(username))
            {
                return new Response(true, StatusCode.VALIDATION_ERROR, $"username should not be empty");
            }

            if (!ValidateEmailPattern(username))
            {
                return new Response(true, StatusCode.VALIDATION_ERROR, $"Email should be a valid format");
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                return new Response(true, StatusCode.VALIDATION_ERROR, $"password should not be empty");
            }

            return new Response(false, StatusCode.SUCCESS, "login details are valid");
        }

        public bool ValidateEmailPattern(string input)
        {
            string emailPattern = "^(?!\\.)[^\\s@]+@[^\\s@]+\\.[^\\s@]+$";
            return Regex.IsMatch(input, emailPattern);
        }

        public Response ValidateChangePasswordDetails(JObject inputData)
        {
            Dictionary<string, JToken> jsonData = new Dictionary<string, JToken>();

            jsonData.Add("currentPassword", inputData["currentPassword"]);
            // The input key "password" is reported under the name "newPassword" in error messages.
            jsonData.Add("newPassword", inputData["password"]);
            jsonData.Add("confirmPassword", inputData["confirmPassword"]);

            JObject errorMessages = new JObject();

            // Returns on the first failing field, so the error object holds one entry. Only
            // presence, string type and non-blank content are checked; the three values are not
            // compared with each other.
            foreach (var item in jsonData)
            {
                string key = item.Key;
                JToken value = item.Value;

                if (value == null || value.Type == JTokenType.Null)
                {
                    errorMessages.Add(key, "is a null value or does not exist in validation input data");
                    return new Response(true, StatusCode.VALIDATION_ERROR, null, ConvertToJsonElement(errorMessages));
                }

                if (value.Type != JTokenType.String)
                {
                    errorMessages.Add(key, "not a valid JSON primitive");
                    return new Response(true, StatusCode.VALIDATION_ERROR, null, ConvertToJsonElement(errorMessages));
                }

                if (string.IsNullOrWhiteSpace(value.Value<string>()))
                {
                    errorMessages.Add(key, "should not be empty or blank value");
                    return new Response(true, StatusCode.VALIDATION_ERROR, null, ConvertToJsonElement(errorMessages));
                }

            }
            return new Response(false, StatusCode.SUCCESS, null);
        }

        private JsonElement ConvertToJsonElement(JObject jsonObject)
        {
            // Newtonsoft text is re-parsed into System.Text.Json so the error can be carried as a
            // JsonElement.
            using (JsonDocument jsonDoc = JsonDocument.Parse(jsonObject.ToString()))
            {
                // Clone detaches the element from the JsonDocument; without it, the returned
                // element would point into memory released when the using block disposes the
                // document.
                return jsonDoc.RootElement.Clone();
            }
        }

        public Response ValidateForgetPasswordInputData(JObject inputData)
        {
            try
            {
                JToken emailToken = inputData["email"];

                if (emailToken == null || emailToken.Type == JTokenType.Null)
                {
                    return new Response(true, StatusCode.VALIDATION_ERROR, "Email should not be null");
                }

                string email = emailToken.Value<string>();

                if (string.IsNullOrWhiteSpace(email))
                {
                    return new Response(true, StatusCode.VALIDATION_ERROR, "Email should not be empty or blank");
                }

                if (!ValidateEmailPattern(email))
                {
                    return new Response(true, StatusCode.VALIDATION_ERROR, "Invalid email address");
                }


                return new Response(false, StatusCode.SUCCESS, null);

            }
            catch (Exception)
            {
                return new Response(true, StatusCode.APPLICATION_ERROR, $"Error occurred while validating forget password input data");
            }

        }

        public static bool IsNullOrEmptyOrBlank(string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Throws AuthenticationException when there is no session or its Id is null, empty or
        /// blank, so callers must handle the exception.
        /// </summary>
        public static void ValidateUserSession(UserSession userSession)
        {
            if (userSession == null)
            {
                throw new System.Security.Authentication.AuthenticationException("UserSession is null");
            }
            if (string.IsNullOrWhiteSpace(userSession.Id))
            {
                throw new System.Security.Authentication.AuthenticationException("UserId should not be null, empty, or blank. Authentication failed");
            }
        }

        public Response ValidatePassword(string input)
        {
            // Collects one phrase for each rule the password misses; a null input throws at the
            // Length check.
            List<string> passwordCriteria = new List<string>();
            if (input.Length < 8)
            {
                passwordCriteria.Add("8 characters");
            }
            if (!ContainsLowerCase(input))
            {
                passwordCriteria.Add("one lowercase");
            }
            if (!ContainsUpperCase(input))
            {
                passwordCriteria.Add("one uppercase");
            }
            if (!ContainsSpecialCharacter(input))
            {
                passwordCriteria.Add("one special character");
            }
            if (!ContainsNumber(input))
            {
                passwordCriteria.Add("one digit");
            }

            string errorMessage;
            // Joins all but the last phrase with commas and adds the last after "and". For "abc"
            // the message is "At least 8 characters, one uppercase, one special character and one
            // digit". Removing the last phrase still leaves at least one, so the Any check below
            // still reports failure.
            if (passwordCriteria.Count > 1)
            {
                string last = passwordCriteria.Last();
                passwordCriteria.RemoveAt(passwordCriteria.Count - 1);
                errorMessage = string.Join(", ", passwordCriteria) + " and " + last;
            }
            else
            {
                // With no misses this yields null and the message becomes "At least ", but that
                // text is unused because success is returned.
                errorMessage = passwordCriteria.FirstOrDefault();
            }

            errorMessage = "At least " + errorMessage;

            if (!passwordCriteria.Any())
            {
                return new Response(false, StatusCode.SUCCESS, "Given password is valid");
            }
            else
            {
                return new Response(true, StatusCode.BAD_REQUEST, errorMessage);
            }

        }


        public static bool ContainsLowerCase(string value)
        {
            return value.Any(char.IsLower);
        }
        public static bool ContainsUpperCase(string value)
        {
            return value.Any(char.IsUpper);
        }

        public static bool ContainsNumber(string value)
        {
            return value.Any(char.IsDigit);
        }

        public static bool ContainsSpecialCharacter(string value)
        {
            // Counts any character that is neither a letter nor a digit, including spaces and
            // punctuation.
            return value.Any(c => !char.IsLetterOrDigit(c));
        }

    }

    /// <summary>
    /// Attendance times and shift values for a widget; each time and shift field is nullable, so
    /// unset values stay null.
    /// </summary>
    public class AttendanceWidgetData
    {
        public DateTime? startWorking { get; set; }
        public DateTime? endWorking { get; set; }
        public long? StartShift { get; set; }
        public long? EndShift { get; set; }
        public Status Status { get; set; }
    }


}
