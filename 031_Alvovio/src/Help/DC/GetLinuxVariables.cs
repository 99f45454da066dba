using System;
using System.Collections.Generic;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// Reads the environment for all three targets into one flat list of name, value and target.
    /// </summary>
    public class GetLinuxVariables
    {
        #region Methods

        public GetLinuxVariables()
        {
            
        }

        /// <summary>
        /// Entries come in the order user, machine, process, so a name set at several levels
        /// appears once per level.
        /// </summary>
        public void Run(out List<LinuxVarInfo> list)
        {
            var lst = new List<LinuxVarInfo>();

            var ef1 = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            LinuxVarInfo temp1;
            foreach (System.Collections.DictionaryEntry item1 in ef1)
            {
                temp1 = new LinuxVarInfo();
                temp1.Name = item1.Key.ToString();
                // Value.ToString() throws if a dictionary entry holds a null value.
                temp1.Value = item1.Value.ToString();
                temp1.Type = EnvironmentVariableTarget.User;
                lst.Add(temp1);
            }

            var ef2 = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
            LinuxVarInfo temp2;
            foreach (System.Collections.DictionaryEntry item2 in ef2)
            {
                temp2 = new LinuxVarInfo(); 
                temp2.Name = item2.Key.ToString();
                temp2.Value = item2.Value.ToString();
                temp2.Type = EnvironmentVariableTarget.Machine;              
                lst.Add(temp2);
            }

            var ef3 = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
            LinuxVarInfo temp3;
            foreach (System.Collections.DictionaryEntry item3 in ef3)
            {
                temp3 = new LinuxVarInfo();
                temp3.Name = item3.Key.ToString();
                temp3.Value = item3.Value.ToString();
                temp3.Type = EnvironmentVariableTarget.Process;
                lst.Add(temp3);
            }

            list = lst;
        }

        #endregion

        #region Properties

        #endregion

        /// <summary>
        /// A struct, so copies taken from the list are independent of the stored element.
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
