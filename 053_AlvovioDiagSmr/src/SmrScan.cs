/*
 * Turns the scan settings into a configuration for the Smr engine, creates that engine, and checks
 * whether a reputation lookup can be completed. The SmrSetting instance is the shared state: the
 * properties read and write it directly, and CreateSmr copies its user, rootkit and proxy values
 * into a new SmrConfiguration. UpdateIsRepDbAvailable first checks support and the network, then
 * submits a query for one file. It waits for that file's result and stores whether one arrived in
 * IsRepDbAvailable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Framework.WinApi;
using static Alvovio.Diag.Framework.WinApi.Process;
using static Alvovio.Diag.Framework.WinApi.Network;

namespace Alvovio.Diag.Smr
{
    public abstract class SmrScan : SmrScanBase
    {
        #region members
        /// <summary>
        /// Set once by the constructor; ScanType reports its name as the scan type string.
        /// </summary>
        private SmrType _smrType;
        
        #endregion members

        #region fields
        protected override string ScanType
        {
            get
            {
                return _smrType.ToString();
            }
        }
        #endregion fields;

        #region properties
        /// <summary>
        /// These properties pass straight through to SmrSetting, so assigning a new SmrSetting
        /// changes what they read and write.
        /// </summary>
        public bool IsScanRootKit
        {
            get { return SmrSetting.ScanRootKit; }
            set { SmrSetting.ScanRootKit = value; }
        }

        public bool ScanAllUserProfiles
        {
            get { return SmrSetting.ScanAllUsers; }
            set { SmrSetting.ScanAllUsers = value; }
        }

        /// <summary>
        /// Returns the list itself, so tokens added to it change which users CreateSmr adds.
        /// </summary>
        public List<SmrUserToken> UserTokens
        {
            get { return SmrSetting.ScanAsUsers; }
        }

        #endregion

        public SmrSetting SmrSetting
        {
            get;
            set;
        }


        #region constructor
        public SmrScan(SmrType type)
        {
            _smrType = type;
            SmrSetting = new SmrSetting();
        }
        #endregion constructor


        #region public methods / operators
        /// <summary>
        /// Each call replaces the previous configuration and engine. The return value is the new
        /// engine's RebootRequired flag.
        /// </summary>
        public override bool CreateSmr(string machineId)
        {

            SmrConfiguration = new SmrConfiguration(machineId);
            SmrConfiguration.ExcludeClass3Signed = false;            
            SmrConfiguration.ScanAllUsers = SmrSetting.ScanAllUsers;
            
            
            SmrUser smrUser;
            
            // When any user tokens are set, the calling process's own token is added first. With
            // two tokens the list then holds three users, the process's own user first. The token
            // is disposed when the using block ends, after SetUser has read its handle.
            if (SmrSetting.ScanAsUsers.Count > 0)
            {
                using (ProcessToken tokenSelf = Process.OpenTokenForImpersonation())
                {
                    
                    smrUser = new SmrUser();
                    smrUser.SetUser(tokenSelf.Handle);
                    SmrConfiguration.ScanAsUsers.Add(smrUser);

                }
            }
            
            foreach (SmrUserToken user in SmrSetting.ScanAsUsers)
            {
                try
                {
                    smrUser = new Alvovio.Diag.Framework.Win.SMR.SmrUser();
                    smrUser.SetUser(user.Token);
                    SmrConfiguration.ScanAsUsers.Add(smrUser);
                }
                catch (Exception ex)
                {
                    // Users added before the failing one stay in the configuration when this
                    // exception propagates.
                    throw new Exception("Error adding user " + user.Username, ex);
                }
            }         

            if (SmrSetting.ScanRootKit)
            {
                SmrConfiguration.RootkitDetectionMode = RootkitDetectionMode.RootkitDetectionModeDetect;
            }

            // Checked after ScanRootKit, so when both flags are set the remove mode is the one
            // kept.
            if (SmrSetting.UseRootKitResults)
            {
                SmrConfiguration.RootkitDetectionMode = RootkitDetectionMode.RootkitDetectionModeRemove;
            }
            if (SmrSetting.Proxy.UseAuthentication)
            {
                SmrConfiguration.ProxyAuthorizationPassword = SmrSetting.Proxy.Password;
                SmrConfiguration.ProxyAuthorizationUsername = SmrSetting.Proxy.UserName;
            }
            // An explicit proxy becomes the address plus ":port" when the port is non-zero. For
            // example, address "host" with port 8080 gives "host:8080", while port 0 leaves "host"
            // alone.
            if (SmrSetting.Proxy.Type == SmrProxySettings.ProxyType.Explicit)
            {
                StringBuilder proxyServerBuilder = new StringBuilder(SmrSetting.Proxy.Address);
                if (SmrSetting.Proxy.Port != default(int))
                {
                    proxyServerBuilder.Append(":" + SmrSetting.Proxy.Port.ToString());
                }
                
                SmrConfiguration.ProxyServer = proxyServerBuilder.ToString();
            }
            else
            {
                // For other proxy types, the autoconfig URL and auto-detect can both be set at
                // once.
                if (SmrSetting.Proxy.UseAutoconfigUrl)
                {
                    SmrConfiguration.ProxyAutoConfigureURL = SmrSetting.Proxy.AutoconfigUrl;
                }
                
                if (SmrSetting.Proxy.Type == SmrProxySettings.ProxyType.AutoDetect)
                {
                    SmrConfiguration.ProxyAutoDetect = true;
                }

            }
            
            
            Smr = new Alvovio.Diag.Framework.Win.SMR.Smr(SmrConfiguration);
            return Smr.RebootRequired;
        }

        /// <summary>
        /// Returns false without any query when SMR is unsupported. When the network check fails,
        /// it returns whatever IsRepDbAvailable already held.
        /// </summary>
        public bool UpdateIsRepDbAvailable()
        {
            if (!IsSMRSupported())
            {
                return false;
            }

            IsNetv4Connected network = new IsNetv4Connected();
            if (network.Status)
            {
                SmrReputationQuery smrReputationQuery = new SmrReputationQuery();

                smrReputationQuery.BeginQuery(
                    "REPUTATION_SERVICE_KEY",
                    "reputation-service.example",
                    "Support Tool",
                    SmrSetting.Proxy.GetProxyConfig());

                SmrFileInfo fileInfo = GetBrileRoSmrFileInfo();

                smrReputationQuery.AddToQuery(fileInfo);

                smrReputationQuery.SubmitQuery();

                // Each wait is limited to 60000 ms. An exception from either the wait or the
                // result lookup marks the database unavailable. The returned reputation is not
                // inspected; getting a result is what counts.
                try
                {
                    smrReputationQuery.WaitForResults(60000u);
                    try
                    {
                        // The file's hex SHA-256 string is converted to bytes, which key the
                        // result lookup.
                        byte[] sha256AsByteArray = SmrLpRep.HexStrToData(fileInfo.SHA256Hash);
                        SmrReputation rep =
                            smrReputationQuery.GetResult(sha256AsByteArray, 60000u);
                        IsRepDbAvailable = true;
                    }
                    catch (Exception)
                    {
                        IsRepDbAvailable = false;
                    }
                }
                catch (Exception)
                {
                    IsRepDbAvailable = false;
                }
            }
            return IsRepDbAvailable;
        }

        #endregion public methods / operators

    }
}
