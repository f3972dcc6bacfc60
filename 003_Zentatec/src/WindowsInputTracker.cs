/*
 * Declares an empty internal class with no members.
 */
using System;
using Zentatec.Utilities;
using Zentatec.Utility;
using static System.Double;

namespace Zentatec
{
    internal class WindowsInputTracker
    {
    }
}
