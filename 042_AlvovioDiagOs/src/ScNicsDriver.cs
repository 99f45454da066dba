/*
 * Adds driver file lists to the NicTbl rows that ScNics inserts. GetNicFileDriver queries WMI for
 * network adapters and for links between signed PnP drivers and their data files, pairs the two by
 * PnP device id, and reads the SourceDisksFiles section of each matched inf file to build full
 * paths under the system directory. WriteNicInfo then joins each adapter's paths with pipes and
 * updates the NicTbl rows whose IPv4 or IPv6 index equals that adapter's interface index. Because
 * this code only updates, the rows must already exist from ScNics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Os
	{
	/// <summary>
	/// Nic driver files collector
	/// </summary>
    public class ScNicsDriver : Collector
		{
		/// <summary>
		/// Run collector
		/// </summary>
        public override SdCmdTbl.Status Run ()
			{
			// WriteNicInfo swallows its own exceptions, so Run returns Completed even when no row
			// was updated.
			Sql.TransactionBegin (Db);
            WriteNicInfo();
			Sql.TransactionEnd (Db);

			return SdCmdTbl.Status.Completed;
			}

        /// <summary>
        /// Write Nic Info
        /// </summary>
        private void WriteNicInfo ()
            {
            try
                {
                int interfaceIndex = 0;
                List<DeviceDetails> pnpDeviceWithDriverFiles = GetNicFileDriver ();
  
                foreach (DeviceDetails data in pnpDeviceWithDriverFiles)        
                    {
                    // int.TryParse sets interfaceIndex to 0 when the text is empty or not a
                    // number, so such an adapter targets rows whose index column is 0.
                    int.TryParse (data.InterfaceIndex, out interfaceIndex);
                    
                    string driverFiles = ConvertToPipeString (data.DriverFiles);

                    Sql<NicTbl> nicSql = new Sql<NicTbl>(Db);
                    nicSql.AddField(NicTbl.FileDriver_LTH, driverFiles);
                    // A row matches when its IPv4 index or its IPv6 index equals the WMI interface
                    // index. Every matching row gets the same file list.
                    nicSql.Where.And<int>(NicTbl.IndexIp4_LTH, SqlWhere.Operator.Equal, interfaceIndex);
                    nicSql.Where.Or<int>(NicTbl.IndexIp6_LTH, SqlWhere.Operator.Equal, interfaceIndex);                    
                    nicSql.Update();
                    }
                }

            catch
                {
                }
            }

        /// <summary>
        /// Used to get the Sys driver files
        /// </summary>
        /// <returns>Returns the driver file list</returns>
        private List<DeviceDetails> GetNicFileDriver ()
            {
            // Works in four steps: read adapters, read driver-to-file associations, pair them,
            // then read each inf file. Any exception ends the work and returns the pairs collected
            // so far.
            List<Device> networkAdapters = new List<Device>();

            List<DeviceDetails> driverInfCimFiles = new List<DeviceDetails>();
            List<DeviceDetails> driverInfFiles = new List<DeviceDetails>();

            try
                {
                //Step 1: Get the currently installed network adapter's device ids
                SelectQuery wmiAdapterQuery = new SelectQuery ("Win32_NetworkAdapter");
                ManagementObjectSearcher wmiAdapterSearcher = new ManagementObjectSearcher(wmiAdapterQuery);
                       
                foreach (ManagementObject mo in wmiAdapterSearcher.Get())                 
                    {
                    Device device = new Device();
                    
                    device.Name = mo["Name"] == null ? "" : mo["Name"].ToString();
                    device.PnpDeviceId = mo["PNPDeviceID"] == null ? "" : mo["PNPDeviceID"].ToString();
                    device.InterfaceIndex = mo["InterfaceIndex"] == null ? "" : mo["InterfaceIndex"].ToString();

                    networkAdapters.Add (device);
                    }

                //Step 2: Get pnpsigneddriver to cim_datafile relationships.
                SelectQuery wmiPnpSignedCimQuery = new SelectQuery ("Win32_PnPSignedDriverCIMDataFile");
                ManagementObjectSearcher wmiPnpSignedCimSearcher  = new ManagementObjectSearcher(wmiPnpSignedCimQuery);
                        
                foreach (ManagementObject mo in wmiPnpSignedCimSearcher.Get())                 
                    {
                    // The Antecedent value is a WMI object path. Removing this machine-specific
                    // prefix, the quotes and the doubled backslashes leaves a device id in the
                    // same form as the adapter's PNPDeviceID.
                    string deviceIdPrefix = "\\\\" + System.Environment.MachineName + "\\ROOT\\cimv2:Win32_PnPSignedDriver.DeviceID=";

                    string pnpSignedDrivers = mo["Antecedent"] == null ? "" : mo["Antecedent"].ToString();                       //pnp_signed_driver  
                    pnpSignedDrivers = pnpSignedDrivers.Replace (deviceIdPrefix, string.Empty);
                    pnpSignedDrivers = pnpSignedDrivers.Replace("\"", string.Empty);
                    pnpSignedDrivers = pnpSignedDrivers.Replace("\\\\", "\\");
  
                    DeviceDetails data = new DeviceDetails();
                    data.PnPSignedDriver = pnpSignedDrivers;
                    // Dependent is still a full CIM_DataFile object path here. Step 3 strips it
                    // down to a file path.
                    data.CIMDataFile = mo["Dependent"] == null ? "" : mo["Dependent"].ToString();                                        //inf path

                    driverInfCimFiles.Add (data);
                    }

                //Step 3: Merge data retrieved from Query1 and Query2        
                foreach (Device pdx in networkAdapters)
                    {
                    // Both ids are upper-cased, so the comparison ignores case. Find returns only
                    // the first matching association, and adapters with no match are left out of
                    // the result.
                    DeviceDetails foundDevice = driverInfCimFiles.Find (dd => dd.PnPSignedDriver.ToUpper() == pdx.PnpDeviceId.ToUpper());
                    if (foundDevice != null)
                        {
                        string rootPrefix = "\\\\" + System.Environment.MachineName + "\\ROOT\\cimv2:CIM_DataFile.Name=";
                        // Removing the CIM_DataFile prefix and the quotes leaves the path of the
                        // inf file that IniReader reads in Step 4.
                        foundDevice.ValidInfPath = foundDevice.CIMDataFile.Replace (rootPrefix, string.Empty).Replace("\"", string.Empty);
                        foundDevice.Name = pdx.Name;
                        foundDevice.InterfaceIndex = pdx.InterfaceIndex;

                        driverInfFiles.Add (foundDevice);
                        }           
                    }

                //Step 4: Get driver file names
                foreach (DeviceDetails dd in driverInfFiles)
                    {
                    List<string> filename = new List<string>();

                    string[] keysWithValues = IniReader.GetAllKeysInIniFileSection("SourceDisksFiles", dd.ValidInfPath);

                    foreach (string str in keysWithValues)
                        {
                        // Each entry has the form key=value, and the part before '=' is the file
                        // name. Example: "abc.sys=1" yields abc.sys, which becomes the system
                        // directory plus \Drivers\abc.sys, while "abc.dll=1" becomes the system
                        // directory plus \abc.dll.
                        string filenameKey = str.Substring (0, str.IndexOf ('='));
                        if (Path.GetExtension(filenameKey) == ".sys")
                            {
                            filenameKey = System.Environment.SystemDirectory + "\\Drivers\\" + filenameKey;
                            filename.Add (filenameKey);
                            }
                        else
                            {
                            filenameKey = System.Environment.SystemDirectory + "\\" + filenameKey;
                            filename.Add (filenameKey);
                            }
                        }

                    dd.DriverFiles = filename;
                    }
                }

            catch (Exception)
                {
                }

            return driverInfFiles;
            }

        /// <summary>
        /// Converts to a pipe string
        /// </summary>
        /// <param name="driverfiles">The driver file list</param>
        /// <returns>Returns a pipe string</returns>
        private string ConvertToPipeString (List<string> driverfiles)
            {
            // Appends a pipe after every file, then trims the trailing one. Example: a.sys and
            // b.dll give "a.sys|b.dll", and an empty list gives an empty string.
            string driverFiles = string.Empty;
            foreach (string data in driverfiles)
                {
                driverFiles = driverFiles + data + "|";
                }

            //take trailing pipes off
            return driverFiles.TrimEnd(new char[] { '|' });
            }
        }
    }
