/*
 * Reads the environment variables of the user, machine and process scopes through
 * Environment.GetEnvironmentVariables and returns them as one flat list of LinuxVarInfo entries,
 * each tagged with its scope. The list holds all user entries first, then machine, then process,
 * and a name set in several scopes appears once per scope. OsLinuxEnvironment calls Run and maps
 * each entry's scope to a table column.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Help.DC
{
    public class GetLinuxVariables
    {
        #region Methods

        public GetLinuxVariables()
        {
            
        }

        /// <summary>
        /// Builds a new list on every call and assigns the out argument only at the end, so if any
        /// read throws, the caller's variable keeps its earlier value.
        /// </summary>
        public void Run(out List<LinuxVarInfo> list)
        {
            var lst = new List<LinuxVarInfo>();

            // On non-Windows .NET the User and Machine scopes give empty dictionaries, so on Linux
            // the entries come in practice from the process scope.
            var userVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            LinuxVarInfo userVar;
            foreach (System.Collections.DictionaryEntry item1 in userVars)
            {
                userVar = new LinuxVarInfo();
                userVar.Name = item1.Key.ToString();
                userVar.Value = item1.Value.ToString();
                userVar.Type = EnvironmentVariableTarget.User;
                lst.Add(userVar);
            }

            var machineVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
            LinuxVarInfo machineVar;
            foreach (System.Collections.DictionaryEntry item2 in machineVars)
            {
                machineVar = new LinuxVarInfo(); 
                machineVar.Name = item2.Key.ToString();
                machineVar.Value = item2.Value.ToString();
                machineVar.Type = EnvironmentVariableTarget.Machine;              
                lst.Add(machineVar);
            }

            var processVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
            LinuxVarInfo processVar;
            foreach (System.Collections.DictionaryEntry item3 in processVars)
            {
                processVar = new LinuxVarInfo();
                processVar.Name = item3.Key.ToString();
                processVar.Value = item3.Value.ToString();
                processVar.Type = EnvironmentVariableTarget.Process;
                lst.Add(processVar);
            }

            list = lst;
        }

        #endregion

        #region Properties

        #endregion

        /// <summary>
        /// Plain value record; Run fills its fields one by one after the default constructor rather
        /// than through the three-argument constructor.
        /// </summary>
        [Serializable]
        public struct LinuxVarInfo
        {
            public string Name;
            public EnvironmentVariableTarget Type;
            public string Value;

            public LinuxVarInfo(EnvironmentVariableTarget type, string name, string value)
            {
                Type = type;
                Name = name;
                Value = value;
            }
        }
    }
}
