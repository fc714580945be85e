/*
 * Holds site settings as name and text pairs and reads them back as typed values. Retriever takes
 * the list once and copies it into a case-insensitive dictionary keyed by trimmed name; every
 * later lookup uses only that dictionary. So editing the list, or a Setting in it, after
 * construction changes nothing it returns. Each named member passes its own name as a literal to
 * one of the private readers, which all start from GetString's trimmed text and return a fallback
 * instead of throwing. GetPreference<T> does the same for a type the caller picks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExpressMath;
using FENRIZA.Domain.Core.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.EMail;
using Newtonsoft.Json;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One named site setting. All values are kept as text; Setting.Retriever reads them typed.
    /// </summary>
    public class Setting : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string SettingName { get; set; }
        /// <summary>
        /// This may be null. Retriever reads a null value the same as an absent setting and returns
        /// an empty string, false or 0.
        /// </summary>
        public string SettingValue { get; set; }

        /// <summary>
        /// The name under which callers look a setting up in Retriever.Prefs.
        /// </summary>
        [JsonIgnore]
        public string SettingKey
        {
            // This is the name as stored, untrimmed, whereas Retriever trims names when it builds
            // its dictionary. A name saved as " CustomerType " therefore matches in Retriever but
            // not in a plain comparison against SettingKey.
            get { return SettingName; }
        }

        /// <summary>
        /// Typed access to a list of settings. Each member reads the setting whose name is the
        /// member's own name (trimmed, case ignored) and converts it to the member's type; a setting
        /// that is absent or does not convert gives false, 0, an empty string or an empty list.
        /// </summary>
        public class Retriever
        {
            /// <summary>
            /// This is the caller's list itself, or a new empty list when null was passed. It is
            /// kept only for Prefs; lookups never read it.
            /// </summary>
            private readonly List<Setting> _settings;
            /// <summary>
            /// Maps each trimmed setting name to its raw, untrimmed value. Keys compare with
            /// OrdinalIgnoreCase, so "smtphost" and "SMTPHost" are the same entry.
            /// </summary>
            private readonly Dictionary<string, string> _values;

            public Retriever(List<Setting> settings)
            {
                // A null list is replaced with an empty one, so a retriever built from null
                // answers every member with its fallback instead of throwing.
                _settings = settings ?? new List<Setting>();
                _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Setting s in _settings)
                {
                    // Null entries and blank names are skipped, so the Trim below never runs on
                    // null and no empty key is added.
                    if (s == null || string.IsNullOrWhiteSpace(s.SettingName))
                        continue;
                    // Only the name is trimmed here. The value is stored as given, and GetString
                    // trims it when it is read.
                    string key = s.SettingName.Trim();
                    // When names repeat, the first one wins. For example, rows "GetECommerce" =
                    // "false" and then " getecommerce " = "true" give false, because the two names
                    // collide once trimmed and case is ignored.
                    if (!_values.ContainsKey(key))
                        _values.Add(key, s.SettingValue);
                }
            }

            /// <summary>
            /// The settings this retriever reads.
            /// </summary>
            public List<Setting> Prefs
            {
                // The same list instance the constructor received, not a copy. Adding to it or
                // editing it later does not change what the typed members return.
                get { return _settings; }
            }

            /// <summary>
            /// The raw value of the named setting, or an empty string.
            /// </summary>
            public string GetPreference(string name)
            {
                // This returns the trimmed text, never null; an absent setting gives an empty
                // string.
                return GetString(name);
            }

            /// <summary>
            /// The named setting converted to T; default(T) (empty string for string) when absent or
            /// not convertible.
            /// </summary>
            public T GetPreference<T>(string name)
            {
                // A nullable T is reduced to its underlying type for the checks below, so int? is
                // handled as int. For string, bool and a filled-in value, the result is the same
                // for T and T?; only an empty setting and the catch below differ. Because
                // default(int?) is null, an absent setting gives null for int? but 0 for int.
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                // A string always comes back from GetString, so GetPreference<string> never
                // returns null, even when the setting is absent.
                if (type == typeof(string))
                    return (T)(object)GetString(name);
                // A bool goes through GetBool's word list rather than Convert.ChangeType, so "yes"
                // or "on" counts as true. Because of this early return, GetPreference<bool?> gives
                // false, not null, for an absent setting.
                if (type == typeof(bool))
                    return (T)(object)GetBool(name);
                string value = GetString(name);
                // An empty or whitespace value returns default(T) before any parsing is tried: 0
                // for numbers, null for nullables, and the member whose value is 0 for an enum.
                if (value.Length == 0)
                    return default(T);
                try
                {
                    // Enum.Parse ignores case and accepts either a member name or a number written
                    // as text. A number with no matching member still parses and comes back as
                    // that raw value.
                    if (type.IsEnum)
                        return (T)Enum.Parse(type, value, true);
                    // The invariant culture makes "1.5" read as one and a half for a decimal or
                    // double, whatever the server's regional settings.
                    return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // A parse failure ends here and returns default(T), for example an unknown
                    // enum name, "abc" for an int, or "300" for a byte, which overflows; no error
                    // reaches the caller.
                    return default(T);
                }
            }

            /// <summary>
            /// The display text for a party type ("Both", "Direct Name", "Reverse Name"): the setting
            /// named GetPartyTypeText followed by the party type without spaces (for example
            /// GetPartyTypeTextDirectName), or the party type itself when that setting is empty.
            /// </summary>
            public string GetPartyTypeText(string partyType)
            {
                // Spaces are removed from the party type before the lookup, so "Direct Name" reads
                // the setting GetPartyTypeTextDirectName. A null partyType makes the lookup use
                // GetPartyTypeText alone.
                string text = GetString("GetPartyTypeText" + (partyType ?? string.Empty).Replace(" ", ""));
                // When the setting is empty, the argument is returned as it was passed, so a null
                // partyType with no base setting gives null.
                return text.Length > 0 ? text : partyType;
            }

            /// <summary>
            /// The mail server from the settings SMTPHost, SMTPPort, SMTPUserName, SMTPPassword,
            /// SMTPEnableSsl, SMTPFromAddress and SMTPFromName. An empty host or a port of 0 leaves
            /// that value to the mailSettings of Web.config.
            /// </summary>
            public SMTPSettings GetSMTPSettings()
            {
                // Each call reads the settings again and builds a new SMTPSettings. The port goes
                // through GetInt, so "abc" or "25.0" gives 0, and SMTPEnableSsl accepts any of
                // GetBool's true words, such as "yes".
                return new SMTPSettings
                {
                    Host = GetString("SMTPHost"),
                    Port = GetInt("SMTPPort"),
                    UserName = GetString("SMTPUserName"),
                    Password = GetString("SMTPPassword"),
                    EnableSsl = GetBool("SMTPEnableSsl"),
                    FromAddress = GetString("SMTPFromAddress"),
                    FromName = GetString("SMTPFromName")
                };
            }

            /// <summary>
            /// Like every bool member below, this is true only when the trimmed value is true, 1,
            /// yes, y, t or on, in any case; "false", "2", "enabled" or no setting all give false.
            /// </summary>
            public bool AllowViewingOfUnVerifiedDocumentDetailsButNotImage()
            {
                return GetBool("AllowViewingOfUnVerifiedDocumentDetailsButNotImage");
            }

            /// <summary>
            /// Like every string member below, this returns the trimmed text, or an empty string
            /// when the setting is missing or null, never null.
            /// </summary>
            public string AllowViewingOfUnVerifiedDocumentDetailsButNotImageMessage
            {
                get { return GetString("AllowViewingOfUnVerifiedDocumentDetailsButNotImageMessage"); }
            }

            public string AlphaIndexMenuTitle
            {
                get { return GetString("AlphaIndexMenuTitle"); }
            }

            public string AlphaIndexModel
            {
                get { return GetString("AlphaIndexModel"); }
            }

            public bool AlwaysShowConsiderationOnSearchResult()
            {
                return GetBool("AlwaysShowConsiderationOnSearchResult");
            }

            public bool AnonymousShopperPayAtCounterCanPrint
            {
                get { return GetBool("AnonymousShopperPayAtCounterCanPrint"); }
            }

            /// <summary>
            /// Like the other decimal members, this parses with NumberStyles.Number in the
            /// invariant culture: "-1.25" gives -1.25 and "1,000.50" gives 1000.5. A currency sign,
            /// as in "$2", fails, and every failure gives 0.
            /// </summary>
            public decimal CreditCardBaseFee()
            {
                return GetDecimal("CreditCardBaseFee");
            }

            /// <summary>
            /// An absent setting gives 0, the same value as a configured zero minimum, so callers
            /// cannot tell the two apart.
            /// </summary>
            public decimal CreditCardProviderMinimumConvenienceCharge()
            {
                return GetDecimal("CreditCardProviderMinimumConvenienceCharge");
            }

            public string CreditCardProviderMinimumFeeMsg()
            {
                return GetString("CreditCardProviderMinimumFeeMsg");
            }

            /// <summary>
            /// The result is 0 when the setting is unset, so a check against this minimum passes
            /// for any purchase of 0 or more.
            /// </summary>
            public decimal CreditCardProviderMinimumPurchase()
            {
                return GetDecimal("CreditCardProviderMinimumPurchase");
            }

            public string CustomerType
            {
                get { return GetString("CustomerType"); }
            }

            public string DocTypesWithWebCopyFee2
            {
                get { return GetString("DocTypesWithWebCopyFee2"); }
            }

            public string DocumentFieldConfidentialText
            {
                get { return GetString("DocumentFieldConfidentialText"); }
            }

            public string DocumentScrollSelectListDefault()
            {
                return GetString("DocumentScrollSelectListDefault");
            }

            public bool ECheckAllowPercentage()
            {
                return GetBool("ECheckAllowPercentage");
            }

            public decimal ECheckBaseFee()
            {
                return GetDecimal("ECheckBaseFee");
            }

            public string EmptyLegalRule
            {
                get { return GetString("EmptyLegalRule"); }
            }

            /// <summary>
            /// Like the other int members, this parses with NumberStyles.Integer. A value with a
            /// decimal point, such as "8.5", does not parse and gives 0, just as an absent setting
            /// does.
            /// </summary>
            public int eRecordMaximumPageHeight
            {
                get { return GetInt("eRecordMaximumPageHeight"); }
            }

            public int eRecordMaximumPageWidth
            {
                get { return GetInt("eRecordMaximumPageWidth"); }
            }

            public int eRecordMinimumPageHeight
            {
                get { return GetInt("eRecordMinimumPageHeight"); }
            }

            public int eRecordMinimumPageWidth
            {
                get { return GetInt("eRecordMinimumPageWidth"); }
            }

            public string ERecordSubmissionDefaultDocType
            {
                get { return GetString("ERecordSubmissionDefaultDocType"); }
            }

            public bool ERecordSubmissionShowDocTypes
            {
                get { return GetBool("ERecordSubmissionShowDocTypes"); }
            }

            public bool ERecordSubmissionShowNames
            {
                get { return GetBool("ERecordSubmissionShowNames"); }
            }

            /// <summary>
            /// This reads as a long, so limits above int's range, such as "3000000000", still
            /// parse; text that does not parse gives 0.
            /// </summary>
            public long eRecordWebDocumentLimit
            {
                get { return GetLong("eRecordWebDocumentLimit"); }
            }

            /// <summary>
            /// How fee amounts break ties when rounded; the setting holds the rule's name or number.
            /// </summary>
            public ExpressionEngine.RoundingTieBreakingRule FeeCalculationRoundingRule
            {
                // This goes through GetPreference<T>. The setting may hold a member name in any
                // case or a number, and an empty or unparseable value gives the enum member that
                // is 0.
                get { return GetPreference<ExpressionEngine.RoundingTieBreakingRule>("FeeCalculationRoundingRule"); }
            }

            public string FTPSubscriptionNotificationEmail
            {
                get { return GetString("FTPSubscriptionNotificationEmail"); }
            }

            public bool GeorgiaExport
            {
                get { return GetBool("GeorgiaExport"); }
            }

            public bool GetAllowECheckOnWeb()
            {
                return GetBool("GetAllowECheckOnWeb");
            }

            public bool GetAllowPrintingPlotScaling
            {
                get { return GetBool("GetAllowPrintingPlotScaling"); }
            }

            public bool GetAllowPrintingWithRecordHeight
            {
                get { return GetBool("GetAllowPrintingWithRecordHeight"); }
            }

            public string GetAnonymousShopperPrinterMessage
            {
                get { return GetString("GetAnonymousShopperPrinterMessage"); }
            }

            /// <summary>
            /// Methods and properties here behave alike: each call reads the dictionary again and
            /// does no caching of its own.
            /// </summary>
            public string GetCivilUnionDataModel()
            {
                return GetString("GetCivilUnionDataModel");
            }

            public bool GetCommaInNames()
            {
                return GetBool("GetCommaInNames");
            }

            public string GetConsiderationLabel()
            {
                return GetString("GetConsiderationLabel");
            }

            public string GetCountyLogo()
            {
                return GetString("GetCountyLogo");
            }

            public string GetCountyName()
            {
                return GetString("GetCountyName");
            }

            public string GetCreditCardUserMustAcknowledgeFeeMessage
            {
                get { return GetString("GetCreditCardUserMustAcknowledgeFeeMessage"); }
            }

            public string GetDefaultBookTypeCode()
            {
                return GetString("GetDefaultBookTypeCode");
            }

            public bool GetDefaultPrintAgentLabelOff()
            {
                return GetBool("GetDefaultPrintAgentLabelOff");
            }

            public string GetDefaultRequiredValueBackgroundColor()
            {
                return GetString("GetDefaultRequiredValueBackgroundColor");
            }

            /// <summary>
            /// An unset or non-numeric value gives 0, so callers receive 0 as the result limit
            /// unless they treat it specially.
            /// </summary>
            public int GetDefaultWebMaxResults()
            {
                return GetInt("GetDefaultWebMaxResults");
            }

            public string GetDeliveryQueueCertifiedEmailMessage
            {
                get { return GetString("GetDeliveryQueueCertifiedEmailMessage"); }
            }

            public string GetDeliveryQueueCertifiedEmailMessageCheckout
            {
                get { return GetString("GetDeliveryQueueCertifiedEmailMessageCheckout"); }
            }

            public string GetDeliveryQueueCertifiedUSPSMessage
            {
                get { return GetString("GetDeliveryQueueCertifiedUSPSMessage"); }
            }

            public string GetDeliveryQueueCertifiedUSPSMessageCheckout
            {
                get { return GetString("GetDeliveryQueueCertifiedUSPSMessageCheckout"); }
            }

            public string GetDeliveryQueueUnCertifiedEmailMessage
            {
                get { return GetString("GetDeliveryQueueUnCertifiedEmailMessage"); }
            }

            public string GetDeliveryQueueUnCertifiedEmailMessageCheckout
            {
                get { return GetString("GetDeliveryQueueUnCertifiedEmailMessageCheckout"); }
            }

            public string GetDeliveryQueueUnCertifiedUSPSMessage
            {
                get { return GetString("GetDeliveryQueueUnCertifiedUSPSMessage"); }
            }

            public string GetDeliveryQueueUnCertifiedUSPSMessageCheckout
            {
                get { return GetString("GetDeliveryQueueUnCertifiedUSPSMessageCheckout"); }
            }

            public string GetDocumentNotAvailableMsg()
            {
                return GetString("GetDocumentNotAvailableMsg");
            }

            /// <summary>
            /// This reads as an int; a value such as "300" parses as 300, while "300dpi" gives 0.
            /// </summary>
            public int GetDPICheck()
            {
                return GetInt("GetDPICheck");
            }

            public bool GetECommerce()
            {
                return GetBool("GetECommerce");
            }

            public bool GetEnableErecordWebScan()
            {
                return GetBool("GetEnableErecordWebScan");
            }

            public string GetFaqSection04Detail()
            {
                return GetString("GetFaqSection04Detail");
            }

            public string GetFaqSection04Question()
            {
                return GetString("GetFaqSection04Question");
            }

            public string GetFaqSection05Detail()
            {
                return GetString("GetFaqSection05Detail");
            }

            public string GetFaqSection05Question()
            {
                return GetString("GetFaqSection05Question");
            }

            public bool GetHideUnVerifiedDocumentsFromsearch()
            {
                return GetBool("GetHideUnVerifiedDocumentsFromsearch");
            }

            public string GetImportantInformation()
            {
                return GetString("GetImportantInformation");
            }

            public string GetInstrumentNumberLabel()
            {
                return GetString("GetInstrumentNumberLabel");
            }

            public string GetInstrumentNumberLabelAbbreviation()
            {
                return GetString("GetInstrumentNumberLabelAbbreviation");
            }

            public string GetLegalDisclaimer()
            {
                return GetString("GetLegalDisclaimer");
            }

            public string GetLegalDisclaimerFraudAlert()
            {
                return GetString("GetLegalDisclaimerFraudAlert");
            }

            public string GetLegalEscrow()
            {
                return GetString("GetLegalEscrow");
            }

            public string GetLegalSubAccounts()
            {
                return GetString("GetLegalSubAccounts");
            }

            public string GetLegalSubscription()
            {
                return GetString("GetLegalSubscription");
            }

            public string GetMarriageDataModel()
            {
                return GetString("GetMarriageDataModel");
            }

            public string GetMarriageKioskBackgroundColor1()
            {
                return GetString("GetMarriageKioskBackgroundColor1");
            }

            public string GetMarriageKioskBackgroundColor2()
            {
                return GetString("GetMarriageKioskBackgroundColor2");
            }

            public string GetMarriageKioskBothParties()
            {
                return GetString("GetMarriageKioskBothParties");
            }

            public string GetMarriageKioskBothPartyiesColor()
            {
                return GetString("GetMarriageKioskBothPartyiesColor");
            }

            public string GetMarriageKioskParty1()
            {
                return GetString("GetMarriageKioskParty1");
            }

            public string GetMarriageKioskParty2()
            {
                return GetString("GetMarriageKioskParty2");
            }

            public int GetMaxSubAccountsPerMaster()
            {
                // The result is 0 when unset, the same value as a configured zero.
                return GetInt("GetMaxSubAccountsPerMaster");
            }

            public int GetMinimumAgeNotToRequireGuardian()
            {
                // The two age settings are read separately. Nothing here checks that one is larger
                // than the other, and either may be 0 when unset.
                return GetInt("GetMinimumAgeNotToRequireGuardian");
            }

            public int GetMinimumAgeStateAllowsMarriage()
            {
                return GetInt("GetMinimumAgeStateAllowsMarriage");
            }

            public string GetParentLegalGuardianTitle1()
            {
                return GetString("GetParentLegalGuardianTitle1");
            }

            public string GetParentLegalGuardianTitle2()
            {
                return GetString("GetParentLegalGuardianTitle2");
            }

            public string[] GetPlattDocCodes()
            {
                // This is split by GetList and copied to an array, so "A, B,,C" gives {"A", "B",
                // "C"}, and an unset setting gives an empty array, not null.
                return GetList("GetPlattDocCodes").ToArray();
            }

            public string GetRefreshApplicationVariables()
            {
                return GetString("GetRefreshApplicationVariables");
            }

            public bool GetRepurchaseRequired
            {
                get { return GetBool("GetRepurchaseRequired"); }
            }

            public bool? GetRequireWebLogon()
            {
                // This is the only kind of member here that can tell unset apart from false: blank
                // or absent gives null, "no" gives false and "yes" gives true.
                return GetNullableBool("GetRequireWebLogon");
            }

            public bool? GetRequireWebLogonInternalWeb()
            {
                // Nullable like GetRequireWebLogon, but read from its own setting, so the internal
                // web can be left unset while the external one is set.
                return GetNullableBool("GetRequireWebLogonInternalWeb");
            }

            public bool GetRestrictPrintingUntilAfterPurchase()
            {
                return GetBool("GetRestrictPrintingUntilAfterPurchase");
            }

            public bool GetRestrictWebBrowsingToPage1UntilLoggedOn()
            {
                return GetBool("GetRestrictWebBrowsingToPage1UntilLoggedOn");
            }

            public bool GetRestrictWebBrowsingToPage2UntilLoggedOn()
            {
                return GetBool("GetRestrictWebBrowsingToPage2UntilLoggedOn");
            }

            public bool GetShowAlphaIndex()
            {
                return GetBool("GetShowAlphaIndex");
            }

            public bool GetShowCaseNumberSearch()
            {
                return GetBool("GetShowCaseNumberSearch");
            }

            public bool GetShowFraudAlert()
            {
                return GetBool("GetShowFraudAlert");
            }

            public bool GetShowImageCountInSearch()
            {
                return GetBool("GetShowImageCountInSearch");
            }

            public bool GetShowLocationInSearch()
            {
                return GetBool("GetShowLocationInSearch");
            }

            public bool GetShowMarriageSearch()
            {
                return GetBool("GetShowMarriageSearch");
            }

            public bool GetShowParcelSearch()
            {
                return GetBool("GetShowParcelSearch");
            }

            public bool GetShowRedactionDateOnWeb()
            {
                return GetBool("GetShowRedactionDateOnWeb");
            }

            public bool GetShowTownInSearch()
            {
                return GetBool("GetShowTownInSearch");
            }

            public bool GetShowWebLogon()
            {
                return GetBool("GetShowWebLogon");
            }

            public bool GetSubAccountsOff
            {
                get { return GetBool("GetSubAccountsOff"); }
            }

            public string GetSubscriberPaymentFeeCode()
            {
                return GetString("GetSubscriberPaymentFeeCode");
            }

            public string GetSubscriberPlattCopyFee()
            {
                return GetString("GetSubscriberPlattCopyFee");
            }

            public string GetSubscriptionExpireMMYY
            {
                get { return GetString("GetSubscriptionExpireMMYY"); }
            }

            public string GetSubscriptionMessage
            {
                get { return GetString("GetSubscriptionMessage"); }
            }

            /// <summary>
            /// A non-numeric value gives 0, which the caller receives as a window of zero days.
            /// </summary>
            public int GetSubscriptionSoonToExpireDays
            {
                get { return GetInt("GetSubscriptionSoonToExpireDays"); }
            }

            public string GetSubscriptionSoonToExpireDaysMassage
            {
                get { return GetString("GetSubscriptionSoonToExpireDaysMassage"); }
            }

            public bool GetSubsriptionsAreBasedOnQuantities()
            {
                return GetBool("GetSubsriptionsAreBasedOnQuantities");
            }

            public string GetSubsriptionsAreBasedOnQuantitiesModel
            {
                get { return GetString("GetSubsriptionsAreBasedOnQuantitiesModel"); }
            }

            public string GetSubsriptionsAreBasedOnQuantitiesRange()
            {
                return GetString("GetSubsriptionsAreBasedOnQuantitiesRange");
            }

            public bool GetUncertifiedDocumentsUseDeliveryQueues
            {
                get { return GetBool("GetUncertifiedDocumentsUseDeliveryQueues"); }
            }

            public bool GetUseAnnualSubscription
            {
                get { return GetBool("GetUseAnnualSubscription"); }
            }

            public bool GetUsingDeliveryQueues()
            {
                return GetBool("GetUsingDeliveryQueues");
            }

            /// <summary>
            /// This is an int, not a bool, so the text "true" does not parse and gives 0; only
            /// digits such as "1" or "2" give a nonzero value.
            /// </summary>
            public int GetWebAllowDocumentPrinting()
            {
                return GetInt("GetWebAllowDocumentPrinting");
            }

            public bool GetWebAllowDocumentViewButton
            {
                get { return GetBool("GetWebAllowDocumentViewButton"); }
            }

            public string GetWebEscrowReport()
            {
                return GetString("GetWebEscrowReport");
            }

            public string GetWebInstrumentNumberText()
            {
                return GetString("GetWebInstrumentNumberText");
            }

            public string GetWebLabelPrintPreviewAll()
            {
                return GetString("GetWebLabelPrintPreviewAll");
            }

            public string GetWebLabelPrintPreviewSingle()
            {
                return GetString("GetWebLabelPrintPreviewSingle");
            }

            public bool GetWebOrderHistoryHideViewAndDownloadButtons
            {
                get { return GetBool("GetWebOrderHistoryHideViewAndDownloadButtons"); }
            }

            public string GetWebPrintingMessage()
            {
                return GetString("GetWebPrintingMessage");
            }

            public string GetWebsiteWatermarkText()
            {
                return GetString("GetWebsiteWatermarkText");
            }

            /// <summary>
            /// Copy fees are returned as the trimmed text of the setting, not as a number; the
            /// caller does any conversion.
            /// </summary>
            public string GetWebSubscriberCopyFee()
            {
                return GetString("GetWebSubscriberCopyFee");
            }

            public string GetWebSubscriberInternalCopyFee()
            {
                return GetString("GetWebSubscriberInternalCopyFee");
            }

            public string GetWebSubscriberInternalPlattCopyFee()
            {
                return GetString("GetWebSubscriberInternalPlattCopyFee");
            }

            public string GetWebUserCopyFee()
            {
                return GetString("GetWebUserCopyFee");
            }

            /// <summary>
            /// Whitespace around the number is already trimmed, so " 20 " gives 20, and an unset
            /// timeout gives 0.
            /// </summary>
            public int GetWebUserInactiveTimeOutExternalWeb()
            {
                return GetInt("GetWebUserInactiveTimeOutExternalWeb");
            }

            public int GetWebUserInactiveTimeOutInternalWeb()
            {
                return GetInt("GetWebUserInactiveTimeOutInternalWeb");
            }

            public string GetWebUserInternalCopyFee()
            {
                return GetString("GetWebUserInternalCopyFee");
            }

            public string GetWebUserInternalPlattCopyFee()
            {
                return GetString("GetWebUserInternalPlattCopyFee");
            }

            public string GetWebUserPlattCopyFee()
            {
                return GetString("GetWebUserPlattCopyFee");
            }

            public bool HideDeletedPagesFromWeb
            {
                get { return GetBool("HideDeletedPagesFromWeb"); }
            }

            public bool HideWAMarriageGaurdianCourtOrderQuestions
            {
                get { return GetBool("HideWAMarriageGaurdianCourtOrderQuestions"); }
            }

            public bool HideWebEmailCertOption
            {
                get { return GetBool("HideWebEmailCertOption"); }
            }

            public string LabelTitle
            {
                get { return GetString("LabelTitle"); }
            }

            public string LandUseCodesForTreasurerSignOff
            {
                get { return GetString("LandUseCodesForTreasurerSignOff"); }
            }

            public string MarriageApplicationPrintProgramControl
            {
                get { return GetString("MarriageApplicationPrintProgramControl"); }
            }

            public string MarriageIntroCivilUnionLinkTitle()
            {
                return GetString("MarriageIntroCivilUnionLinkTitle");
            }

            public string MarriageIntroIconText()
            {
                return GetString("MarriageIntroIconText");
            }

            public string MarriageIntroMarriageLinkTitle()
            {
                return GetString("MarriageIntroMarriageLinkTitle");
            }

            public string MarriageIntroModel()
            {
                return GetString("MarriageIntroModel");
            }

            public string MarriageIntroParty1Question()
            {
                return GetString("MarriageIntroParty1Question");
            }

            public string MarriageIntroParty2Question()
            {
                return GetString("MarriageIntroParty2Question");
            }

            public string MarriageIntroRedirect()
            {
                return GetString("MarriageIntroRedirect");
            }

            public string MarriageIntroTitle()
            {
                return GetString("MarriageIntroTitle");
            }

            public int MarriageKioskHomePageRefreshTime
            {
                get { return GetInt("MarriageKioskHomePageRefreshTime"); }
            }

            public string MarriageKioskPartyLegalInfo()
            {
                return GetString("MarriageKioskPartyLegalInfo");
            }

            public string MarriageKioskPartyLegalInfo2()
            {
                return GetString("MarriageKioskPartyLegalInfo2");
            }

            public bool MarriageKioskStateTextIsCode()
            {
                return GetBool("MarriageKioskStateTextIsCode");
            }

            public bool MarriageStartNewLicenseGoBackToIntroPage
            {
                get { return GetBool("MarriageStartNewLicenseGoBackToIntroPage"); }
            }

            public int MaximumYearAgeDifference
            {
                get { return GetInt("MaximumYearAgeDifference"); }
            }

            public string MaximumYearAgeDifferenceWebMessage
            {
                get { return GetString("MaximumYearAgeDifferenceWebMessage"); }
            }

            public int MaxNumberDirectOrIndirectNames()
            {
                return GetInt("MaxNumberDirectOrIndirectNames");
            }

            /// <summary>
            /// This reads as a long, so a size in bytes above int's range, such as "3000000000",
            /// parses correctly.
            /// </summary>
            public long MaxWebERecordFileuploadSizeInBytes
            {
                get { return GetLong("MaxWebERecordFileuploadSizeInBytes"); }
            }

            public bool MonthlySubAccountSubscriptionsAreFree()
            {
                return GetBool("MonthlySubAccountSubscriptionsAreFree");
            }

            public string NameComma
            {
                get { return GetString("NameComma"); }
            }

            public string NoLanguageACPMessage
            {
                get { return GetString("NoLanguageACPMessage"); }
            }

            public string NonSubscriberImageMessage()
            {
                return GetString("NonSubscriberImageMessage");
            }

            public string NonSubscriptionPurchaseHistoryExpires()
            {
                return GetString("NonSubscriptionPurchaseHistoryExpires");
            }

            public string ParcelPropertyAppraiserUrl
            {
                get { return GetString("ParcelPropertyAppraiserUrl"); }
            }

            public string ParcelTaxCollectorUrl
            {
                get { return GetString("ParcelTaxCollectorUrl"); }
            }

            public string PropertyFraudAlertSendEmailButtonText
            {
                get { return GetString("PropertyFraudAlertSendEmailButtonText"); }
            }

            public string PropertyFraudAlertTitle
            {
                get { return GetString("PropertyFraudAlertTitle"); }
            }

            public bool ReLabelCaseNumberSearchExciseNumberSearch
            {
                get { return GetBool("ReLabelCaseNumberSearchExciseNumberSearch"); }
            }

            /// <summary>
            /// The result is 0 when unset or non-numeric.
            /// </summary>
            public int SearchResultsFetchCount
            {
                get { return GetInt("SearchResultsFetchCount"); }
            }

            public bool SearchWithAndOrAmpersand
            {
                get { return GetBool("SearchWithAndOrAmpersand"); }
            }

            public bool ShowAcknowledgementDateInSearchResults
            {
                get { return GetBool("ShowAcknowledgementDateInSearchResults"); }
            }

            public bool ShowBasicLegalSearch
            {
                get { return GetBool("ShowBasicLegalSearch"); }
            }

            public bool ShowDocLegalSearch()
            {
                return GetBool("ShowDocLegalSearch");
            }

            public bool ShowDocLinksInSearchSummary
            {
                get { return GetBool("ShowDocLinksInSearchSummary"); }
            }

            public bool ShowFTPSubscription()
            {
                return GetBool("ShowFTPSubscription");
            }

            public bool ShowLegalCommentinSeparateColumn
            {
                get { return GetBool("ShowLegalCommentinSeparateColumn"); }
            }

            public bool ShowMiddleNameOnWebForFraudAlert
            {
                get { return GetBool("ShowMiddleNameOnWebForFraudAlert"); }
            }

            public bool ShowParcelSearchSection()
            {
                return GetBool("ShowParcelSearchSection");
            }

            public bool ShowRedactionRequest()
            {
                return GetBool("ShowRedactionRequest");
            }

            public bool ShowServiceRequest()
            {
                return GetBool("ShowServiceRequest");
            }

            public bool ShowTorrens
            {
                get { return GetBool("ShowTorrens"); }
            }

            public bool ShowTransactionDocLinks
            {
                get { return GetBool("ShowTransactionDocLinks"); }
            }

            public string SubscriberImageMessage()
            {
                return GetString("SubscriberImageMessage");
            }

            public string SubscriptionDocumentOnQuantityCartMessage()
            {
                return GetString("SubscriptionDocumentOnQuantityCartMessage");
            }

            public string SubscriptionPurchaseHistoryExpires()
            {
                return GetString("SubscriptionPurchaseHistoryExpires");
            }

            public string SubsriptionsAreBasedOnQuantitiesBankButtonText
            {
                get { return GetString("SubsriptionsAreBasedOnQuantitiesBankButtonText"); }
            }

            public bool SubsriptionsAreBasedOnQuantitiesBankLimitedMayHaveSubAccounts()
            {
                return GetBool("SubsriptionsAreBasedOnQuantitiesBankLimitedMayHaveSubAccounts");
            }

            public bool SubsriptionsAreBasedOnQuantitiesBankUnLimitedCorportateMayHaveSubAccounts()
            {
                return GetBool("SubsriptionsAreBasedOnQuantitiesBankUnLimitedCorportateMayHaveSubAccounts");
            }

            public bool SubsriptionsAreBasedOnQuantitiesBankUnLimitedMayHaveSubAccounts()
            {
                return GetBool("SubsriptionsAreBasedOnQuantitiesBankUnLimitedMayHaveSubAccounts");
            }

            public List<string> Towns()
            {
                // GetList builds a new list on each call, so a caller can change the result
                // without affecting later calls. Entries keep their inner spaces, so "Town A, Town
                // B" gives two entries.
                return GetList("Towns");
            }

            public bool TrieDataOnTheWebActive
            {
                get { return GetBool("TrieDataOnTheWebActive"); }
            }

            public bool TrieDataOnTheWebPassBookTypeWithCFN
            {
                get { return GetBool("TrieDataOnTheWebPassBookTypeWithCFN"); }
            }

            public bool TrieDataOnTheWebPreventPurchaseofUnRedactedDocs
            {
                get { return GetBool("TrieDataOnTheWebPreventPurchaseofUnRedactedDocs"); }
            }

            public string TrieDataOnTheWebPublisherId
            {
                get { return GetString("TrieDataOnTheWebPublisherId"); }
            }

            public string TrieDataOnTheWebSubscriberCode
            {
                get { return GetString("TrieDataOnTheWebSubscriberCode"); }
            }

            public string TrieDataOnTheWebToken
            {
                get { return GetString("TrieDataOnTheWebToken"); }
            }

            public string TrieDataOnTheWebURL
            {
                get { return GetString("TrieDataOnTheWebURL"); }
            }

            public string UnlimitedFTPMessage()
            {
                return GetString("UnlimitedFTPMessage");
            }

            public bool UseFilingDateForSearch
            {
                get { return GetBool("UseFilingDateForSearch"); }
            }

            public bool WebAllowAllUsersToPurchaseHideFromWebDocuments
            {
                get { return GetBool("WebAllowAllUsersToPurchaseHideFromWebDocuments"); }
            }

            public bool WebAllowInternalAnonymousUserToPurchaseHideFromWebDocuments
            {
                get { return GetBool("WebAllowInternalAnonymousUserToPurchaseHideFromWebDocuments"); }
            }

            public bool WebAllowLogonWithAnonymousCart
            {
                get { return GetBool("WebAllowLogonWithAnonymousCart"); }
            }

            public bool WebAllowPrintingWhenUsingDeliveryQueues
            {
                get { return GetBool("WebAllowPrintingWhenUsingDeliveryQueues"); }
            }

            public bool WebAllowPurchaseOfUnverifiedDocuments
            {
                get { return GetBool("WebAllowPurchaseOfUnverifiedDocuments"); }
            }

            public int WebAlphaSearchAutoTabRange
            {
                get { return GetInt("WebAlphaSearchAutoTabRange"); }
            }

            public int WebAlphaSearchAutoTabSection
            {
                get { return GetInt("WebAlphaSearchAutoTabSection"); }
            }

            public int WebAlphaSearchAutoTabTownship
            {
                get { return GetInt("WebAlphaSearchAutoTabTownship"); }
            }

            public string WebAlphaSearchSpecialBookCharacter
            {
                get { return GetString("WebAlphaSearchSpecialBookCharacter"); }
            }

            public string WebAssessorKeyForDocumentAndInfoByBookPage()
            {
                return GetString("WebAssessorKeyForDocumentAndInfoByBookPage");
            }

            public bool WebCartAllowPageSelection
            {
                get { return GetBool("WebCartAllowPageSelection"); }
            }

            public bool WebCartCopiesPerDocument
            {
                get { return GetBool("WebCartCopiesPerDocument"); }
            }

            public string WebCartDocumentDoesNotExistMsg
            {
                get { return GetString("WebCartDocumentDoesNotExistMsg"); }
            }

            public int WebCartMaxCount
            {
                get { return GetInt("WebCartMaxCount"); }
            }

            public string WebCartMaxCountMsg
            {
                get { return GetString("WebCartMaxCountMsg"); }
            }

            public int WebCartPurchaseNextDelay
            {
                get { return GetInt("WebCartPurchaseNextDelay"); }
            }

            public bool WebCartPurchaseShowNextButton
            {
                get { return GetBool("WebCartPurchaseShowNextButton"); }
            }

            public bool WebCartPurchaseSkipDelay
            {
                get { return GetBool("WebCartPurchaseSkipDelay"); }
            }

            public string WebCartRestrictedDocumentMsg
            {
                get { return GetString("WebCartRestrictedDocumentMsg"); }
            }

            public bool WebCartShowTotalPages
            {
                get { return GetBool("WebCartShowTotalPages"); }
            }

            public string WebCartUnredactedDocumentMsg
            {
                get { return GetString("WebCartUnredactedDocumentMsg"); }
            }

            public string WebCartUnverifiedDocumentMsg
            {
                get { return GetString("WebCartUnverifiedDocumentMsg"); }
            }

            public string WebCivilUnionSameAddressMessage
            {
                get { return GetString("WebCivilUnionSameAddressMessage"); }
            }

            public string WebCivilUnionTitle()
            {
                return GetString("WebCivilUnionTitle");
            }

            public bool WebDisplayNavButtonsRegardlessOfOtherRules
            {
                get { return GetBool("WebDisplayNavButtonsRegardlessOfOtherRules"); }
            }

            public string WebDocumentAndInfoBySectionTownRangeKey()
            {
                return GetString("WebDocumentAndInfoBySectionTownRangeKey");
            }

            public bool WebDocumentByCFNPDFDownload
            {
                get { return GetBool("WebDocumentByCFNPDFDownload"); }
            }

            public string WebDocumentListFormat
            {
                get { return GetString("WebDocumentListFormat"); }
            }

            public bool WebERecordRequirePayment()
            {
                return GetBool("WebERecordRequirePayment");
            }

            public string WebERecordRequirePaymentReceiptMsg()
            {
                return GetString("WebERecordRequirePaymentReceiptMsg");
            }

            /// <summary>
            /// The external card settings are returned as trimmed text, with no further checks, and
            /// as an empty string when unset.
            /// </summary>
            public string WebExternalCreditCardEndpoint
            {
                get { return GetString("WebExternalCreditCardEndpoint"); }
            }

            public string WebExternalCreditCardPassword
            {
                get { return GetString("WebExternalCreditCardPassword"); }
            }

            public string WebExternalCreditCardProvider
            {
                get { return GetString("WebExternalCreditCardProvider"); }
            }

            public string WebExternalCreditCardToken
            {
                get { return GetString("WebExternalCreditCardToken"); }
            }

            public string WebExternalCreditCardUrl
            {
                get { return GetString("WebExternalCreditCardUrl"); }
            }

            public string WebExternalCreditCardUserName
            {
                get { return GetString("WebExternalCreditCardUserName"); }
            }

            public bool WebForInternalPrintingOfOrdersFormatForLabelPrinter
            {
                get { return GetBool("WebForInternalPrintingOfOrdersFormatForLabelPrinter"); }
            }

            public string WebFTPSubscriptionReceiptMessage
            {
                get { return GetString("WebFTPSubscriptionReceiptMessage"); }
            }

            public string WebHiddenSearchResultColumns()
            {
                return GetString("WebHiddenSearchResultColumns");
            }

            public bool WebHideAddToCartWhenSubsriptionsAreBasedOnQuantities
            {
                get { return GetBool("WebHideAddToCartWhenSubsriptionsAreBasedOnQuantities"); }
            }

            public bool WebHideAlphaSearchDownloadButtonForSubscriberLevel0
            {
                get { return GetBool("WebHideAlphaSearchDownloadButtonForSubscriberLevel0"); }
            }

            public bool WebHideCFNFromVerificationSection
            {
                get { return GetBool("WebHideCFNFromVerificationSection"); }
            }

            public bool WebHideRightClickMenu
            {
                get { return GetBool("WebHideRightClickMenu"); }
            }

            public bool WebIncludePendingDocuments
            {
                get { return GetBool("WebIncludePendingDocuments"); }
            }

            public bool WebIncludeVoidedDocumentsInSearch
            {
                get { return GetBool("WebIncludeVoidedDocumentsInSearch"); }
            }

            public string WebLabelDocumentPreview
            {
                get { return GetString("WebLabelDocumentPreview"); }
            }

            public bool WebMarriageKioskReCaptcha
            {
                get { return GetBool("WebMarriageKioskReCaptcha"); }
            }

            public string WebMarriageKioskTitle()
            {
                return GetString("WebMarriageKioskTitle");
            }

            /// <summary>
            /// A value that does not parse gives 0.
            /// </summary>
            public int WebMaximumSearchResultDocLinksLegals()
            {
                return GetInt("WebMaximumSearchResultDocLinksLegals");
            }

            public string WebMicrofilmClerksEmail
            {
                get { return GetString("WebMicrofilmClerksEmail"); }
            }

            public string WebMicrofilmEmailSentMsg
            {
                get { return GetString("WebMicrofilmEmailSentMsg"); }
            }

            public bool WebMyListImageViewer
            {
                get { return GetBool("WebMyListImageViewer"); }
            }

            public string WebPostageInfo
            {
                get { return GetString("WebPostageInfo"); }
            }

            public string WebPurchaseRestrictedDocTypes
            {
                get { return GetString("WebPurchaseRestrictedDocTypes"); }
            }

            public bool WebRecordPrintHistory
            {
                get { return GetBool("WebRecordPrintHistory"); }
            }

            public bool WebRecordSubscriptionHistory
            {
                get { return GetBool("WebRecordSubscriptionHistory"); }
            }

            public int WebReducePlatForIE11ViewingToDPI
            {
                get { return GetInt("WebReducePlatForIE11ViewingToDPI"); }
            }

            public string WebServiceRequestReceiptMessage
            {
                get { return GetString("WebServiceRequestReceiptMessage"); }
            }

            public bool WebShowAllLegalFieldsAvailable
            {
                get { return GetBool("WebShowAllLegalFieldsAvailable"); }
            }

            /// <summary>
            /// This reads its own setting, whose name ends in "I", as an int; it does not read the
            /// bool setting WebShowAllLegalFieldsAvailable.
            /// </summary>
            public int WebShowAllLegalFieldsAvailableI
            {
                get { return GetInt("WebShowAllLegalFieldsAvailableI"); }
            }

            public bool WebShowConsiderationSearch()
            {
                return GetBool("WebShowConsiderationSearch");
            }

            public bool WebShowFraudAlertAddress
            {
                get { return GetBool("WebShowFraudAlertAddress"); }
            }

            public bool WebShowFraudAlertLegalDescription
            {
                get { return GetBool("WebShowFraudAlertLegalDescription"); }
            }

            public bool WebShowFraudAlertParcelID
            {
                get { return GetBool("WebShowFraudAlertParcelID"); }
            }

            public bool WebShowFraudAlertPhoneNumber
            {
                get { return GetBool("WebShowFraudAlertPhoneNumber"); }
            }

            public string WebShowFraudCaptureEmailOptionMessage
            {
                get { return GetString("WebShowFraudCaptureEmailOptionMessage"); }
            }

            public bool WebShowFraudCompleteRegisterCaptcha
            {
                get { return GetBool("WebShowFraudCompleteRegisterCaptcha"); }
            }

            public bool WebShowReceiptLink
            {
                get { return GetBool("WebShowReceiptLink"); }
            }

            public bool WebShowSectionTownshipRangeQuarter
            {
                get { return GetBool("WebShowSectionTownshipRangeQuarter"); }
            }

            /// <summary>
            /// The second copy fee settings are also returned as text, so "2.50" comes back as the
            /// string "2.50".
            /// </summary>
            public string WebSubscriber_CopyFee2
            {
                get { return GetString("WebSubscriber_CopyFee2"); }
            }

            public string WebsubscriberInternalCopyFee2
            {
                get { return GetString("WebsubscriberInternalCopyFee2"); }
            }

            public bool WebSubscriberLevel2AlwaysWatermarkFree
            {
                get { return GetBool("WebSubscriberLevel2AlwaysWatermarkFree"); }
            }

            public bool WebSubscriptionRequiredToPurchase()
            {
                return GetBool("WebSubscriptionRequiredToPurchase");
            }

            public bool WebUseExternalCreditCardProvider
            {
                get { return GetBool("WebUseExternalCreditCardProvider"); }
            }

            public string WebUser_CopyFee2
            {
                get { return GetString("WebUser_CopyFee2"); }
            }

            public string WebUserInternalCopyFee2
            {
                get { return GetString("WebUserInternalCopyFee2"); }
            }

            public bool WebUserRegisterRequireAddress
            {
                get { return GetBool("WebUserRegisterRequireAddress"); }
            }

            public bool WebWatermarkAlwaysExternal
            {
                get { return GetBool("WebWatermarkAlwaysExternal"); }
            }

            public bool WebWatermarkAlwaysInternal
            {
                get { return GetBool("WebWatermarkAlwaysInternal"); }
            }

            /// <summary>
            /// This is the one lookup every other reader builds on. Only the stored names were
            /// trimmed, so the name passed in must match without extra spaces; " SMTPHost" finds
            /// nothing.
            /// </summary>
            private string GetString(string name)
            {
                string value;
                // A null name, a missing key and a stored null value all give the empty string
                // below, so no reader ever sees null.
                if (name != null && _values.TryGetValue(name, out value) && value != null)
                    return value.Trim();
                // The empty string is the shared fallback. The typed readers turn it into false,
                // 0, null or an empty list.
                return string.Empty;
            }

            private bool GetBool(string name)
            {
                // The text is lowered with the invariant culture, so "YES", "True" and "On" all
                // match the list below.
                string value = GetString(name).ToLowerInvariant();
                // Only these six words count as true. Any other text, including "2", "enabled" or
                // a misspelled word, gives false rather than an error.
                return value == "true" || value == "1" || value == "yes" || value == "y" || value == "t" || value == "on";
            }

            private bool? GetNullableBool(string name)
            {
                // A value of only whitespace trims to empty and gives null. Any other text goes to
                // GetBool, so "maybe" gives false, not null.
                if (GetString(name).Length == 0)
                    return null;
                return GetBool(name);
            }

            private int GetInt(string name)
            {
                int result;
                // Uses the invariant culture with NumberStyles.Integer: "+5" gives 5, while "5.0",
                // "1,000" and "3000000000" (which overflows) all give 0.
                return int.TryParse(GetString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }

            private long GetLong(string name)
            {
                long result;
                // The same rules as GetInt with long's range, so "3000000000" gives 3000000000
                // while "1e6" gives 0.
                return long.TryParse(GetString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0L;
            }

            private decimal GetDecimal(string name)
            {
                decimal result;
                // NumberStyles.Number allows a leading sign, a decimal point and commas as
                // thousands separators, but no exponent or currency sign, so "1e3" gives 0.
                return decimal.TryParse(GetString(name), NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : 0m;
            }

            /// <summary>
            /// A comma separated setting as a list of its trimmed, non-empty entries.
            /// </summary>
            private List<string> GetList(string name)
            {
                // Each entry is trimmed and empty entries are dropped: "A, B,,C " gives A, B and
                // C, and an unset setting gives an empty list.
                return GetString(name).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            }
        }
    }
}
