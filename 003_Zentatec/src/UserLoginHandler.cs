/*
 * Declares an empty internal class with no members.
 */
using System.Text.Json;
using Zentatec.Utilities;
using Zentatec.Utility;

namespace Zentatec
{
    internal class UserLoginHandler
    {
    }
}
