/*
 * Translates text through the cloud service's translations command with a JSON POST, and wait is
 * true in every request. GetText fills the request, runs Call and reads TargetContent from the
 * reply that was parsed when ServerResponse was set. When there is no reply, no Data or an empty
 * TargetContent, GetText returns its input unchanged.
 */
using Newtonsoft.Json;

namespace Alvovio.Diag.Ui.Net3
{
    public class TranslationsJsonSend : SendJson
    {
        public string sourceLanguage { get; set; }
        public string targetLanguage { get; set; }
        public string contentFormat { get; set; }
        public string contentType { get; set; }
        public string content { get; set; }
        public bool wait { get; set; }

        public TranslationsJsonSend()
        {
            contentFormat = SendJson.ContentFormat;
            contentType = SendJson.ContentType;
            wait = true;
        }
    }

    public class TranslationsJsonReceive : ReceiveJson
    {
        public string RequestID { get; set; }
        public TranslationsJsonData Data { get; set; }
    }

    public class TranslationsJsonData
    {
        public string TargetContent { get; set; }
        public string TranslationId { get; set; }
        public bool FromCache { get; set; }
    }

    class Translations : Translate
    {
        private TranslationsJsonSend _SendJson = new TranslationsJsonSend();
        internal override SendJson SendJson
        {
            get
            {
                return _SendJson;
            }
        }

        internal override ReceiveJson ReceiveJson
        {
            get
            {
                return _ReceiveJson;
            }
        }

        internal override string CloudCmd
        {
            get
            {
                return "translations";
            }
        }

        /// <summary>
        /// Two-argument form that translates from English, so GetText(text, de) is the same as
        /// GetText(text, en, de).
        /// </summary>
        internal string GetText(string content, string targetLanguage)
        {
            return GetText(content, "en", targetLanguage);
        }

        /// <summary>
        /// The result of Call is not checked; the fallback rests on GetTranslation. Example: if the
        /// service cannot be reached, nothing is parsed, GetTranslation gives an empty string and
        /// printer comes back as printer.
        /// </summary>
        internal string GetText(string content, string sourceLanguage, string targetLanguage)
        {
            _SendJson.content = content;
            _SendJson.sourceLanguage = sourceLanguage;
            _SendJson.targetLanguage = targetLanguage;
            Call();
            var translatedText = GetTranslation();
            if (!string.IsNullOrEmpty(translatedText))
            {
                return translatedText;
            }
            return content;
        }

        private  TranslationsJsonReceive _Response;
        protected override bool CallCloudApi()
        {
            return new WebPost(this).Send();
        }

        protected override void CloudApiResponse()
        {
            ParseResponse();
        }

        private TranslationsJsonReceive _ReceiveJson;
        /// <summary>
        /// Empty when no reply was parsed or the reply has no Data.
        /// </summary>
        internal string GetTranslation()
        {
            if (_ReceiveJson == null || _ReceiveJson.Data == null)
            {
                return string.Empty;
            }
            return _ReceiveJson.Data.TargetContent;
        }

        /// <summary>
        /// Parses the stored ServerResponse a second time, into _Response.
        /// </summary>
        private void ParseResponse()
        {
             _Response = JsonConvert.DeserializeObject<TranslationsJsonReceive>(ServerResponse);
        }

        /// <summary>
        /// Called from the ServerResponse setter; this fills the _ReceiveJson that GetTranslation
        /// reads.
        /// </summary>
        protected override void SetSendJson(string response)
        {
            _ReceiveJson = JsonConvert.DeserializeObject<TranslationsJsonReceive>(response);
        }
    }
}
