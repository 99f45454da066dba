/*
 * Data shapes for the translation service's language-pairs call. LangPairsJson is the request body
 * and builds on SendJson; LangPairsReceiveJson, LangPairsData and LangPair hold the parsed reply.
 * Newtonsoft.Json fills the reply classes by matching JSON names to property names.
 */
namespace Alvovio.Diag.Ui.Net3
{
    public abstract class ReceiveJson
    {
        public bool Success { get; set; }
    }

    public class LangPairsJson : SendJson
    {
        public string sourceLanguage { get; set; }
        public string targetLanguage { get; set; }
        public string contentFormat { get; set; }
        public string contentType { get; set; }

        /// <summary>
        /// Both values are copied from the SendJson constants, so they enter the signed string and
        /// the query like any other property.
        /// </summary>
        public LangPairsJson()
        {
            contentFormat = SendJson.ContentFormat;
            contentType = SendJson.ContentType;

        }
    }

    public class LangPairsReceiveJson : ReceiveJson
    {
        public LangPairsData[] Data { get; set; }
    }

    public class LangPairsData
    {
        public LangPair Source { get; set; }
        public LangPair Target { get; set; }
    }

    public class LangPair
    {
        public string EnglishName { get; set; }
        public string NativeName { get; set; }
        public string Code { get; set; }
        public int Id { get; set; }
    }
}
