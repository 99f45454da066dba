using Newtonsoft.Json;

namespace Alvovio.Diag.Framework.Sfdc {
    /// <summary>
    /// Posts a text to the case feed.
    /// </summary>
    public class CaseFeedService : WshService {
        public CaseFeedService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool Create(string caseId, string body) {
            return TryRequest("create", JsonConvert.SerializeObject(new[] { new { parentId = caseId, body = body } }));
        }
    }
}
