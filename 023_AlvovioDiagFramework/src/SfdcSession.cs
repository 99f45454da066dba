/*
 * Wraps one signed-in session against the SFDC case services: it signs in, lists and looks up
 * cases, lists product versions and entitlements, posts case feed notes and upload notices, and
 * creates cases. Authenticate or AuthenticateSSO must succeed first, because they store the OAuth
 * token that every service request is built from, and the case, version and entitlement queries
 * check IsAuthenticated before they start. Each public operation runs its private Do* twin through
 * DoAndRetryOnSessionTimeout, which treats a SecurityException as an expired session. For that
 * reason the inner methods rethrow SecurityException and OperationCanceledException while
 * swallowing or reporting other failures. Lookups by record id go through per-type caches held by
 * the session. A BackgroundWorker passed in by the caller is polled for cancellation and given
 * progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework.Sfdc;

namespace Alvovio.Diag.Framework
{
    using Product = Alvovio.Diag.Framework.Sfdc.Product;

    /// <summary>
    /// Bundles a case record with the related records looked up for it; FillCaseDetails sets only
    /// Case, Account, Product and ProductVersion, so Contact and Entitlement stay null on cases
    /// built there.
    /// </summary>
    public class SfdcCase
    {
        public Alvovio.Diag.Framework.Sfdc.Case     Case           { get; set; }
        public Alvovio.Diag.Framework.Sfdc.Account  Account        { get; set; }
        public Alvovio.Diag.Framework.Sfdc.Contact  Contact        { get; set; }
        public Alvovio.Diag.Framework.Sfdc.Entitlement Entitlement    { get; set; }
        public Alvovio.Diag.Framework.Sfdc.Product  Product        { get; set; }
        public Alvovio.Diag.Framework.Sfdc.ProductVersion ProductVersion { get; set; }
    }

    public class SfdcSession : IDisposable
    {
        /// <summary>
        /// Inserted into the upload notice that GenerateComment writes, so the case owner is told
        /// how long to wait for the attachment.
        /// </summary>
        public const int AttachmentLagTimeMinutes = 40;

        /// <summary>
        /// The second group are aliases that share values with the first: Success is 0, and the
        /// others count up to NotSelected at 6. MftLogin is pinned to 7, so it is the only
        /// login-page name with a value of its own, and it compares unequal to every other member.
        /// </summary>
        public enum AuthError { Success=0, NoResponse, BadCredentials, NotAPortalUser, SystemError, Failed, NotSelected,
            // the login page's names; MftLogin: the file transfer sign-in was chosen, no account error to show
            NoError = Success, AuthTimeout = NoResponse, OtherError = Failed, EmailOrPasswordEmpty = BadCredentials, InvalidUserOrPass = BadCredentials, MftLogin = 7 };

        private Alvovio.Diag.Framework.Sfdc.OAuth _OAuth;
        public  delegate bool SessionTimeoutHandler();
        /// <summary>
        /// Called when a request fails with SecurityException: returning true retries the whole
        /// operation, returning false cancels it, and leaving it null lets the exception propagate.
        /// </summary>
        public  SessionTimeoutHandler OnSessionTimeout { get; set; }

        private delegate T WorkFn<T>();
        /// <summary>
        /// Reruns do_work for as long as each SecurityException is followed by the handler
        /// returning true. The work function is rerun from the start, so anything it did before
        /// failing is done again.
        /// </summary>
        private T DoAndRetryOnSessionTimeout<T>( WorkFn<T> do_work)
        {
            while (true)
            {
                try { return do_work(); }
                catch (System.Security.SecurityException)
                {
                    // Session likely timed out
                    if (OnSessionTimeout == null) throw;
                    // A false answer becomes OperationCanceledException, which the inner methods
                    // pass through like a user cancel rather than reporting it as a failure.
                    if (OnSessionTimeout() != true)
                        throw new OperationCanceledException();
                }
            }
        }

        /// <summary>
        /// Fetches the endpoint from UrlEndpoint.GetUrlEndpoint on every read, without storing it
        /// on the session.
        /// </summary>
        internal static UrlEndpoint Servers
        {
            get
            {
                return UrlEndpoint.GetUrlEndpoint();
            }
        }

        /// <summary>
        /// Releases the token and marks the session unauthenticated. A second call finds _OAuth
        /// null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_OAuth != null)
            {
                _OAuth.Dispose();
                _OAuth = null;
                IsAuthenticated = false;
            }
        }

        public bool IsAuthenticated
        {
            get;
            private set;
        }

        /// <summary>
        /// Empty input is rejected with BadCredentials before any request is made. The token and
        /// IsAuthenticated are only replaced on Success, so a failed attempt leaves any earlier
        /// session state as it was.
        /// </summary>
        public AuthError Authenticate(string username, Alvovio.Diag.Framework.WinApi.SdSecureString password, Alvovio.Diag.SdAction midauth_callback = null)
        {
            if (string.IsNullOrEmpty(username) || Alvovio.Help.SdSecureStringBase.IsNullOrEmpty(password) )
            {
                return AuthError.BadCredentials;
            }

            var token = new OAuth();
            AuthError result = token.TryToGetToken(username, password, midauth_callback);

            if (result == AuthError.Success)
            {
                IsAuthenticated = true;
                _OAuth = token;
            }

            return result;
        }

        /// <summary>
        /// This is the single-sign-on variant of Authenticate: all four values are required, and a
        /// missing one yields Failed rather than BadCredentials.
        /// </summary>
        public AuthError AuthenticateSSO(string uid, string email, string assertion, string jwt)
        {
            if (string.IsNullOrEmpty(uid) ||
                string.IsNullOrEmpty(email) ||
                string.IsNullOrEmpty(assertion) ||
                string.IsNullOrEmpty(jwt))
            {
                return AuthError.Failed;
            }

            var token = new OAuth();
            AuthError result = token.TryToGetToken(uid, email, assertion, jwt);

            if (result == AuthError.Success)
            {
                IsAuthenticated = true;
                _OAuth = token;
            }

            return result;
        }

        private void AssertAuthenticated()
        {
            if (!IsAuthenticated)
            {
                throw new InvalidOperationException("SFDC session is not authenticated");
            }
        }

        public IEnumerable<SfdcCase> GetCases()
        {
            return this.DoAndRetryOnSessionTimeout(DoGetCases);
        }

        /// <summary>
        /// Lists open cases by the signed-in user's uid only, since the email argument is null. It
        /// returns null when the query reports false or throws, and Ping reports the outcome, with
        /// the exception message on failure.
        /// </summary>
        private IEnumerable<SfdcCase> DoGetCases()
        {
            AssertAuthenticated();
            var cases = new List<SfdcCase>();
            CaseGetService getCases = null;
            try
            {
                getCases = new CaseGetService(new WshServiceRequest(_OAuth.Token));

                // Each case is expanded through FillCaseDetails, which may make cached account and
                // product lookups, so one listing can cost several service calls.
                if (getCases.GetCaseBySymAccountUid_OR_ContactEmail(_OAuth.ProxyResult.authenticatedUser.uid, null, CaseGetService.CaseStatus.Open))
                {
                    foreach (var caze in getCases.Items)
                    {
                        cases.Add(FillCaseDetails(caze));
                    }
                    getCases.Ping(cases.Count);
                    return cases;
                }
            }

            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                if (getCases != null)
                    getCases.Ping(0, ex.Message);
                return null;
            }
            if (getCases != null)
                getCases.Ping(0);
            return null;
        }

        public SfdcCase GetCase(string casenumber)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoGetCase(casenumber));
        }

        /// <summary>
        /// Returns null when the number has no digits or no case matches; only the first matching
        /// item is used.
        /// </summary>
        private SfdcCase DoGetCase(string casenumber)
        {
            AssertAuthenticated();
            casenumber = SanitizeCaseNumber(casenumber);
            if (casenumber == null)
                return null;

            var getcase = new CaseGetService(new WshServiceRequest(_OAuth.Token));
            if (getcase.GetByCaseNumber(casenumber))
            {
                return FillCaseDetails(getcase.Items[0]);
            }

            return null;
        }

        /// <summary>
        /// Keeps only the digits and left-pads them with zeros to eight characters. For example,
        /// "Case #1234-5" becomes "12345" and then "00012345". Longer digit strings are kept whole,
        /// and input with no digits yields null.
        /// </summary>
        private string SanitizeCaseNumber(string raw_casenumber)
        {
            var sb = new StringBuilder();
            foreach (var c in raw_casenumber)
            {
                if (c >= '0' && c <= '9')
                    sb.Append(c);
            }
            if (sb.Length > 0)
            {
                string number = sb.ToString();
                while (number.Length < 8)
                    number = "0" + number;
                return number;
            }
            return null;
        }

        public KeyValuePair<IEnumerable<SfdcCase>, SfdcApiResultPing> GetOpenCases(BackgroundWorker bw)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoGetOpenCases(bw));
        }

        /// <summary>
        /// Unlike DoGetCases, this queries by both uid and email, skips cases whose status is
        /// "Closed", and reports then rethrows other exceptions instead of returning null. The pair
        /// carries the case list, or null when the query reports false, along with a result ping
        /// holding the count.
        /// </summary>
        private KeyValuePair<IEnumerable<SfdcCase>, SfdcApiResultPing> DoGetOpenCases(BackgroundWorker bw)
        {
            AssertAuthenticated();
            var cases = new List<SfdcCase>();
            CaseGetService getCases = null;
            try
            { 
                getCases = new CaseGetService(new WshServiceRequest(_OAuth.Token));
                bw.CheckForCancel();
                if (getCases.GetCaseBySymAccountUid_OR_ContactEmail(_OAuth.ProxyResult.authenticatedUser.uid, _OAuth.ProxyResult.authenticatedUser.email, CaseGetService.CaseStatus.Open))
                {
                    int total = getCases.Items.Count;
                    int count = 0;
                    foreach (var caze in getCases.Items)
                    {
                        bw.CheckForCancel();
                        if ("Closed" != caze.Status)
                        {
                            cases.Add(FillCaseDetails(caze));
                        }
                        // Progress is counted in hundredths and rounded to the nearest percent.
                        // With total 3, the first item gives (100 + 1) / 3 = 33 and the third
                        // gives (300 + 1) / 3 = 100. The division only runs inside the loop, so an
                        // empty result never divides by zero.
                        count += 100;
                        bw.ReportProgress((count + (total / 2)) / total);
                    }
                    bw.CheckForCancel();
                    return new KeyValuePair<IEnumerable<SfdcCase>, SfdcApiResultPing>(cases, new SfdcApiResultPing(getCases, cases.Count));
                }
            }
            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                ex.ReportToUser( "Exception while listing open cases", true);
                throw;
            }

            bw.CheckForCancel();
            return new KeyValuePair<IEnumerable<SfdcCase>, SfdcApiResultPing>(null, new SfdcApiResultPing(getCases, 0));
        }

        public IEnumerable<Alvovio.Diag.Framework.Sfdc.ProductVersion> GetVersionsForProduct(Product prod, BackgroundWorker bw)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoGetVersionsForProduct(prod, bw));
        }

        /// <summary>
        /// Only an exact yyyy-MM-dd string is recognised. It is compared with today's local date,
        /// so today itself is not past. Empty or unparseable values count as not past, which keeps
        /// those versions in the list.
        /// </summary>
        private static bool IsPast(string date)
        {
            if (string.IsNullOrEmpty(date))
                return false;
            DateTime dt;
            if (DateTime.TryParseExact(date, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out dt))
                return dt < DateTime.Now.Date;
            return false;
        }

        private IEnumerable<Alvovio.Diag.Framework.Sfdc.ProductVersion> DoGetVersionsForProduct(Product prod, BackgroundWorker bw)
        {
            AssertAuthenticated();

            var getProductVersions = new ProductVersionService(new WshServiceRequest(_OAuth.Token));
            
            bw.CheckForCancel();
            if (getProductVersions.GetProductVersionsByProductName(prod.Name))
            {
                // Drops versions whose EOPS__c date has passed. An empty result is possible when
                // every version is past.
                return getProductVersions.Items.FindAll((version) => {return !IsPast(version.EOPS__c);});
            }
            
            bw.CheckForCancel();
            return new ProductVersion[0];
        }

        public IEnumerable<EntitlementWithProducts> GetAllEntitlements(BackgroundWorker bw)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoGetAllEntitlements(bw));
        }

        /// <summary>
        /// Returns the account's entitlements with duplicate products removed, plus a synthetic
        /// cloud entitlement at the end when the user qualifies. If the query reports false, only
        /// the cloud entitlement or an empty array is returned. Other exceptions are pinged and
        /// give an empty array.
        /// </summary>
        private IEnumerable<EntitlementWithProducts> DoGetAllEntitlements(BackgroundWorker bw)
        {
            AssertAuthenticated();
            EntitlementGetService getEntitlements = null;
            try
            {
                getEntitlements = new EntitlementGetService(new WshServiceRequest(_OAuth.Token)) 
                    { UseLogService = true }; // Get products too
                bw.CheckForCancel();
                if (getEntitlements.GetEntitlementsBySymAccountUid(_OAuth.ProxyResult.authenticatedUser.uid))
                {
                    int total = 0;
                    getEntitlements.ItemsWithProducts.ForEach( e => total += e.ProductDetails.Count );
                    bw.CheckForCancel();
                    foreach (var e in getEntitlements.ItemsWithProducts)
                    {
                        e.RemoveDuplicateProducts();
                    }
                    // The ping count is taken before the cloud entitlement is appended, so it
                    // reflects only service results.
                    getEntitlements.Ping(getEntitlements.ItemsWithProducts.Count);
                    bw.CheckForCancel();

                    var e_cloud = CreateCloudEntitlement(bw);
                    if (e_cloud != null)
                        getEntitlements.ItemsWithProducts.Add(e_cloud);

                    return getEntitlements.ItemsWithProducts;
                }
                else
                {
                    bw.CheckForCancel();
                    getEntitlements.Ping(0);

                    var e_cloud = CreateCloudEntitlement(bw);
                    if (e_cloud != null)
                        return new EntitlementWithProducts[] { e_cloud };

                    return new EntitlementWithProducts[0];
                }
            }
            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                if (getEntitlements != null)
                    getEntitlements.Ping(0, ex.Message);
                return new EntitlementWithProducts[0];
            }
        }

        /// <summary>
        /// These product names are looked up one by one by CreateCloudEntitlement; a name with no
        /// active match is skipped.
        /// </summary>
        static string[] _CloudProducts = new string[] {"Endpoint Protection.cloud", "Endpoint Protection Small Business Edition (Cloud)"};

        /// <summary>
        /// Builds an in-memory entitlement only when the user's contact has an account id and at
        /// least one cloud product is found. Otherwise it returns null and nothing is added.
        /// </summary>
        private EntitlementWithProducts CreateCloudEntitlement(BackgroundWorker bw)
        {
            var acctid = GetContactAccountId(bw);
            if (string.IsNullOrEmpty(acctid))
                return null;

            var cloud = new EntitlementWithProducts
                {
                    AccountId = acctid,
                    EntitlementDescription = "Enterprise .cloud Security Products",
                    Name = "Enterprise .cloud Security Products",
                    Type = "Basic",
                    ProductDetails = new System.Collections.Generic.List<Product>(),
                };

            foreach (var cloudname in _CloudProducts)
            {
                Product p = GetProduct(cloudname, bw);
                if (p != null)
                    cloud.ProductDetails.Add( p );
            }
            if (cloud.ProductDetails.Count > 0)
                return cloud;
            return null;
        }

        // We need to figure out their account number to know if they are entitled
        // to the cloud products. I am querying their contact record here to see
        // what account id they belong to. This means NOT ALL PORTAL USERS are
        // entitled to view this cloud-based content.
        private string GetContactAccountId(BackgroundWorker bw)
        {
            // The first contact with a non-empty AccountId wins. Any exception, SecurityException
            // included, is pinged and turned into null, so no session retry starts from here. The
            // finally block checks for cancellation on every path, and that check can replace the
            // return with OperationCanceledException.
            ContactGetService toraccount = null;
            try
            {
                toraccount = new ContactGetService(new WshServiceRequest(_OAuth.Token));
                if (toraccount.GetContactBySymAccountUid(_OAuth.ProxyResult.authenticatedUser.uid))
                {
                    foreach (var c in toraccount.Items)
                    {
                        if (!string.IsNullOrEmpty(c.AccountId))
                            return c.AccountId;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                if (toraccount != null)
                    toraccount.Ping(0, ex.Message);
                return null;
            }
            finally
            {
                bw.CheckForCancel();
            }
        }

        /// <summary>
        /// Looks a product up by name and returns the first active match that has an Id. It is told
        /// apart from GetProduct(string id) by the extra worker parameter, which is used for the
        /// cancellation check in finally.
        /// </summary>
        private Product GetProduct(string productname, BackgroundWorker bw)
        {
            ProductService prodsvc = null;
            try
            {
                prodsvc = new ProductService(new WshServiceRequest(_OAuth.Token));
                if (prodsvc.GetSupportProductsByName(productname))
                {
                    foreach (var p in prodsvc.Items)
                    {
                        if (!p.InActive__c && !string.IsNullOrEmpty(p.Id))
                            return p;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                if (prodsvc != null)
                    prodsvc.Ping(0, ex.Message);
                return null;
            }
            finally
            {
                bw.CheckForCancel();
            }
        }

        // Returns null on failure, empty item IF the item is found, but it has empty fields
        private T GetFromCache<T>(string id, CacheTable<string, T> table, IWshGetByIdService<T> service)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoGetFromCache<T>(id, table, service));
        }

        /// <summary>
        /// An empty id returns default(T) without a service call. A miss or a failed call stores
        /// default(T) under the id, so a later lookup for that id can be answered from the table
        /// without asking the service again. Cancellation and SecurityException are rethrown
        /// without caching anything, so a retry runs the service call again.
        /// </summary>
        private T DoGetFromCache<T>(string id, CacheTable<string, T> table, IWshGetByIdService<T> service)
        {
            if (!string.IsNullOrEmpty(id))
            {
                T t;
                if (table.TryLookup(id, out t))
                    return t;
                try
                {
                    if (service.GetById(id) && service.Items.Count >= 1)
                    {
                        table[id] = service.Items[0];
                        return service.Items[0];
                    }
                    table[id] = default(T);
                }
                catch (OperationCanceledException) { throw; }
                catch (System.Security.SecurityException) { throw; }
                catch
                {
                    table[id] = default(T);
                }
            }
            return default(T);
        }

        /// <summary>
        /// Each cache lives as long as the session, so records fetched once are reused across later
        /// case listings.
        /// </summary>
        private CacheTable<string, Alvovio.Diag.Framework.Sfdc.Account> Accounts = new CacheTable<string,Account>(100);
        private Alvovio.Diag.Framework.Sfdc.Account GetAccount(string id)
        {
            return GetFromCache( id, Accounts, new AccountGetService(new WshServiceRequest(_OAuth.Token)));
        }
        private CacheTable<string, Alvovio.Diag.Framework.Sfdc.Contact> Contacts = new CacheTable<string,Contact>(100);
        private Alvovio.Diag.Framework.Sfdc.Contact GetContact(string id)
        {
            return GetFromCache(id, Contacts, new ContactGetService(new WshServiceRequest(_OAuth.Token)));
        }

        private CacheTable<string, Alvovio.Diag.Framework.Sfdc.Entitlement> Entitlements = new CacheTable<string,Alvovio.Diag.Framework.Sfdc.Entitlement>(100);
        private Alvovio.Diag.Framework.Sfdc.Entitlement GetEntitlement(string id)
        {
            // Uses the same UseLogService setting as DoGetAllEntitlements.
            return GetFromCache(id, Entitlements, new EntitlementGetService(new WshServiceRequest(_OAuth.Token))
                    { UseLogService = true });
        }

        private CacheTable<string, Alvovio.Diag.Framework.Sfdc.Product> Products = new CacheTable<string,Product>(100);
        private Alvovio.Diag.Framework.Sfdc.Product GetProduct(string id)
        {
            return GetFromCache(id, Products, new ProductService(new WshServiceRequest(_OAuth.Token)));
        }

        private CacheTable<string, Alvovio.Diag.Framework.Sfdc.ProductVersion> ProductVersions = new CacheTable<string,ProductVersion>(100);
        private Alvovio.Diag.Framework.Sfdc.ProductVersion GetProductVersion(string id)
        {
            return GetFromCache(id, ProductVersions, new ProductVersionService(new WshServiceRequest(_OAuth.Token)));
        }

        /// <summary>
        /// A new single-entry table is made on every call and then discarded, so the lookup always
        /// reaches the service.
        /// </summary>
        private Alvovio.Diag.Framework.Sfdc.Case GetCaseById(string id)
        {
            // Don't cache cases, we get fresh results each time.
            var cases = new CacheTable<string, Case>(1);
            return GetFromCache(id, cases, new CaseGetService(new WshServiceRequest(_OAuth.Token)));
        }
        
        /// <summary>
        /// The account and product come through the caches by the ids stored on the case, while the
        /// version is taken straight from the case's related record. A missing id simply leaves
        /// that field null.
        /// </summary>
        private SfdcCase FillCaseDetails(Alvovio.Diag.Framework.Sfdc.Case caseskeleton)
        {
            SfdcCase dc = new SfdcCase { Case = caseskeleton };
            dc.Account = GetAccount(caseskeleton.AccountId);
            dc.Product = GetProduct(caseskeleton.Product_ESS__c);
            dc.ProductVersion = caseskeleton.Product_Version_ESS__r;
            return dc;
        }

        /// <summary>
        /// Fills in a missing Product_Family__c from the cached product record. If the lookup
        /// returns null, the resulting exception is swallowed and the family stays empty. Because
        /// count is passed by ref, the caller can share one running total across several
        /// entitlements, with total being the product count over all of them.
        /// </summary>
        private EntitlementWithProducts FillEntitlementDetails(EntitlementWithProducts e, BackgroundWorker bw, int total, ref int count)
        {
            if (e.ProductDetails != null)
            {
                foreach (var p in e.ProductDetails)
                {
                    if (string.IsNullOrEmpty(p.Product_Family__c))
                    {
                        try
                        {
                            p.Product_Family__c = GetProduct(p.Id).Product_Family__c;
                        }
                        catch (System.Security.SecurityException) { throw; }
                        catch (OperationCanceledException) { throw; }
                        catch {}
                    }
                    count += 100;
                    bw.CheckForCancel();
                    bw.ReportProgress((count + (total / 2)) / total);
                }
            }
            return e;
        }

        public bool AddEvidence(string caseid, string title, string evidence_path, string evidence_filename, string evidence_description = "BrileRo evidence", string user_comment = null, string md5= null, string sha256 = null)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoAddEvidence(caseid, title, evidence_path, evidence_filename, evidence_description, user_comment, md5, sha256));
        }

        /// <summary>
        /// The user's comment is posted first, and if it fails the method returns false before any
        /// upload notice is sent. The notice itself is a second feed item carrying the file name
        /// and hashes. Exceptions other than SecurityException and cancellation give false.
        /// </summary>
        private bool DoAddEvidence(string caseid, string title, string evidence_path, string evidence_filename, string evidence_description, string user_comment, string md5, string sha256)
        {
            try
            {
                var svc = new CaseFeedService(new WshServiceRequest(_OAuth.Token));
                if (!string.IsNullOrEmpty(user_comment) && !svc.Create(caseid, user_comment))
                    return false; // If there's a comment, be sure it's delivered ok.

                // Evidence will be attachd automatically by case processor. Let user know
                // it'll be a little while (lag time) so they don't think we didn't deliver.
                return svc.Create(caseid, GenerateComment(null, evidence_filename, md5, sha256));
            }
            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch {}
            return false;
        }

        /// <summary>
        /// For filename "a.zip", a given md5 and a null sha256, the text is the success line, the
        /// "within 40 minutes" line and an "MD5:" line. A hash line is skipped only when its value
        /// is null, and a null filename prints as empty quotes. A non-empty comment is added after
        /// a blank line.
        /// </summary>
        private string GenerateComment(string comment, string filename, string md5, string sha256)
        {
            var sb = new StringBuilder();
            sb.AppendLine("SymDiag upload succeeded, pending case attachment.");            
            sb.AppendLine(string.Format("The evidence file \"{0}\" should be available within " + AttachmentLagTimeMinutes + " minutes.", filename ?? ""));
            if (md5 != null)
            {
                sb.AppendLine(string.Format("MD5: {0}", md5 ));
            }
            if (sha256 != null)
            {
                sb.AppendLine(string.Format("SHA256: {0}", sha256 ));
            }
            if (string.IsNullOrEmpty(comment))
            {
                return sb.ToString();
            }
            else
            {
                sb.AppendLine();
                sb.AppendLine(comment);
            }
            return sb.ToString();
        }

        /// <summary>
        /// With error set to true, any call to this method fails to compile, so only code inside
        /// this class can reach DoAddComment through it.
        /// </summary>
        [Obsolete("Use AddNote", true)]
        public bool AddComment(string caseid, string comment)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoAddComment(caseid, comment));
        }

        private bool DoAddComment(string caseid, string comment)
        {
            try
            {
                var svc = new CaseCommentService(new WshServiceRequest(_OAuth.Token));
                return svc.Create(comment, caseid);
            }
            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch {}
            return false;
        }

        public bool AddNote(string caseid, string title, string comment)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoAddNote(caseid, title, comment));
        }
        
        /// <summary>
        /// Posts the comment as a case feed item. The title argument is not sent, and failures
        /// other than SecurityException and cancellation give false.
        /// </summary>
        private bool DoAddNote(string caseid, string title, string comment)
        {
            try
            {
                var svc = new CaseFeedService(new WshServiceRequest(_OAuth.Token));
                return svc.Create(caseid, comment);
            }
            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch {}
            return false;
        }

        public SfdcCase CreateCase(CaseCreate case_to_create)
        {
            return this.DoAndRetryOnSessionTimeout(() => DoCreateCase(case_to_create));
        }

        /// <summary>
        /// Fills a missing Contact_ID__c on the caller's object before creating the case, and
        /// returns null when no contact can be found. It also returns null when creation fails or
        /// comes back without items; otherwise the first item is expanded through FillCaseDetails.
        /// </summary>
        private SfdcCase DoCreateCase(CaseCreate case_to_create)
        {
            // Retry not needed for this function as if the session timeout occurs, it will
            // occur below with the retry.

            // See if contact is specified. This can be udpated if we want it to be
            // optional and can default if not specified
            if (string.IsNullOrEmpty(case_to_create.Contact_ID__c))
            {
                case_to_create.Contact_ID__c = FindContactForAccount(case_to_create.Account_ID__c);
                if (string.IsNullOrEmpty(case_to_create.Contact_ID__c))
                    return null; // Cannot create case w/o contact for now 
            }

            var casecreate = new CaseSYMSORTService(new WshServiceRequest(_OAuth.Token));
            if (!casecreate.Create(case_to_create, _OAuth.ProxyResult.authenticatedUser.uid))
                return null;
            if (casecreate.Items == null || casecreate.Items.Count == 0)
                return null;
            return FillCaseDetails(casecreate.Items[0]);
        }

        /// <summary>
        /// Returns the Id of the first contact found by the signed-in user's uid. If that gives
        /// nothing or throws an ordinary exception, it tries by the user's email. When both fail it
        /// returns null.
        /// </summary>
        private string FindContactForAccount(string account_id)
        {
            var q = new ContactGetService(new WshServiceRequest(_OAuth.Token));
            try
            {
                if (q.GetContactBySymAccountUid(_OAuth.ProxyResult.authenticatedUser.uid))
                {
                    foreach (var c in q.Items)
                        return c.Id;
                }
            }
            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch { }

            // Err on the failed side of the query, for testing purposes only
            try
            {
                if (q.GetContactByEmailAddress(_OAuth.ProxyResult.authenticatedUser.email))
                {
                    foreach (var c in q.Items)
                        return c.Id;
                }
            }
            catch (System.Security.SecurityException) { throw; }
            catch (OperationCanceledException) { throw; }
            catch { }

            return null;
        }
    }
}
