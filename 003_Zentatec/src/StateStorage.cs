/*
 * Keeps named application state in memory for the life of the process. Each name maps to one
 * AppState holding a current and a previous value, and the setters shift current to previous.
 * Getters read from a clone of the AppState, though the values inside are the same references.
 * GetCurrentState turns stored AppData JSON into the requested type, and a separate plain
 * dictionary holds untyped session values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zentatec;
using Zentatec.Models;

namespace Zentatec
{
    class StateStorage
    {
        /// <summary>
        /// A concurrent dictionary, so threads adding new keys while others read do not corrupt it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AppState> stateMapper = new ConcurrentDictionary<string, AppState>();
        /// <summary>
        /// Independent of stateMapper: values set through SetValue are not seen by the Get...State
        /// methods, and the reverse.
        /// </summary>
        private static Dictionary<string, object> _sessionValues = new Dictionary<string, object>();
        private StateStorage()
        {
        }
        public static void SetValue(string key, object value)
        {
            if (_sessionValues.ContainsKey(key))
            {
                _sessionValues[key] = value;
            }
            else
            {
                _sessionValues.Add(key, value);
            }
        }

        public static object GetValue(string key)
        {
            if (_sessionValues.ContainsKey(key))
            {
                return _sessionValues[key];
            }
            return null;
        }
        public static void Set<T>(string stateName, T newValue) where T : class
        {
            // Check and add are separate steps. If two first writes of one name happen at the same
            // moment, each builds an AppState and the later assignment replaces the other, with no
            // previous value.
            if (stateMapper.ContainsKey(stateName))
            {
                AppState appState = stateMapper[stateName];
                // The lock on the AppState keeps current and previous in step when two writers
                // update one name together.
                lock (appState)
                {
                    appState.SetState(newValue);
                }
            }
            else
            {
                AppState appState = new AppState(stateName, newValue);
                stateMapper[stateName] = appState;
            }
        }

        /// <summary>
        /// A separate overload is needed because Set&lt;T&gt; accepts only reference types. The
        /// bool is boxed and later read by GetCurrentStateAsBool.
        /// </summary>
        public static void Set(string stateName, bool newValue)
        {
            if (stateMapper.ContainsKey(stateName))
            {
                AppState appState = stateMapper[stateName];
                lock (appState)
                {
                    appState.SetState(newValue);
                }
            }
            else
            {
                AppState appState = new AppState(stateName, newValue);
                stateMapper[stateName] = appState;
            }
        }
        public static void Setstring(string stateName, string newValue)
        {
            if (stateMapper.ContainsKey(stateName))
            {
                AppState appState = stateMapper[stateName];
                lock (appState)
                {
                    appState.SetstringState(newValue);
                }
            }
            else
            {
                AppState appState = new AppState(stateName, newValue);
                stateMapper[stateName] = appState;
            }
        }

        private static AppState GetState(string stateName)
        {
            if (!stateMapper.ContainsKey(stateName))
                return null;

            AppState appState = stateMapper[stateName];
            try
            {
                return (AppState)appState.Clone();
            }
            catch (Exception)
            {
                // This fallback copy carries only the current and previous values, not the popup
                // fields.
                AppState clonedAppState = new AppState(appState.StateName, appState.StateType);
                clonedAppState.SetCurrentState(appState.CurrentState);
                clonedAppState.SetPreviousState(appState.PreviousState);
                return clonedAppState;
            }
        }

        public static T GetCurrentState<T>(string stateName) where T : class
        {
            AppState state = GetState(stateName);

            if (state != null)
            {
                // For string, the as-cast returns null when the stored value is some other type.
                // Otherwise stored AppData is deserialized from its Data JSON, and anything else
                // is cast directly, throwing InvalidCastException on a mismatch.
                if (typeof(T) == typeof(string))
                    return state.CurrentState as T;

                AppData appData = state.CurrentState as AppData;
                if (appData != null)
                {
                    return JsonConvert.DeserializeObject<T>(appData.Data);
                }


            }

            return state == null ? null : (T)state.CurrentState;
        }
        public static bool? GetCurrentStateAsBool(string stateName)
        {
            AppState state = GetState(stateName);

            // A stored null gives null; a stored value that is not a bool throws
            // InvalidCastException.
            return state == null ? null : (bool?)state.CurrentState;
        }
        public static T GetPreviousState<T>(string stateName) where T : class
        {
            AppState state = GetState(stateName);

            return state == null ? null : (T)state.PreviousState;
        }
        public static bool IsPersistedState(string stateName)
        {
            // True once any Set for the name has run, even if the value stored was null.
            return stateMapper.ContainsKey(stateName);
        }
    }
}
