/*
 * Holds the logon, account, search and marriage-kiosk view models of the web site.
 * LogOnModel.LogonUser runs LogonAttempt.AttemptLogon against the service connection, then looks
 * up the matching User (plain name) or WebUser (email) to find an agent id and load that Agent;
 * IsValid wraps this and adds a one-session check. AccountInformationModel copies Agent fields
 * into display properties and formats phone numbers each time they are read. CommonSearch reads
 * the current HTTP session for the user id, disclaimer and timeout markers, and fills search and
 * query result lists. The marriage kiosk classes extend base models with answer checks and one
 * extra blood-relation field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business;
using Landmark.ServiceAgents;
using Landmark.Infrastructure.CrossCutting.Utility.Serializer;
using Newtonsoft.Json;
using LandmarkWeb.Content;
using System.Data;


namespace LandmarkWeb.Models
{

    #region Models
	

    public class LogOnModel
    {
        [Display(Name = "User name")]
        [StringLength(50, MinimumLength = 1)]
        public string UserName { get; set; }
        public long UserId { get; set; }
      
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        [StringLength(100, MinimumLength = 1)]
        public string Password { get; set; }
 
        /// <summary>
        /// LogonUser reads this flag, so SetByPass must be called before LogonUser when the bypass
        /// path is wanted; it stays false otherwise.
        /// </summary>
        private bool _bypass = false;
        [Display(Name = "Remember on this computer")]
        public bool RememberMe { get; set; }
        public void SetByPass(bool bypass) 
        { 
            _bypass = bypass; 
        }

        /// <summary>
        /// Logs on with UserName and Password, then resolves the agent. A name without '@' is
        /// matched against Users by trimmed, case-insensitive name; a name with '@' is looked up as
        /// a WebUser email. UserName must be non-null. The returned attempt has Agent_ replaced by
        /// the looked-up agent when one was found.
        /// </summary>
        public LogonAttempt LogonUser()
        {
            // -1 means no agent was found; it keeps the Agent lookup at the end from running.
            int agentId = -1;
            bool validateUsers = true;

            //check if logon credentials were entered using an email address
            if (!UserName.Contains("@"))
                validateUsers = true;
            else
                validateUsers = false;

            LogonAttempt result = new LogonAttempt();

            // With _bypass set, AttemptLogon reports Success false, so the '|| _bypass' test below
            // is what lets the user lookup still run.
            result.AttemptLogon(UserName, Password, _bypass);
            //log them on if validation succesful
            if (result.Success || _bypass)
            {
                if (validateUsers)
                {
                    //check if user is a certifying user
                    User user = Main<User>.GetAll().Where(t => t.UserName.NullSafeTrim().ToLower() == UserName.ToLower()).FirstOrDefault();

                    agentId = user == null ? -1 : Convert.ToInt32(user.AgentId);

                    // Reads user.Id only when a user matched the name.
                    if (_bypass && user != null)
                        result.UserId = user.Id;
                }
                else
                {
                    //get the web user
                    WebUser user = Main.Instance().GetWebUserByEmail(UserName);

                    agentId = user == null ? -1 : Convert.ToInt32(user.AgentId);

                    // On bypass the web user id comes from this lookup, overwriting the id
                    // AttemptLogon read from the service answer.
                    if (_bypass && user != null)
                        result.WebUserId = user.Id;
                }
            }

            // Runs only when a user or web user was found. Otherwise Agent_ keeps whatever
            // AttemptLogon set, which on failure is the globally logged-in agent.
            if (agentId != -1)
            {
                result.Agent_ = Main<Agent>.GetById(agentId);
            }
            return result;
        }

        /// <summary>
        /// Reads the agent held by the application-wide connection singleton, not anything on this
        /// model.
        /// </summary>
        public Agent GetCurrentLoggedInAgent()
        {
            return GlobalConnectionSingleton.GetInstance().GetLoggedInAgent();
        }

        /// <summary>
        /// Checks credentials through a new LogOnModel, so bypass is off here. The out ids and
        /// message are filled from the attempt even when it fails. agent stays null unless logon
        /// succeeds and WebUserSessionLimits accepts the web user id; that check may add to the
        /// message through ref. Returns true only in that case.
        /// </summary>
        public bool IsValid(string username, string password, out Agent agent, out string msgLogonAdditionalErrors, out long userId, out long webUserId)
		{
			bool res = false;
            agent = null;
			var model = new LogOnModel();
			model.UserName = username;
			model.Password = password;

			LogonAttempt result = model.LogonUser();
            msgLogonAdditionalErrors = result.Error;
            userId = result.UserId;
            webUserId = result.WebUserId;
			if (result.Success == true)
			{
                // Setting result.Success here changes only the local attempt; the false return
                // comes from res staying false.
                if (WebUserSessionLimits.WebUserUsingOnlyOneSession(webUserId, ref msgLogonAdditionalErrors) == false)
                    result.Success = false;
                else
                {
                    res = true;
                    agent = result.Agent_;
                }
			}
			return res;
        }
    }


    /// <summary>
    /// Outcome of one service logon: the ids read from the service's answer, plus an error text and
    /// an agent filled on failure.
    /// </summary>
    public class LogonAttempt
    {
        public bool Success { get; set; }
        public String Error { get; set; }
        public Agent Agent_ { get; set; }

        public long UserId { get; set; }
        public long WebUserId { get; set; }

        /// <summary>
        /// Sends username and password on the object returned by GetClone of the active connection,
        /// not on ActiveConnection itself, and records the answer. Success starts true and turns
        /// false when the service rejects the logon or bypass is requested. In that case Error
        /// takes the service's reason and Agent_ the globally logged-in agent.
        /// </summary>
        public void AttemptLogon(string username, string password, bool bypass)
        {
            LandmarkConnection connection = GlobalConnectionSingleton.GetInstance().ActiveConnection.GetClone();
            connection.UserName = username;
            connection.Password = password;
         
            LandmarkConnection result = Main.Instance().Logon(connection);

            //just to make sure the logon attempt is set to success initially
            this.Success = true;
            Error = string.Empty;
            // Ids are copied before the success check, so they are set even on a failed attempt.
            UserId = result.UserID;
            WebUserId = result.WebUserID;


            if (result.LoginAttempResult == false | bypass)
            {
                Success = false;
                Error = result.LoginFailureReason;
                Agent_ = GlobalConnectionSingleton.GetInstance().GetLoggedInAgent();
            }
        }
    }


    /// <summary>
    /// Registration form: all fields except ConfirmPassword are required, Password must be 6 to 100
    /// characters, and ConfirmPassword must equal Password.
    /// </summary>
    public class RegisterModel
    {
        [Required]
        [Display(Name = "User name")]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.EmailAddress)]
        [Display(Name = "Email address")]
        public string Email { get; set; }

        [Required]
        [StringLength(100, ErrorMessage = "The {0} must be at least {2} characters long.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Confirm password")]
        [Compare("Password", ErrorMessage = "The password and confirmation password do not match.")]
        public string ConfirmPassword { get; set; }
    }

    /// <summary>
    /// Display model for an agent's account details, filled from Main&lt;Agent&gt; by agent id.
    /// </summary>
    public class AccountInformationModel
    {
        /// <summary>
        /// A null AgentId converts to 0 through Convert.ToInt32, so LoadUser then asks for agent 0.
        /// UserName is blank on this path.
        /// </summary>
        public AccountInformationModel(long? AgentId)
        {
            this.UserName = string.Empty;
            this.AgentId = Convert.ToInt32(AgentId);
            this.LoadUser(Convert.ToInt32(this.AgentId));

        }

        /// <summary>
        /// Finds the User by trimmed, case-insensitive name and sets UserName to 'First Last'. If
        /// no user matches, nothing is loaded and every property keeps its default.
        /// </summary>
        public AccountInformationModel(string userName)
        {
            User user = Main<User>.GetAll().Where(t => t.UserName.NullSafeTrim().ToLower() == userName.ToLower()).FirstOrDefault();

            if (user != null)
            {
                this.UserName = String.Format("{0} {1}", user.FirstName, user.LastName);
                this.LoadUser(Convert.ToInt32(user.AgentId));
            }
        }

        [Display(Name = "User name")]
        public string UserName { get; set; }

        [Display(Name = "Agent ID")]
        public long AgentId { get; set; }

        [Display(Name = "Agent Name")]
        public string AgentName { get; set; }

        [Display(Name = "Address")]
        public string Address1 { get; set; }

        [Display(Name = "Address2")]
        public string Address2 { get; set; }

        [Display(Name = "City")]
        public string City { get; set; }

        [Display(Name = "State")]
        public string State { get; set; }

        [Display(Name = "Zip")]
        public string Zip { get; set; }

        [Display(Name = "Address")]
        public string AddressFull { get; set; }

        [DataType(DataType.EmailAddress)]
        [Display(Name = "Email")]
        public string Email { get; set; }

        [DataType(DataType.PhoneNumber)]
        [Display(Name = "Fax")]
        [DisplayFormat(DataFormatString = "{0:###-###-####}")]
        private string _Fax;
        
        
        /// <summary>
        /// Formats a digits-only phone string. Anything null, empty or not parsable as a long is
        /// returned unchanged. Example: '5551234567' gives '(555) 123-4567'. '555123456789' has 12
        /// digits, so ' Ext ##' is added to the format, giving '(555) 123-4567 Ext 89'.
        /// </summary>
        private string formatPhone (string inPhone)
        {
            string phone = inPhone;
            if (phone != null)
            {
                if (phone.Length > 0)
                {
                    long num;
                    //format any phone number with e.g. {phone:###-###-#### Ext ###}
                    if (Int64.TryParse(phone, out num))
                    {
                        string extended = string.Empty;
                        string format = "(###) ###-####";

                        if (phone.Length > 10)
                        {
                            extended = " Ext ";

                            // One '#' for each digit past the tenth, so the extension shows every
                            // extra digit.
                            for (int i = 10; i < phone.Length; i++)
                            {
                                extended += "#";
                            }

                            format += extended;
                        }

                        // The output is built from the parsed number, so leading zeros in the
                        // input do not appear.
                        phone = num.ToString(format);
                    }
                }
            }
            return phone;
        }
        
        
        /// <summary>
        /// Stored raw and formatted on every read, so assigning Fax and reading it back can return
        /// a different string.
        /// </summary>
        public string Fax
        {
            get { return formatPhone (_Fax); }
            set { _Fax = value; }
        }


        [DataType(DataType.PhoneNumber)]
        [Display(Name = "Will Call #")]
        [DisplayFormat(DataFormatString = "{0:###-###-####}")]
        private string _WillCall;


        /// <summary>
        /// Same raw storage and format-on-read as Fax.
        /// </summary>
        public string WillCall
        {
            get { return formatPhone(_WillCall); }
            set { _WillCall = value; }
        }

        [DataType(DataType.Currency)]
        [Display(Name = "Escrow Balance")]
        public decimal EscrowBalance { get; set; }

        [DataType(DataType.Url)]
        [Display(Name = "Escrow Agent Activity")]
        public string EscrowSiteUrl { get; set; }
        

        [Display(Name = "Can Escrow")]
        public bool CanEscrow { get; set; }


        /// <summary>
        /// Copies the agent's fields onto this model and returns the agent. When no agent has that
        /// id, it returns null and changes nothing.
        /// </summary>
        public Agent LoadUser(int AgentId)
        {
            Agent agent = Main<Agent>.GetById(AgentId);

            if (agent != null)
            {
                this.AgentId = Convert.ToInt32(agent.Id);
                this.AgentName = agent.AgentName;
                this.Address1 = agent.Address1;
                this.Address2 = agent.Address2;
                this.City = agent.City;
                this.Zip = agent.Zip;
                // Example: '1 Main St', '', 'Springfield', State 'IL' and '62701' give '1 Main St
                // Springfield, IL 62701'; an empty Address2 leaves a double space.
                this.AddressFull = String.Format("{0} {1} {2}, {3} {4}", this.Address1, this.Address2, this.City, this.State, this.Zip);
                this.Email = agent.Email;
                this.Fax = agent.Fax;
                this.WillCall = agent.WillCall;

                // A null value converts to 0 and false here.
                this.EscrowBalance = Convert.ToDecimal(agent.EscrowBalance);
                this.CanEscrow = Convert.ToBoolean(agent.CanEscrowPayment);
            }

            return agent;
        }

        /// <summary>
        /// Resets the agent fields to empty values; UserName, State, AddressFull and EscrowSiteUrl
        /// are left as they are.
        /// </summary>
        public void Clear()
        {
            this.AgentId = 0;
            this.AgentName = string.Empty;
            this.Address1 = string.Empty;
            this.Address2 = string.Empty;
            this.City = string.Empty;
            this.Zip = string.Empty;
            this.Email = string.Empty;
            this.Fax = string.Empty;
            this.WillCall = string.Empty;

            this.EscrowBalance = 0.0m;
            this.CanEscrow = false;
        }


        /// <summary>
        /// Returns the web user's master account id when it is above zero, otherwise the given id.
        /// Example: web user 42 with MasterAccountId 7 gives 7. With a null or 0 master id, or no
        /// such web user, it gives 42.
        /// </summary>
        public static long GetMasterAccountId(long WebUserId)
        {
            long Id = WebUserId;
            WebUser oWebUser = Main<WebUser>.GetById(WebUserId);
            if (oWebUser != null)
            {
                if(oWebUser.MasterAccountId.GetValueOrDefault() > 0)
                    Id = oWebUser.MasterAccountId.GetValueOrDefault();
            }
        
            return Id;
        }
    }


    /// <summary>
    /// Helpers for search pages that read and write the current request's session through
    /// HttpContext.Current.
    /// </summary>
    public class CommonSearch
    {
        /// <summary>
        /// Parses session 'userId'. A missing or unparsable value, or 0, falls back to the active
        /// connection's DefaultLoginUserID. Any exception, such as having no current HTTP context,
        /// yields 0.
        /// </summary>
        public long GetUserId
        {
            get
            {
                long current_user = 0;

                string userId = string.Empty;
                try
                {
                    if (System.Web.HttpContext.Current.Session["userId"] != null)
                    {
                        userId = System.Web.HttpContext.Current.Session["userId"].ToString();
                    }
                    long.TryParse(userId, out current_user);
                    if (current_user == 0)
                    {
                        current_user = GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;
                    }
                }
                catch (Exception)
                {
                    current_user = 0;
                }
                return current_user;
            }
        }



        /// <summary>
        /// Runs the application query whose Id matches filter.QueryId, taking parameter values by
        /// name from filter.Items. It appends display columns to the caller's list and returns one
        /// result per row. It also rewrites filter.Description: one parameter prompted 'Name' with
        /// value 'Smith' gives 'Your Name "Smith" returned the following results:'.
        /// </summary>
        public List<MiscSearchResult> GetMiscSearchResults(MiscSearchFilter filter, List<MiscSearchColumn> columns)
        {
            filter.Description = "Your ";
            Query query = MvcApplication.Queries.Find(x => x.Id == filter.QueryId);
            List<String> query_param_labels = new List<String>();

            var rows_to_show = filter.Items;
            foreach (QueryParameter param in query.QueryParameters)
            {
                // A parameter with no item of the same name gets null, which shows as an empty
                // pair of quotes in the description.
                param.ParamValue = rows_to_show.Find(x => x.Name == param.Parameter)?.Value;
                query_param_labels.Add(param.Prompt + " \"" + param.ParamValue + "\"");
            }

            filter.Description += string.Join(" ", query_param_labels);
            filter.Description += " returned the following results:";

            //load your query results into a ADO DataTable object
            DataTable query_results = Serializer.DataTableConverter.ConvertByteArrayToDataTable(Main.Instance().QueryService.GetReportDataTable(query));

            var results = new List<MiscSearchResult>();

            //just a little string function to detect if your view column is of type (string,int,date)
            //custom styles are assigned to each column based on results of this function and you can customize your jsGrid.css based on this
            //alternatively you can decorate this on the Query object and send it across if some columns dont require any special formatting
            //this can be done if the Query design tables have a visible column
            //here we are not providing a design ability so we want the report writer to dictate behaviors based on identified columns

            foreach (DataColumn col in query_results.Columns)
            {
                // Example: a DateTime column is 'date-us', an Int32 or Int64 column is 'numeric',
                // and a string column gets an empty type.
                string column_type = "";
                if (col.DataType == typeof(DateTime)) column_type = "date-us";
                else if (col.DataType == typeof(int) || col.DataType == typeof(Int64)) column_type = "numeric";

                // documentid and orderid, in any case, are kept out of the grid. The row loop
                // skips the same two columns, so each row's Values stays in the same order as the
                // columns added here.
                if(!col.ColumnName.IsEqualNoCase("documentid") && !col.ColumnName.IsEqualNoCase("orderid"))
                    columns.Add(new MiscSearchColumn() { ColumnType = column_type, Name = col.ColumnName });
            }

            //convert your query result dataset into the model required to display on the view
            foreach (DataRow r in query_results.Rows)
            {
                // Each row becomes one result with its own Values list.
                var res = new MiscSearchResult();
                res.Values = new List<MiscSearchResultValue>();
                foreach (DataColumn col in query_results.Columns)
                {
                    object o;

                    if (r[col] is DBNull)
                        o = null;
                    else
                        o = r[col];

                    // documentid feeds the row's DocumentId; a DBNull becomes null, which
                    // Convert.ToInt64 turns into 0.
                    if (col.ColumnName.IsEqualNoCase("documentid"))
                        res.DocumentId = Convert.ToInt64(o);
                    else if (!col.ColumnName.IsEqualNoCase("orderid"))
                        res.Values.Add(new MiscSearchResultValue { Value = o });
                }
                results.Add(res);
            }

            //reset all the parameter values for this query object instance
            foreach (QueryParameter param in query.QueryParameters)
                param.ParamValue = null;
            

            return results;
        }


        /// <summary>
        /// Fills paging and visibility options on the filter from the arguments, site settings,
        /// session and the user's rights. It then runs the search service and masks names for
        /// restricted documents. A null service result becomes an empty list.
        /// </summary>
        public List<SearchResult> GetSearchResults(SearchFilter filter, int pageNumber, bool pageResults, int pageCount)
        {
            filter.PageIndex = pageNumber;
            filter.PageResults = pageResults;
            filter.PageCount = pageCount;
            filter.WebPerformingSearch = true;
            // Deleted names are included only when the 'NamesToShowOnWeb' preference is 0.
            filter.IncludeDeletedNames = Main.Instance().GetSettingValue.GetPreference<int>("NamesToShowOnWeb") == 0;
            // Legal fields show when both the doc-legal search and the
            // section/township/range/quarter settings are on, or when all legal fields are
            // enabled; otherwise ShowLegalFields keeps its incoming value.
            if ((Main.Instance().GetSettingValue.ShowDocLegalSearch() && Main.Instance().GetSettingValue.WebShowSectionTownshipRangeQuarter) || Main.Instance().GetSettingValue.WebShowAllLegalFieldsAvailable)
            {
                filter.ShowLegalFields = true;
            }

            // The document id kept in session, if any, is passed on; a value that is not numeric
            // makes Convert.ToInt64 throw.
            if (System.Web.HttpContext.Current.Session["DocumentId"] != null)
                filter.CurrentDocumentId = Convert.ToInt64(System.Web.HttpContext.Current.Session["DocumentId"].ToString());

            // Include Voided Documents in search
            // included when the user doing the search has the right "Include Void Documents" and web setting allows

            filter.IncludeVoidedDocuments = true;

            // Include Pending Documents in search
            // if web setting allows

            filter.IncludePendingDocuments = true;
       
            // Apply web setting and get the user rights
            if (filter.WebPerformingSearch)
            {
                // Exclude Voided Documents in search
                filter.IncludeVoidedDocuments = Main.Instance().GetSettingValue.WebIncludeVoidedDocumentsInSearch;

                // Exclude Pending Documents in search
                filter.IncludePendingDocuments = Main.Instance().GetSettingValue.WebIncludePendingDocuments;
            }
            // Hide Voided/Deleted names and document image for documents with restricted rights.
            filter.WebViewHideNamesAndImages = Main.Instance().RightService.DoesHavePermission(RightConstants.WebViewHideNamesAndImages.ToString(), this.GetUserId);


            List<SearchResult> results = Main.Instance().SearchService.GetSearchResults(filter);
            if (results == null)
            {
                results = new List<SearchResult>();
            }
            // Hide Voided/Deleted names and document image for documents with restricted rights.
            foreach (SearchResult result in results)
            {
                // NotViewable documents lose only their names, and only when the
                // hide-names-and-images right is not held; with that right they pass through
                // unchanged. Any security value other than Viewable, Default or NotViewable
                // replaces names, legal, city, book type and document type with the enum's name.
                if (result.Security == (int)DocumentSecurity.NotViewable && filter.WebViewHideNamesAndImages == false)
                {
                    result.DirectName = result.ReverseName = "N/A";
                }
                else if (result.Security != (int)DocumentSecurity.Viewable 
                    && result.Security != (int)DocumentSecurity.Default
                    && result.Security != (int)DocumentSecurity.NotViewable
                    )
                {
                    result.DirectName = result.ReverseName = result.Legal = result.City = result.BookType = result.DocumentTypeDesc = ((DocumentSecurity)result.Security).ToString();
                }
            }
            // Results are kept in session only when the search is not by start date and type and
            // the fetch-count setting is 0 or less.
            if (filter.SearchType != SearchTypeEnum.StartDateAndType && Main.Instance().GetSettingValue.SearchResultsFetchCount <= 0)
                System.Web.HttpContext.Current.Session["SearchResults"] = results;

            return results == null ? new List<SearchResult>() : results;
        }

        /// <summary>
        /// Sends the user home when the session has no 'AcceptedDisclaimer' entry, unless the
        /// connection hides the legal disclaimer.
        /// </summary>
        internal void RedirectIfNotDisclaimerAccepted()
        {
            if (System.Web.HttpContext.Current.Session["AcceptedDisclaimer"] == null &&
                !Main.Instance().ServiceAgentActiveConnection.HideLegalDisclaimer)
            {
                System.Web.HttpContext.Current.Response.Redirect("~/Home/RedirectToHome");
            }
        }

        /// <summary>
        /// Treats a missing 'CountyDisplayName' session entry as a sign that the session was lost.
        /// It uses the same redirect and the same disclaimer exception as
        /// RedirectIfNotDisclaimerAccepted.
        /// </summary>
        internal void TimedOutTest()
        {
            if (System.Web.HttpContext.Current.Session["CountyDisplayName"] == null &&
                !Main.Instance().ServiceAgentActiveConnection.HideLegalDisclaimer)
            {
                System.Web.HttpContext.Current.Response.Redirect("~/Home/RedirectToHome");
            }
        }

        /// <summary>
        /// Compares the 'LoggedInAgent' cookie with the Id of the agent in session. A mismatch
        /// clears the session and cookie and redirects to '_SessionExpired'. Nothing happens when
        /// either the cookie or the session agent is missing.
        /// </summary>
        internal void CheckForSessionExpiration()
        {
            var cookie = System.Web.HttpContext.Current.Request.Cookies["LoggedInAgent"];

            if (cookie != null)
            {
                var agent = System.Web.HttpContext.Current.Session["LoggedInAgent"];
                if (agent != null)
                {
                    // The cookie holds the agent id as text, so the Id is compared as a string.
                    if (((Agent)agent).Id.ToString() != cookie.Value)
                    {
                        this.InitializeSite();
                        System.Web.HttpContext.Current.Response.Redirect("_SessionExpired");
                    }
                }
            }
        }

        /// <summary>
        /// Abandons the session and expires the 'LoggedInAgent' cookie by sending a replacement
        /// dated one day in the past.
        /// </summary>
        internal void InitializeSite()
        {
            System.Web.HttpContext.Current.Session.Abandon();

            if (System.Web.HttpContext.Current.Response.Cookies["LoggedInAgent"] != null)
            {
                var c = new System.Web.HttpCookie("LoggedInAgent");
                c.Expires = DateTime.Now.AddDays(-1);
                System.Web.HttpContext.Current.Response.Cookies.Add(c);
            }
        }

        internal void CheckForSessionSettings()
        {

        }
    }

    /// <summary>
    /// Marriage intro checks that run only when the redirect title is 'marriage', trimmed and in
    /// any case. Each question that has text needs an answer that contains neither 'select' nor
    /// 'no', in any case. At most one message is added per call, and the returned count includes
    /// any errors already in nvRangeErrors.
    /// </summary>
    public class MarriageIntroMelvaLiaModel : MarriageIntroModel
    {
        public override int Validate(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            if ((this.MarriageIntroRedirectToUrlTitle ?? "").Trim().ToLower() == "marriage")
            {
                // Both questions shown: one message covers both. Example: bride 'Yes' and groom
                // 'No' gives 'Must agree to both questions'; an answer such as 'None' also counts
                // as a refusal, because it contains 'no'.
                if ((this.BrideQuestionText ?? "").Trim() != "" && (this.GroomQuestionText ?? "").Trim() != "")
                {
                    if (this.MarriageIntroRedirectToUrlTitle?.Length == 0)
                        this.nvRangeErrors.Add("", "Invalid button names in view code.");
                    else if (this.BrideAnswer.Trim().IndexOf("select", StringComparison.CurrentCultureIgnoreCase) >= 0 || this.GroomAnswer.Trim().IndexOf("select", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        this.nvRangeErrors.Add("", "Both questions must be answered.");
                    else if (this.BrideAnswer.Trim().IndexOf("no", StringComparison.CurrentCultureIgnoreCase) >= 0 || this.GroomAnswer.Trim().IndexOf("no", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        this.nvRangeErrors.Add("", "Must agree to both questions (for Marriage) before continuing.");
                }
                else if ((this.BrideQuestionText ?? "").Trim() != "")
                {
                    // Only the bride's question is shown, so only BrideAnswer is checked.
                    if (this.MarriageIntroRedirectToUrlTitle?.Length == 0)
                        this.nvRangeErrors.Add("", "Invalid button names in view code.");
                    else if (this.BrideAnswer.Trim().IndexOf("select", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        this.nvRangeErrors.Add("", "Questions must be answered.");
                    else if (this.BrideAnswer.Trim().IndexOf("no", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        this.nvRangeErrors.Add("", "Must agree to question (for Marriage) before continuing.");
                }
                else if ((this.GroomQuestionText ?? "").Trim() != "")
                {
                    // Only the groom's question is shown, so only GroomAnswer is checked.
                    if (this.MarriageIntroRedirectToUrlTitle?.Length == 0)
                        this.nvRangeErrors.Add("", "Invalid button names in view code.");
                    else if (this.GroomAnswer.Trim().IndexOf("select", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        this.nvRangeErrors.Add("", "Questions must be answered.");
                    else if (this.GroomAnswer.Trim().IndexOf("no", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        this.nvRangeErrors.Add("", "Must agree to question (for Marriage) before continuing.");
                }
            }
            return this.nvRangeErrors.Count;
        }
    }
    #endregion

    #region KioskMelvaLia
    /// <summary>
    /// Kiosk model for the PB view, adding a blood-relation field on top of the base kiosk data.
    /// </summary>
    public class MarriageKioskPBModel : MarriageKiosk
    {
        public override string View => "~/Views/MarriageKiosk/IndexPB.cshtml";

        //Fields from document type that are NOT in LegalClientUtilityLib dll
        public Boolean bthBloodyRelated { get; set; }

        /// <summary>
        /// Field metadata for blood relation, set by CopyDocumentDataFieldsToDefaultKioskDataModel;
        /// the bool bthBloodyRelated holds the value written to the document.
        /// </summary>
        public DocumentTypeField bothBloodRelated { get; set; }


        /// <summary>
        /// Adds the blood-relation field under the key 'bthBloodyRelated'; Dictionary.Add throws if
        /// the base already returned that key. The value is null until the copy method has set
        /// bothBloodRelated.
        /// </summary>
        public override Dictionary<string, DocumentTypeField> LoadMarriageDictionary()
        {
            Dictionary<string, DocumentTypeField> MarriageDictionary = base.LoadMarriageDictionary();
            MarriageDictionary.Add("bthBloodyRelated", bothBloodRelated);
            return MarriageDictionary;
        }
        public override void CopyDocumentDataFieldsToDefaultKioskDataModel(Landmark.Domain.MainModule.Entities.DocumentType docType, List<String> ErrorGroomFromController)
        {
            // The base copy runs first, because only fields the base does not know about are
            // handled in the loop below.
            base.CopyDocumentDataFieldsToDefaultKioskDataModel(docType, ErrorGroomFromController);

            //Any additional DocumentData fields does NOT come into base and needs to be copied to the model here.
            foreach (DocumentTypeField field in docType.DocumentTypeFields)
            {
                String name = String.Empty;
                if (field.FieldName.Length > 0)
                {
                    // Lowers only the first letter, so 'BitField3' and 'BloodRelated' match the
                    // cases below. An empty FieldName stays empty and matches nothing. If both
                    // fields are present, the later one in the list wins.
                    name = field.FieldName.Substring(0, 1).ToLower() + field.FieldName.Substring(1);
                }
                switch (name)
                {
                    case "bitField3":
                    case "bloodRelated":
                        this.bothBloodRelated = field;
                        break;
                }
            }
        }

        public override void CopyViewModelToDocumentDataFields(DocumentType webDocType, Document doc)
        {
            // The base copy runs first, so BloodRelated is set from this model after the base
            // fields.
            base.CopyViewModelToDocumentDataFields(webDocType, doc);

            doc.BloodRelated = this.bthBloodyRelated;
        }
    }

    #endregion
}
