/*
 * Wraps four native HTTP functions whose pointers sit in the struct's fields in the same order as
 * the native table, so reordering the fields would call the wrong function. Each method logs its
 * arguments through Smr.Log, then calls the matching pointer with the instance first and passes
 * the resulting HRESULT through Check.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    struct VHTTPDownload
    {
        IntPtr _SetUserAgent;
        IntPtr _SetProxyInformation;
        IntPtr _Download;
        IntPtr _Upload;

        public SmrReturnCode SetUserAgent(IntPtr inst, string user_agent)
        {
            Smr.Log(inst, user_agent);
            return Invoke.HResult(_SetUserAgent, inst, user_agent).Check();
        }

        /// <summary>
        /// proxy_info goes over as a raw pointer, unlike VProxyConfiguration, which builds the
        /// proxy structure itself.
        /// </summary>
        public SmrReturnCode SetProxyInformation(
            IntPtr inst,
            IntPtr proxy_info)
        {
            Smr.Log(inst, proxy_info);
            return Invoke.HResult(_SetProxyInformation, inst, proxy_info).Check();
        }

        public SmrReturnCode Download(
            IntPtr inst,
            string uri,
            IntPtr output_stream,
            NetworkResiliencyEffort how_hard_to_try)
        {
            Smr.Log(inst, uri, output_stream, how_hard_to_try);
            // The effort enum is passed as its int value, so its members must keep the numbers the
            // native side expects.
            return Invoke.HResult(
                _Download, 
                inst, 
                uri, 
                output_stream, 
                (int)how_hard_to_try).Check();
        }

        public SmrReturnCode Upload(
            IntPtr inst,
            string uri,
            string verb,
            string headers,
            IntPtr input_stream,
            IntPtr output_stream,
            NetworkResiliencyEffort how_hard_to_try)
        {
            Smr.Log(inst, uri, verb, headers, input_stream, output_stream, how_hard_to_try);
            SmrReturnCode ret = Invoke.HResult(
                _Upload,
                inst,                
                uri,
                verb,
                headers, 
                input_stream,
                output_stream, 
                (int)how_hard_to_try).Check();
            return ret;
        }
    }
}
