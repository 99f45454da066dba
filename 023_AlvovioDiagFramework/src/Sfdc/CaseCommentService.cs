using Newtonsoft.Json;

namespace Alvovio.Diag.Framework.Sfdc {
    /// <summary>
    /// Adds a comment to a case.
    /// </summary>
    public class CaseCommentService : WshService {
        public CaseCommentService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool Create(string comment, string caseId) {
            return TryRequest("create", JsonConvert.SerializeObject(new[] { new { parentId = caseId, commentBody = comment } }));
        }
    }
}
