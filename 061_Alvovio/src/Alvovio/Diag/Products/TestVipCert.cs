/*
 * Loads a password-protected client certificate from a file, attaches it to a SOAP client, asks
 * the server named in a VipCertStatus for its time, and writes the outcome back into that status
 * object. Test is the entry point: it builds the client, applies the certificate, sets SOAP 1.1
 * and then queries; any exception becomes an Error status with a text key or the raw message.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web.Services.Protocols;
using System.Security;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using System.Net.Security;
using Valmebex;

namespace Alvovio.Diag.Products
{
    public class TestVipCert
    {
        const string _SoapVersion = "1.1";

        /// <summary>
        /// Recreated on every Test call, so GetServerTimeClientAuth depends on ApplyCert having
        /// already added the certificate to it.
        /// </summary>
        private vipSoapInterfaceService _ClientAuthI;

        public SecureString Password { get; set; }
        public VipCertStatus VipCertStatus { get; set; }

        /// <summary>
        /// Fixed values sent in every GetServerTime request; mgmtPrefix is appended to the server
        /// name to form the endpoint.
        /// </summary>
        string version = "2.0", nonce = "VIPDEMO", mgmtPrefix = "/mgmt/soap";

        public TestVipCert(VipCertStatus vipCertStatus, SecureString password)
        {
            VipCertStatus = vipCertStatus;
            Password = password;
        }

        public void Test()
        {
            try
            {
                _ClientAuthI = new vipSoapInterfaceService();
                ApplyCert(_ClientAuthI);
                _ClientAuthI.SoapVersion = SoapProtocolVersion.Soap11;
                GetServerTimeClientAuth();
            }
            catch (Exception e)
            {
                // If HResult cannot be read, the code stays 0 and the exception message is used.
                int errorCode = 0;
                try
                {
                    errorCode = e.HResult;
                }
                catch (Exception)
                {
                }

                // Three known HResult values map to text keys; any other code, including 0, falls
                // through to the exception message.
                if (errorCode == -2147024810)
                {
                    VipCertStatus.Result = "IncorrectPassword_LT"; // Text in the .txt file. Key value must exist in the .txt files
                }
                else if (errorCode == -2147024894)
                {
                    VipCertStatus.Result = "InvalidVIPFile_LT"; // Text in the .txt file. Key value must exist in the .txt files
                }
                else if (errorCode == -2146233079)
                {
                    VipCertStatus.Result = "CantResolveVIPServer_LT"; // Text in the .txt file. Key value must exist in the .txt file
                }
                else
                {
                    VipCertStatus.Result = e.Message;
                }
                VipCertStatus.Status = VipCertStatus.StatusType.Error;
            }
        }

        private void GetServerTimeClientAuth()
        {
            _ClientAuthI.Url = "https://" + VipCertStatus.Server + mgmtPrefix;
            GetServerTimeType req = new GetServerTimeType();
            req.Version = version;
            req.Id = nonce;
            GetServerTimeResponseType resp = _ClientAuthI.GetServerTime(req);
            VipCertStatus.Result = resp.Status.StatusMessage;

            // Only the first reason code is checked; when it is nonzero, Result keeps the server's
            // status message.
            if (resp.Status.ReasonCode[0] != 0)
            {
                VipCertStatus.Status = VipCertStatus.StatusType.Error;
                return;
            }
            
            VipCertStatus.Status = VipCertStatus.StatusType.Ok;
            VipCertStatus.ServerTime = resp.Timestamp;
            // Overwrites the server's status message set above with a formatted text key that
            // carries the timestamp.
            VipCertStatus.Result = LtString.Format("VipCertResult_LT", resp.Timestamp.ToString()); // No dependencies with the xml file
        }

        private void ApplyCert(vipSoapInterfaceService v)
        {
            // A missing file, or a password that cannot open the certificate, throws here and is
            // reported by Test's catch.
            FileStream fs = File.Open(VipCertStatus.FileName, FileMode.Open, FileAccess.Read);
            var buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            fs.Close();
            X509Certificate2 xcert = new X509Certificate2(buffer, Password);
            v.ClientCertificates.Add(xcert);
        }
    }
}
