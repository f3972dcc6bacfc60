/*
 * Reads an XML file from the current user's local AppData folder and, for each "Authontication"
 * element, reports whether its AUTH_TOKEN and USER_SESSION children hold text, printing only
 * "<missing>" or "<redacted>" and never the values.
 */
using System;
using System.Xml;

namespace Zentatec
{
    public class TokenDetailsReader
    {
        public void ReadTokenAndDetails()
        {
            try
            {
                string filePath = @"C:\Users\" + Environment.UserName + @"\AppData\Local\source.xml";

                // A missing file is reported rather than thrown, and any load or parse failure is
                // caught below and printed, so the method never throws.
                if (System.IO.File.Exists(filePath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filePath);

                    foreach (XmlNode node in doc.GetElementsByTagName("Authontication"))
                    {
                        // The null-conditional yields null when the child element is absent, which
                        // prints as "<missing>", the same as empty text.
                        string authToken = node["AUTH_TOKEN"]?.InnerText;
                        string userSession = node["USER_SESSION"]?.InnerText;

                        Console.WriteLine($"AUTH_TOKEN: {(string.IsNullOrEmpty(authToken) ? "<missing>" : "<redacted>")}");
                        Console.WriteLine($"USER_SESSION JSON: {(string.IsNullOrEmpty(userSession) ? "<missing>" : "<redacted>")}");
                    }
                }
                else
                {
                    Console.WriteLine("XML file not found at specified path.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading XML file: {ex.Message}");
            }
        }

    }

}
