/*
 * Wraps native proxy configuration calls through function pointers held in field order.
 * SetProxyInformation packs its managed arguments into a WinHttpProxyInfo passed by reference.
 * SetProxyCredentials hands the password over as a raw Unicode pointer, or as a null pointer when
 * none is given.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win.SMR
{
    struct VProxyConfiguration
    {
        IntPtr _SetProxyAutoConfig;
        IntPtr _SetProxyInformation;
        IntPtr _SetProxyCredentials;

        public SmrReturnCode SetProxyAutoConfig(
            IntPtr inst,
            bool auto_detect_enabled,
            string autoconfig_url)
        {
            Smr.Log(inst, auto_detect_enabled, autoconfig_url);
            return Invoke.HResult(_SetProxyAutoConfig, inst, auto_detect_enabled, autoconfig_url).Check();
        }

        public SmrReturnCode SetProxyInformation(
            IntPtr inst,
            ProxyType access_type,
            string proxy,
            string proxy_bypass)
        {
            Smr.Log(inst, access_type, proxy, proxy_bypass);
            WinHttpProxyInfo proxy_info = new WinHttpProxyInfo();
            // The access type enum is stored as a uint in dwAccessType, so its values must match
            // the native access type numbers.
            proxy_info.dwAccessType = (uint)access_type;
            proxy_info.lpszProxy = proxy;
            proxy_info.lpszProxyBypass = proxy_bypass;
            return Invoke.HResult(_SetProxyInformation, inst, ref proxy_info).Check();
        }

        public SmrReturnCode SetProxyCredentials(
            IntPtr inst,
            string username,
            SdSecureString password)
        {
            Smr.Log(inst, username, password);
            // A null password is sent as IntPtr.Zero instead of a string pointer.
            if (password == null)
            {
                return Invoke.HResult(_SetProxyCredentials, inst, username, IntPtr.Zero).Check();
            }
            // The using block disposes the wrapper once the call returns, so s_w.Ptr is only meant
            // for this one call.
            using (var s_w = password.GetUnicodeStrForPInvoke())
            {
                return Invoke.HResult(_SetProxyCredentials, inst, username, s_w.Ptr).Check();
            }
        }
    }

}
