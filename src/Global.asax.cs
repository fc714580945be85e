/*
 * Holds the web application's startup wiring and a large set of static, lazily filled lookups that
 * the rest of the site reads. Most list properties share one pattern: read a key from
 * HttpRuntime.Cache, load it from a Main service or Main<T>.GetAll() on a miss, store it, and
 * evict it when anything is assigned to the setter. Application_Start registers areas, filters and
 * routes, asks the global service to update the database, then starts LoadCache on a background
 * task so the first requests find the lists already loaded. Logging helpers write to the database
 * log table and fall back to the Windows event log. Each request also scans the help video and
 * user guide folders once, caching the results.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Configuration;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;
using ExpressMath;
using Newtonsoft.Json;
using Landmark.Infrastructure.CrossCutting.Utility.Serializer.OSInfo;
using System.Net.Cache;
using LandmarkWeb.Content;

namespace LandmarkWeb
{
	// Note: For instructions on enabling IIS6 or IIS7 classic mode, 
	// visit http://go.microsoft.com/?LinkId=9394801

	public class MvcApplication : HttpApplication
	{
		/// <summary>
		/// Filled on the first read of VerboseLogging and reused afterwards, so a change to the
		/// appsetting needs an application restart to take effect.
		/// </summary>
		public static bool? _verboseLogging;

		/// <summary>
		/// Not cached here: every read goes back to the setting provider and returns the value as
		/// stored, including null or blank.
		/// </summary>
		public static string AppraiserLink
		{
			get
			{
				var link = Main.Instance().GetSettingValue.GetPreference("PropertyAppraiserLink");
				return link;
			}
		}

		/// <summary>
		/// A blank setting becomes "javascript:void(0);" so a page can still render the anchor
		/// without it going anywhere.
		/// </summary>
		public static string CountyWebLink
		{
			get
			{
				var link = Main.Instance().GetSettingValue.GetPreference("CountyWebsiteLink");
				return string.IsNullOrWhiteSpace(link) ? "javascript:void(0);" : link;
			}
		}

		public static string ReCaptchaSiteKey
		{
			get
			{
				return Main.Instance().GetSettingValue.GetPreference("ReCaptchaSiteKey");
			}
		}

		public static string ReCaptchaSecretKey
		{
			get
			{
				return Main.Instance().GetSettingValue.GetPreference("ReCaptchaSecretKey");
			}
		}

		public static int ReCaptchaNumberOfSearches
		{
			get
			{
				return Main.Instance().GetSettingValue.GetPreference<int>("ReCaptchaNumberOfSearches");
			}
		}

		/// <summary>
		/// True only when both reCAPTCHA keys are non-blank; one key alone leaves the search
		/// reCAPTCHA off.
		/// </summary>
		public static bool SearchReCaptcha
		{
			get
			{
				return !string.IsNullOrWhiteSpace(ReCaptchaSiteKey) && !string.IsNullOrWhiteSpace(ReCaptchaSecretKey);
			}
		}

		/// <summary>
		/// Falls back to the literal "County" when the preference is blank.
		/// </summary>
		public static string CountyName
		{
			get
			{
				var link = Main.Instance().GetSettingValue.GetPreference("CountyName");
				
				return string.IsNullOrWhiteSpace(link) ? "County" : link;
			}
		}
		/// <summary>
		/// Reads the CustomerType member directly rather than through GetPreference, but uses the
		/// same "County" fallback.
		/// </summary>
		public static string CustomerType
		{
			get
			{
				var link = Main.Instance().GetSettingValue.CustomerType;
				return string.IsNullOrWhiteSpace(link) ? "County" : link;
			}
		}
		public static string CountyWebSiteLink2
		{
			get
			{
				var link = Main.Instance().GetSettingValue.GetPreference("CountyWebSiteLink2");
				return string.IsNullOrWhiteSpace(link) ? "javascript:void(0);" : link;
			}
		}

		public static string CountyWebSiteLink2Name
		{
			get
			{ 
				var link = Main.Instance().GetSettingValue.GetPreference("CountyWebSiteLink2Name");
				return string.IsNullOrWhiteSpace(link) ? "" : link;
			}
		}

		/// <summary>
		/// The boolean is cached as a boxed object, so a stored false is still non-null and the
		/// preference is read only once until the entry is evicted.
		/// </summary>
		public static bool HideClerkFileNumber
		{
			get
			{
				if (HttpRuntime.Cache["Current.HideClerkFileNumber"] == null)
					HttpRuntime.Cache["Current.HideClerkFileNumber"] = Main.Instance().GetSettingValue.GetPreference<bool>("HideClerkFileNumber");

				return (bool)HttpRuntime.Cache["Current.HideClerkFileNumber"];
			}
		}

		/// <summary>
		/// Entries written through the cache indexer have no expiration but can be scavenged under
		/// memory pressure; the null check then reloads the list on the next read.
		/// </summary>
		public static List<EmailType> EmailTypes
		{
			get
			{
				var emailTypes = HttpRuntime.Cache["Current.EmailTypes"] as List<EmailType>;

				if (emailTypes == null) HttpRuntime.Cache["Current.EmailTypes"] = emailTypes = Main<EmailType>.GetAll();

				return emailTypes;
			}
			// The assigned value is ignored; any assignment, null included, only removes the entry
			// so the next get reloads from the database.
			set
			{
				HttpRuntime.Cache.Remove("Current.EmailTypes");
			}
		}

		public static List<Fee> Fees
		{
			get
			{
				var fees = HttpRuntime.Cache["Current.Fees"] as List<Fee>;

				if (fees == null) HttpRuntime.Cache["Current.Fees"] = fees = Main.Instance().FeeService.GetAllFees();

				return fees;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Fees");
			}
		}

		public static List<DocumentTypeFee> DocTypeFees
		{
			get
			{
				var docTypeFees = HttpRuntime.Cache["Current.DocTypeFees"] as List<DocumentTypeFee>;

				if (docTypeFees == null) HttpRuntime.Cache["Current.DocTypeFees"] = docTypeFees = Main<DocumentTypeFee>.GetAll();

				return docTypeFees;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.DocTypeFees");
			}
		}

		public static List<PaymentType> PaymentTypes
		{
			get
			{
				var paymentTypes = HttpRuntime.Cache["Current.PaymentTypes"] as List<PaymentType>;

				if (paymentTypes == null) HttpRuntime.Cache["Current.PaymentTypes"] = paymentTypes = Main<PaymentType>.GetAll();

				return paymentTypes;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.PaymentTypes");
			}
		}

		public static List<LookupList> Quarters
		{
			get
			{
				var quarters = HttpRuntime.Cache["Current.Quarters"] as List<LookupList>;

				// Built from Lookups by matching ListName "Quarters" without regard to case, and
				// cached under its own key, so evicting Lookups alone leaves this filtered list
				// unchanged.
				if (quarters == null) HttpRuntime.Cache["Current.Quarters"] = quarters = Lookups.Where(x => string.Equals(x.ListName, "Quarters", StringComparison.CurrentCultureIgnoreCase)).ToList();

				return quarters;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Quarters");
			}
		}

		public static List<LookupList> Subdivisions
		{
			get
			{
				var subdivisions = HttpRuntime.Cache["Current.Subdivisions"] as List<LookupList>;

				// Matches the singular ListName "Subdivision", ignoring case; like Quarters it
				// keeps its own copy separate from Lookups.
				if (subdivisions == null) HttpRuntime.Cache["Current.Subdivisions"] = subdivisions = Lookups.Where(x => string.Equals(x.ListName, "Subdivision", StringComparison.CurrentCultureIgnoreCase)).ToList();

				return subdivisions;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Subdivisions");
			}
		}
		

		public static List<LookupList> Lookups
		{
			get
			{
				var models = HttpRuntime.Cache["Current.Lookups"] as List<LookupList>;

				if (models == null) HttpRuntime.Cache["Current.Lookups"] = models = Main<LookupList>.GetAll();

				return models;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Lookups");
			}
		}

		public static List<DocumentType> DocumentTypes
		{
			get
			{
				var models = HttpRuntime.Cache["Current.DocumentTypes"] as List<DocumentType>;

				if (models == null) HttpRuntime.Cache["Current.DocumentTypes"] = models = Main.Instance().DocTypeService.GetOnlyDocumentTypes();

				return models;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.DocumentTypes");
			}
		}

		public static List<DocumentType> DocumentTypesForFeeCalculator
		{
			get
			{
				var models = HttpRuntime.Cache["Current.DocumentTypesForFeeCalculator"] as List<DocumentType>;

				if (models == null)
				{
					// Keeps types that are active and not hidden from the web or the fee
					// calculator; a null flag passes the "!= true" tests but fails Active == true.
					// Categories whose name starts with "misc" in any case are dropped.
					models = Main.Instance()
						.DocTypeService.GetOnlyDocumentTypes()
						.Where(
							x =>
								x.WebHideFromFeeCalculator != true
								&& x.HideFromWeb != true
								&& x.Active == true
								&& x.DocCategory.ToString().StartsWith("misc", StringComparison.CurrentCultureIgnoreCase) == false)
						.ToList();

					// Looks up each type's book in the cached Books list; when no book matches,
					// BookDesc is set to null.
					models.ForEach(x => x.BookDesc = Books.Find(y => y.Id == x.BookId)?.Description);

					HttpRuntime.Cache["Current.DocumentTypesForFeeCalculator"] = models;
				}

				return models;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.DocumentTypesForFeeCalculator");
			}
		}

		public static List<DocumentTypeField> DocumentTypeFields
		{
			get
			{
				var models = HttpRuntime.Cache["Current.DocumentTypeFields"] as List<DocumentTypeField>;

				if (models == null) HttpRuntime.Cache["Current.DocumentTypeFields"] = models = Main<DocumentTypeField>.GetAll();

				return models;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.DocumentTypeFields");
			}
		}

		/// <summary>
		/// Returns true when the field found by GetBrideEmailField exists but its prompt does not
		/// mention mail, so the field is treated as a phone entry.
		/// </summary>
		public static bool BrideEmailUseAsPhone(DocumentType docType)
		{
			var groupEmail = GetBrideEmailField(docType);

			if (groupEmail == null) return false;

			// The prompt is trimmed and lowercased first, so "E-Mail Address" contains "mail" and
			// gives false, while "Cell Phone" gives true.
			return groupEmail.Prompt.NullSafeTrimToLower().Contains("mail") == false;
		}

		public static DocumentTypeField GetBrideEmailField(DocumentType docType)
		{
			if (docType == null) return null;

			// A field named "brideemail", compared trimmed and lowercased, is preferred;
			// "textfield45" is tried only when it is absent.
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName.NullSafeTrimToLower() == "brideemail");

			if (result != null)
				return result;

			// Null is returned for a null docType or when neither field exists for that type.
			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName.NullSafeTrimToLower() == "textfield45");

			if (result != null)
				return result;

			return null;
		}

		public static bool GroomEmailUseAsPhone(DocumentType docType)
		{
			var groupEmail = GetGroomEmailField(docType);

			if (groupEmail == null) return false;

			return groupEmail.Prompt.NullSafeTrimToLower().Contains("mail") == false;
		}

		/// <summary>
		/// Same search as the bride version, using "groomemail" first and "textfield44" as the
		/// fallback.
		/// </summary>
		public static DocumentTypeField GetGroomEmailField(DocumentType docType)
		{
			if (docType == null) return null;

			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName.NullSafeTrimToLower() == "groomemail");

			if (result != null)
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName.NullSafeTrimToLower() == "textfield44");

			if (result != null)
				return result;

			return null;
		}

		/// <summary>
		/// Requires a non-null docType, since docType.Id is read inside the search. The first two
		/// candidates count only if their ValidCharacters is not empty; the "DirectNames" fallback
		/// is returned whatever its ValidCharacters, or null if it is missing.
		/// </summary>
		public static DocumentTypeField GetGroomLastNameField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField13");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "GroomLastName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			// Every name getter below shares this three-step order and differs only in the generic
			// TextField number and the named field it tries.
			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}

		public static DocumentTypeField GetGroomFirstNameField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField1");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "GroomFirstName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}

		public static DocumentTypeField GetGroomMiddleNameField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField12");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "GroomMiddleName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}

		public static DocumentTypeField GetGroomNameSuffixField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField20");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "GroomSuffixName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}

		public static DocumentTypeField GetBrideLastNameField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField10");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "BrideLastName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}

		public static DocumentTypeField GetBrideFirstNameField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField18");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "BrideFirstName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}

		public static DocumentTypeField GetBrideMiddleNameField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField19");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "BrideMiddleName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}

		public static DocumentTypeField GetBrideNameSuffixField(DocumentType docType)
		{
			var result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "TextField29");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "BrideSuffixName");

			if (result != null && !result.ValidCharacters.IsEmpty())
				return result;

			result = DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == docType.Id && x.FieldName == "DirectNames");

			return result;
		}
		
		public static List<LandmarkWeb.Models.DocumentTypeModel>DocumentTypeModels
		{
			get
			{
				var models = HttpRuntime.Cache["Current.DocumentTypeModels"] as List<LandmarkWeb.Models.DocumentTypeModel>;

				// Built from the cached DocumentTypes; an Active of null counts as inactive. Name
				// and Category are trimmed copies of Description and DocCategory.
				if (models == null) HttpRuntime.Cache["Current.DocumentTypeModels"] = models = DocumentTypes.Where(documentType => documentType.Active.GetValueOrDefault()).Select(documentType => new LandmarkWeb.Models.DocumentTypeModel
					{
						ID = documentType.Id,
						Name = documentType.Description.NullSafeTrim(),
						Category = documentType.DocCategory.ToString().NullSafeTrim()
					}).ToList();

				return models;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.DocumentTypeModels"); ;
			}
		}


		public static List<Agent> Agents
		{
			get
			{
				var models = HttpRuntime.Cache["Current.Agents"] as List<Agent>;

				if (models == null) HttpRuntime.Cache["Current.Agents"] = models = Main.Instance().RightService.GetAllAgents();

				return models;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Agents"); ;
			}
		}


		public static List<User> Users
		{
			get
			{
				var models = HttpRuntime.Cache["Current.Users"] as List<User>;

				if (models == null) HttpRuntime.Cache["Current.Users"] = models = Main.Instance().RightService.GetAllUsers();

				return models;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Users"); ;
			}
		}

		public static List<Book> Books
		{
			get
			{
				var resolute = HttpRuntime.Cache["Current.Books"] as List<Book>;

				if (resolute == null) HttpRuntime.Cache["Current.Books"] = resolute = Main<Book>.GetAll();

				return resolute;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Books");
			}
		}

		public static List<Setting> Settings
		{
			get
			{
				var resolute = HttpRuntime.Cache["Current.Settings"] as List<Setting>;

				if (resolute == null) HttpRuntime.Cache["Current.Settings"] = resolute = Main<Setting>.GetAll();

				return resolute;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Settings");
			}
		}

		public static List<Rate> Rates
		{
			get
			{
				var resolute = HttpRuntime.Cache["Current.Rates"] as List<Rate>;

				if (resolute == null) HttpRuntime.Cache["Current.Rates"] = resolute = Main<Rate>.GetAll();

				return resolute;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Rates");
			}
		}

		public static List<Jurisdiction> Jurisdictions
		{
			get
			{
				var resolute = HttpRuntime.Cache["Current.Jurisdictions"] as List<Jurisdiction>;

				if (resolute == null) HttpRuntime.Cache["Current.Jurisdictions"] = resolute = Main<Jurisdiction>.GetAll();

				return resolute;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Jurisdictions");
			}
		}

		public static List<JurisdictionRate> JurisdictionRates
		{
			get
			{
				var resolute = HttpRuntime.Cache["Current.JurisdictionRates"] as List<JurisdictionRate>;

				if (resolute == null) HttpRuntime.Cache["Current.JurisdictionRates"] = resolute = Main<JurisdictionRate>.GetAll();

				return resolute;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.JurisdictionRates");
			}
		}

		public static List<DocumentGroup> DocumentGroups
		{
			get
			{
				var resolute = HttpRuntime.Cache["Current.DocumentGroups"] as List<DocumentGroup>;

				if (resolute == null) HttpRuntime.Cache["Current.DocumentGroups"] = resolute = Main<DocumentGroup>.GetAll();

				return resolute;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.DocumentGroups");
			}
		}

		public static List<Query> Queries
		{
			get
			{
				// Stored in session state rather than the application cache, under
				// "Current.Queries." plus the session's userId; without a userId the key ends in
				// the bare dot.
				var _queries = HttpContext.Current.Session["Current.Queries." + HttpContext.Current.Session["userId"]?.ToString()] as List<Query>;

				if (_queries == null) HttpContext.Current.Session["Current.Queries." + HttpContext.Current.Session["userId"]?.ToString()] = _queries = Main.Instance().QueryService.GetAllQueries();

				return _queries;
			}
		}

		public static List<BookType> BookTypes
		{
			get
			{
				var _booktype = HttpRuntime.Cache["Current.BookType"] as List<BookType>;

				if (_booktype == null) HttpRuntime.Cache["Current.BookType"] = _booktype = Main.Instance().BookTypeService.BookTypeList();

				return _booktype;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.BookType");
			}
		}


		/// <summary>
		/// No setter; the entry is written only when the lookup returns an agent, so a null result
		/// is retried on the next read.
		/// </summary>
		public static Agent DefaultAgent
		{
			get
			{
				var _defaultAgent = HttpRuntime.Cache["Current.DefaultAgent"] as Agent;

				if (_defaultAgent == null)
				{
					_defaultAgent = GlobalConnectionSingleton.GetInstance().GetLoggedInAgent();
					if (_defaultAgent != null)
					{
						HttpRuntime.Cache["Current.DefaultAgent"] = _defaultAgent;
					}
				}

				return _defaultAgent;
			}
		}

		/// <summary>
		/// Parses the session's userId; a missing, unparsable or zero value falls back to the
		/// active connection's DefaultLoginUserID. For example "42" gives 42, while "abc" gives 0
		/// and so the default.
		/// </summary>
		public static long GetUserId(HttpSessionStateBase session)
		{
			string userId = "";
			if (session["userId"] != null)
				userId = session["userId"].ToString();
			long result = 0;
			long.TryParse(userId, out result);
			if (result == 0)
				result = GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;
			return result;
		}

		public static List<SourceCode> SourceCodes
		{
			get
			{
				var _sourceCodes = HttpRuntime.Cache["Current.SourceCodes"] as List<SourceCode>;

				if (_sourceCodes == null) HttpRuntime.Cache["Current.SourceCodes"] = _sourceCodes = Main<SourceCode>.GetAll();

				return _sourceCodes;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.SourceCodes");
			}
		}

		public static List<Street> Streets
		{
			get
			{
				var _SteetGrid = HttpRuntime.Cache["Current.Streets"] as List<Street>;

				if (_SteetGrid == null) HttpRuntime.Cache["Current.Streets"] = _SteetGrid = Main<Street>.GetAll();

				return _SteetGrid;
			}
			set
			{
				HttpRuntime.Cache.Remove("Current.Streets");
			}
		}

		public static List<ProjectAccount> ProjectAccounts
		{
			get
			{
				var _listProjectAccount = HttpRuntime.Cache["Current.ProjectAccounts"] as List<ProjectAccount>;

				if (_listProjectAccount == null) HttpRuntime.Cache["Current.ProjectAccounts"] = _listProjectAccount = Main<ProjectAccount>.GetAll();

				return _listProjectAccount;
			}
		}

		/// <summary>
		/// Filtered from the Queries of whichever session reads it first, keeping entries shown on
		/// the web whose QueryType is "SEARCH" in any case, then cached for the whole application.
		/// </summary>
		public static List<Query> AdditionalSearches
		{
			get
			{
				var models = HttpRuntime.Cache["Current.AdditionalSearches"] as List<Query>;

				if (models == null) HttpRuntime.Cache["Current.AdditionalSearches"] = models = Queries.Where(x => x.ShowOnWeb == true && x.QueryType?.Equals("SEARCH", StringComparison.CurrentCultureIgnoreCase) == true).ToList();

				return models;
			}
		}

		public static bool VerboseLogging
		{
			get
			{
				if (!MvcApplication._verboseLogging.HasValue)
				{
					var setting = (ConfigurationManager.AppSettings["verboselogging"] ?? "").NullSafeTrim();
					// The trimmed value must be exactly lowercase "true"; "True" or "1" leaves
					// verbose logging off.
					_verboseLogging = setting == "true";
				}

				return MvcApplication._verboseLogging.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Writes through TraceLogging only when verbose logging is on; otherwise the message is
		/// dropped.
		/// </summary>
		public static void LogVerbose(string info)
		{
			if (MvcApplication.VerboseLogging)
				TraceLogging.LogInfo(info);
		}

		public static string GetWebSiteVersion()
		{
			// Convert.ToString turns a missing cache entry into an empty string, which triggers
			// loading the executing assembly's version.
			string version = Convert.ToString(HttpRuntime.Cache["Current.Version"]);
			if (version == null || version == "")
				HttpRuntime.Cache["Current.Version"] = version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			return version;
			
		}

		public static string GetLocationSetting()
		{
			string versionlocation = string.Empty;
			try
			{
				// The configured default location must name an ImageRequestLocation member;
				// parsing is case-sensitive and the member's own name is returned.
				ImageRequestLocation loc = (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation);
				versionlocation = loc.ToString();
			}
			catch (Exception ex)
			{
				TraceLogging.LogInfo("ERROR: " + ex.ToString());
				string info = "Verify default location in connection file xml." + Environment.NewLine +
							"Never copy a connection file from the client to the web." + Environment.NewLine;
				// The new exception carries the guidance text plus the original message; the full
				// original exception goes only to the trace log above.
				throw new Exception(info + ex.Message);
			}
			return versionlocation;
		}

		public static string GetVerifiedDate()
		{
			string result = GetVerifiedDateDefault();

			// Reading from the export table replaces the default text entirely when this
			// preference is on.
			if (Main.Instance().GetSettingValue.GetPreference<bool>("WebShowVerifiedThroughDateBasedOnExportTable"))
				result = GetVerifiedDateGetFromExportTable();

			return result;
		}

		public static string GetVerifiedDateDefault()
		{
			var setting = Main.Instance().GlobalService.GetSettingByKey("VerifiedThruDate");
			DateTime verifiedThrough;
			// An unparsable or missing setting leaves verifiedThrough at DateTime.MinValue, which
			// formats as "01/01/0001".
			DateTime.TryParse(setting?.SettingValue, out verifiedThrough);
			var asOf = verifiedThrough.ToString("MM/dd/yyyy");

			// Unless the CFN is hidden, the text becomes the date, two spaces, and the CFN in
			// parentheses followed by a period.
			if (!Main.Instance().GetSettingValue.WebHideCFNFromVerificationSection)
			{
				var setting2 = Main.Instance().GlobalService.GetSettingByKey("VerifiedThruCFN");
				return asOf + "  (" + setting2?.SettingValue + ").";
			}
			else 
				return asOf;
			
		}

		public static string GetVerifiedDateGetFromExportTable()
		{
			StringBuilder verifiedDates = new StringBuilder();
			// The leading empty line becomes a "<br />" at the start of the result after the
			// newline replacement below.
			verifiedDates.AppendLine(string.Empty);

			// Only export files with format D, L or P, compared upper-cased, are listed, in the
			// order GetAll returns them.
			var exportFiles = Main<ExportFile>.GetAll().Where(t => t.ExportFormat.ToUpper() == "D" || t.ExportFormat.ToUpper() == "L" || t.ExportFormat.ToUpper() == "P");
			string date;
			foreach (ExportFile ef in exportFiles)
			{
				date = Convert.ToDateTime(ef.ReleasedThroughDate).ToString("MM/dd/yyyy");
				if (!Main.Instance().GetSettingValue.WebHideCFNFromVerificationSection)
					verifiedDates.AppendLine(string.Format("&nbsp;{0}-{1}-{2}", ef.ExportFormatDesc, date, ef.ReleasedThroughCFN));
				else
					verifiedDates.AppendLine(string.Format("&nbsp;{0}-{1}", ef.ExportFormatDesc, date));
			}

			// Each appended line ends in Environment.NewLine, so every entry ends with "<br />"
			// for display as HTML.
			var retVal = verifiedDates.ToString().Replace(Environment.NewLine, "<br />");

			return retVal;
		}

		/// <summary>
		/// Returns the stored text as is; without the "redactthrudate" setting it returns the
		/// literal "01/01/0001".
		/// </summary>
		public static string GetRedactedThroughDate()
		{
			string setting;
			var redactThroughDateSetting = Main.Instance().GlobalService.GetSettingByKey("redactthrudate");
			if (redactThroughDateSetting != null)
			{
				setting = redactThroughDateSetting.SettingValue;
			}
			else
			{
				setting = "01/01/0001";
			}
			return setting;
		}

		/// <summary>
		/// LandmarkExceptionFilter is added before the stock HandleErrorAttribute in the global
		/// filter list.
		/// </summary>
		public static void RegisterGlobalFilters(GlobalFilterCollection filters)
		{
			filters.Add(new LandmarkExceptionFilter());
			filters.Add(new HandleErrorAttribute());
		}

		public static void RegisterRoutes(RouteCollection routes)
		{
			routes.IgnoreRoute("Elmah/{*catchall}");
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
			// The regex excludes any path containing ".ashx", with or without trailing path info,
			// so handlers are served directly instead of going through MVC.
			routes.IgnoreRoute("{*allashx}", new { allashx = @".*\.ashx(/.*)?" });
			routes.MapRoute(
				"Default",
				"{controller}/{action}/{id}",
				new { controller = "Home", action = "Index", id = UrlParameter.Optional }
			);
		}

		private void Application_Error(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The record is stamped with the active connection's user and the machine name. If the
		/// database write fails, the error goes to the Application event log instead.
		/// </summary>
		public static void LogError(Exception exc)
		{
			try
			{
				var error = LogInfo.CreateNew(exc, Main.Instance().ServiceAgentActiveConnection.UserID);

				error.LogSource = "Landmark Web: " + OSVersionInfo.ComputerName();

				Main<LogInfo>.Add(error);
			}
			catch
			{
				try
				{
					// Attempt to write to eventviewer
					// Create an instance of EventLog
					EventLog eventLog = new EventLog();
					// Check if the event source exists. If not create it.
					if (!EventLog.SourceExists("LandmarkWeb"))
					{
						// Creating an event source needs administrative rights; if that or the
						// write fails, the empty catch discards the failure so logging never
						// throws.
						EventLog.CreateEventSource("LandmarkWeb", "Application");
					}

					// Set the source name for writing log entries.
					eventLog.Source = "LandmarkWeb";
					// Set the event Log name
					eventLog.Log = "Application";
					eventLog.WriteEntry(exc.ToString());

				}
				catch { }
			}
		}

		/// <summary>
		/// Both overloads write a comma-separated line through LogInformation, prefixed with the
		/// process name and "External CreditCard".
		/// </summary>
		public static void LogCreditCard(string process, string path)
		{
			LogInformation(process + " External CreditCard " + path);
		}

		public static void LogCreditCard(string process, string reference, string guid, string method, string certified, string username, string token, string ptgorderid, string payprogcontrol, string ptgprovider, string waitcontinue, string ptgtranid, string ptgfee)
		{
			LogInformation(process + " External CreditCard " + reference + "," + guid + "," + method + "," + certified + "," + username + "," + token + ", " + ptgorderid + ", " + payprogcontrol + ", " + ptgprovider + ", " + waitcontinue);
		}

		/// <summary>
		/// Same database-then-event-log fallback as LogError, but for a plain message.
		/// </summary>
		public static void LogInformation(string message)
		{
			try
			{
				var error = LogInfo.CreateNew(message, Main.Instance().ServiceAgentActiveConnection.UserID);

				error.LogSource = "Landmark Web: " + OSVersionInfo.ComputerName();

				Main<LogInfo>.Add(error);
			}
			catch
			{
				try
				{
					// Attempt to write to eventviewer
					// Create an instance of EventLog
					EventLog eventLog = new EventLog();
					// Check if the event source exists. If not create it.
					if (!EventLog.SourceExists("LandmarkWeb"))
					{
						EventLog.CreateEventSource("LandmarkWeb", "Application");
					}

					// Set the source name for writing log entries.
					eventLog.Source = "LandmarkWeb";
					// Set the event Log name
					eventLog.Log = "Application";
					eventLog.WriteEntry(message);

				}
				catch { }
			}
		}

		/// <summary>
		/// Force loading of all caches on startup
		/// </summary>
		public static void LoadCache()
		{
			// Runs on a thread-pool task so Application_Start does not wait; each assignment only
			// reads a property to fill its cache entry. DocumentTypes is read before
			// DocumentTypeModels, which is built from it, and Subdivisions and Quarters load
			// Lookups as a side effect.
			Task.Factory.StartNew(() =>
			{
				object obj = null;

				obj = Settings;
				obj = Main.Instance().GetSettingValue;
				obj = Fees;
				obj = DocTypeFees;
				obj = PaymentTypes;
				obj = DocumentTypes;
				obj = BookTypes;
				obj = DocumentTypeModels;
				obj = Agents;
				obj = Books;
				obj = DocumentGroups;
				obj = Subdivisions;
				obj = Quarters;
				obj = Users;
			});
		}

		protected void Application_Start()
		{
			// Called before any Main.Instance() use below in this method.
			Bootstapper.InitializeIoc();

			AreaRegistration.RegisterAllAreas();

			RegisterGlobalFilters(GlobalFilters.Filters);

			RegisterRoutes(RouteTable.Routes);

			// The database update runs synchronously, so LoadCache starts only after it returns.
			Main.Instance().GlobalService.PerformDBUpdate();

			LoadCache();

			// Application state is locked around the write so concurrent requests don't interleave
			// with it.
			Application.Lock();
			Application["LegalDisclaimer"] = string.Empty;
			Application.UnLock();

			// Sets the expression engine's rounding rule from settings once at startup; a later
			// settings change does not reach it until restart.
			ExpressionEngine.RoundingRule = Main.Instance().GetSettingValue.FeeCalculationRoundingRule;

			// Every JsonConvert call that takes no explicit settings gets a maximum nesting depth
			// of 128.
			JsonConvert.DefaultSettings = () => new JsonSerializerSettings
			{
				MaxDepth = 128
			};

		}

		public static string ResolveServerUrl(string serverUrl, bool forceHttps)
		{
			serverUrl = VirtualPathUtility.ToAbsolute(serverUrl);
			// An input that is already absolute after conversion is returned unchanged.
			if (serverUrl.IndexOf("://") > -1)
				return serverUrl;

			string newUrl = serverUrl;
			Uri originalUri = System.Web.HttpContext.Current.Request.Url;
			newUrl =
				(forceHttps ? "https" : originalUri.Scheme) +
				"://" + originalUri.Authority + newUrl;
			return newUrl;
		}

		/// <summary>
		/// Load the user guide and videos for HELP page
		/// </summary>
		protected void Application_BeginRequest()
		{
			LoadUserVideosAndUserGuide();
		}

		/// <summary>
		/// Each folder is scanned once; a placeholder object marks it as done even when the folder
		/// is missing or the scan fails, so later requests skip it.
		/// </summary>
		public static void LoadUserVideosAndUserGuide()
		{
			if (HttpRuntime.Cache["HelpVideos"] == null)
			{
				try
				{
					if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/HelpVideos")))
					{
						HttpRuntime.Cache["HelpVideos"] = new object();
						// Returning here also skips the user guide check for this request; the
						// next request finds HelpVideos set and goes on to the user guide.
						return; //short circult
					}
					var lstVideos =
						Directory
							.EnumerateFiles(HttpContext.Current.Server.MapPath("~/HelpVideos"), "*.mp4")
							.Select(x =>
								   {
									   var fileName = Path.GetFileNameWithoutExtension(x);
									   // File names are expected as "number-title-description";
									   // for example "2-Search-Basic.mp4" gives (2, "Search",
									   // "Basic", url). A name with fewer than three parts or a
									   // non-numeric first part throws, and the catch stores the
									   // placeholder.
									   var values = fileName.Split('-');
									   return new Tuple<int, string, string, string>(Convert.ToInt32(values[0]), values[1], values[2], ResolveServerUrl(Path.Combine("~/HelpVideos", Path.GetFileName(x)), false));
								   })
							.OrderBy(x => x.Item1)
							.ToList();

					HttpRuntime.Cache["HelpVideos"] = lstVideos;
					// ShowHelpVideos is set only when at least one video was found; with none it
					// stays unset.
					if (lstVideos.Count > 0) HttpRuntime.Cache["ShowHelpVideos"] = true;
				}
				catch
				{
					HttpRuntime.Cache["HelpVideos"] = new object();
				}
			}

			if (HttpRuntime.Cache["UserGuide"] == null)
			{
				try
				{
					if (!Directory.Exists(HttpContext.Current.Server.MapPath("~/UserGuide")))
					{
						HttpRuntime.Cache["UserGuide"] = new object();
						return; //short circult
					}

					var userGuideFiles = Directory
						.EnumerateFiles(HttpContext.Current.Server.MapPath("~/UserGuide"), "*.pdf")
						.Select(x =>
							   {
								   var fileName = Path.GetFileNameWithoutExtension(x);
								   // Spaces are encoded as %20 before the path is resolved, so
								   // file names with spaces give usable links.
								   return new Tuple<string, string>(fileName, ResolveServerUrl(Path.Combine("~/UserGuide", Path.GetFileName(x)).Replace(" ", "%20"), false));
							   })
						.OrderBy(x => x.Item1)
						.ToList();

					// Only the first PDF by name is kept. An empty folder makes this index throw,
					// so the catch stores the placeholder and ShowUserGuide stays unset.
					HttpRuntime.Cache["UserGuide"] = userGuideFiles[0];
					if (userGuideFiles.Count > 0) HttpRuntime.Cache["ShowUserGuide"] = true;
				}
				catch
				{
					HttpRuntime.Cache["UserGuide"] = new object();
				}
			}
		}

		protected void Application_EndRequest()
		{
		}

		/// <summary>
		/// Raised by ASP.NET only for the in-process session mode. Clears the ended session's
		/// entries from the web-user session limits and the prior-purchases dictionary.
		/// </summary>
		private void Session_OnEnd(object sender, EventArgs e)
		{
			var uid = 0;
			if (Session["webuserid"] != null)
			{
				// An unparsable webuserid leaves uid at 0, and the removals still run with 0.
				int.TryParse(Session["webuserid"].ToString(), out uid);
				WebUserSessionLimits.WebUserRemoveFromCache(uid);
				LandmarkWeb.Models.ECommerce.CartModelPriorPurchasesDictonary.Remove(uid);
			}
		}
	}
}
