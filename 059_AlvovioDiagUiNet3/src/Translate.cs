/*
 * Base for calls to the cloud translation API: a subclass names the command, supplies its request
 * and reply objects and chooses how to send. Call signs the request, sends it through CallCloudApi
 * and, on success, runs CloudApiResponse. The sender stores the reply body in ServerResponse,
 * whose setter passes it to SetSendJson for parsing before storing it. A body is therefore parsed
 * as soon as it is read, even when the status is not OK.
 */
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Alvovio.Diag.Ui.Net3
{
    abstract class Translate
    {
        internal const string UrlRoot = "https://translation.example/mt/v1/";

        abstract internal string CloudCmd { get; }
        abstract internal SendJson SendJson { get; }
        abstract internal ReceiveJson ReceiveJson { get; }

        private string _ServerResponse;
        internal string ServerResponse
        {
            get
            {
                return _ServerResponse;
            }
            set
            {
                SetSendJson(value);
                _ServerResponse = value;
            }
        }

        internal Translate() { }

        /// <summary>
        /// Returns false when sending fails or the status is not OK, and skips CloudApiResponse in
        /// that case; the token is recreated on each call.
        /// </summary>
        internal bool Call()
        {
            SendJson.CreateAuthToken(CloudCmd);
            if(CallCloudApi())
            {
                CloudApiResponse();
                return true;
            }
            return false;
        }

        abstract protected bool CallCloudApi();
        abstract protected void CloudApiResponse();
        abstract protected void SetSendJson(string response);

        internal virtual List<Field> Fields
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Lists language pairs with a GET request; the reply is parsed into LangPairsReceiveJson when
    /// ServerResponse is set.
    /// </summary>
    class LangPairs : Translate
    {
        internal override string CloudCmd
        {
            get
            {
                return "languagepairs";
            }
        }

        private LangPairsJson _SendJson = new LangPairsJson();
        internal override SendJson SendJson
        {
            get
            {
                return _SendJson;
            }
        }

        private LangPairsReceiveJson _ReceiveJson;
        internal override ReceiveJson ReceiveJson
        {
            get
            {
                return _ReceiveJson;
            }
        }

        protected override bool CallCloudApi()
        {
            return new WebGet(this).Send();
        }

        protected override void CloudApiResponse()
        {
        }

        /// <summary>
        /// Deserializes the body and walks each pair, writing source and target codes as lines such
        /// as en to de; Data must not be null, or the loop throws.
        /// </summary>
        protected override void SetSendJson(string response)
        {
            _ReceiveJson = JsonConvert.DeserializeObject<LangPairsReceiveJson>(response);

            var pairs = new StringBuilder();
            foreach (var data in _ReceiveJson.Data)
            {
                pairs.AppendFormat("{0} to {1}",
                    data.Source.Code,
                    data.Target.Code);
                pairs.AppendLine();
            }
        }
    }

    /// <summary>
    /// A name and value pair whose value defaults to an empty string when only the name is given.
    /// </summary>
    class Field
    {
        internal string Name { get; set; }
        internal string Value { get; set; }

        internal Field(string name)
        {
            Name = name;
            Value = string.Empty;
        }

        internal Field(string name, string value)
            : this (name)
        {
            Value = value;
        }
    }
}
