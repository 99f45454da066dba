/*
 * Returns a persistent machine id for telemetry, stored as the MachineId value under a fixed
 * registry key. Get builds a fresh instance, which first looks for the value in HKLM and then in
 * HKCU. If one of them holds it, the id is read from there; otherwise a newly generated id is
 * written, trying HKLM before HKCU. _IsKeyPresent carries the lookup result from
 * IsMachineIdPresent to the read, so the lookup must run first. Registry errors are swallowed
 * throughout and the fresh id is returned instead.
 */
using System;
using Microsoft.Win32;

namespace Alvovio.Diag.Framework
{
    internal class TelemetryMachineId
    {
        private const string MachineIdValueName = "MachineId";
        private const string RegPath = @"Software\Alvovio\BrileRo";
        enum KeyPresent { NotPresent, PresentHklm, PresentHkcu };
        private KeyPresent _IsKeyPresent;

        internal static string Get()
        {
            TelemetryMachineId tmid = new TelemetryMachineId();
            return tmid.GetMachineId();
        }

        private string GetMachineId()
        {
            // The new id is generated on every call and doubles as the fallback if reading the
            // stored one fails.
            string machineId = SdGuid.Guid();
            if(IsMachineIdPresent() == KeyPresent.NotPresent)
            {
                // The id is returned even if neither hive could be written, so a later call would
                // produce a different one.
                CreateMachineId(machineId);
            }
            else
            {
                machineId = GetMachineId(machineId);
            }

            return machineId;
        }

        private KeyPresent IsMachineIdPresent()
        {
            _IsKeyPresent = KeyPresent.NotPresent;

            if (IsMachineIdPresent(Registry.LocalMachine))
            {
                _IsKeyPresent = KeyPresent.PresentHklm;
            }
            else
            {
                if (IsMachineIdPresent(Registry.CurrentUser))
                {
                    _IsKeyPresent = KeyPresent.PresentHkcu;
                }
            }

            return _IsKeyPresent;
        }

        private bool IsMachineIdPresent(RegistryKey key)
        {
            bool isPresent = false;
            try
            {
                using (RegistryKey subkey = key.OpenSubKey(RegPath))
                {
                    if(subkey != null)
                    {
                        string[] valueNames = subkey.GetValueNames();
                        foreach(string name in valueNames)
                        {
                            // Value names are compared with exact, case-sensitive equality; any
                            // exception while opening or reading leaves the result false.
                            if(name.Equals(MachineIdValueName))
                            {
                                isPresent = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
            
            return isPresent;
        }

        private string GetMachineId(string machineId)
        {
            string machineIdKeyValue = machineId;

            RegistryKey key = Registry.LocalMachine;
            if (_IsKeyPresent == KeyPresent.PresentHkcu)
            {
                key = Registry.CurrentUser;
            }

            RegistryKey subkey = null;
            try
            {
                subkey = key.OpenSubKey(RegPath);
                // If the key is gone, OpenSubKey returns null and the GetValue call throws. If the
                // value is missing, GetValue returns null and ToString throws. Either way the
                // catch absorbs the exception, leaving the fresh id as the result.
                machineIdKeyValue = subkey.GetValue(MachineIdValueName).ToString();
            }
            catch{}
            {
                if(subkey != null)
                {
                    subkey.Close();
                }
            }

            return machineIdKeyValue;
        }

        private void CreateMachineId(string machineId)
        {
            // Falls back to HKCU only when creating the key or writing the value in HKLM threw.
            if(!CreateMachineId(Registry.LocalMachine, machineId))
            {
                CreateMachineId(Registry.CurrentUser, machineId);
            }
        }

        private bool CreateMachineId(RegistryKey key, string machineId)
        {
            bool success = false;
            RegistryKey subkey = null;
            try
            {
                subkey = key.CreateSubKey(RegPath);
                subkey.SetValue(MachineIdValueName, machineId);
                success = true;
            }
            catch {}
            {
                if(subkey != null)
                {
                    subkey.Close();
                }
            }

            return success;
        }    
    }
}
