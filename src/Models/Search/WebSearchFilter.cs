/*
 * Carries the criteria of one search as a flat set of settable properties. Most strings start as
 * "", so an unset criterion reads as empty rather than null. The exceptions are selectedNamesIds
 * and selectedNames, which start null, the two nullable dates, and includeNickNames, whose null is
 * distinct from false. Flags default to false and numbers to 0, so a consumer cannot tell an unset
 * value from an explicit false or 0.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.Search
{
	public class WebSearchFilter
	{
		#region Properties

		/// <summary>
		/// Kept as text, as is upperBound below; nothing here parses either or checks that the
		/// lower bound comes first.
		/// </summary>
		public string lowerBound { get; set; } = "";
		public string name { get; set; } = "";

		public string searchLikeType { get; set; } = "";

		public string caseNumber { get; set; } = "";

		public string doctype { get; set; } = "";

		public string type { get; set; } = "";

		public string parcelId { get; set; } = "";

		public string instrumentNumber { get; set; } = "";

		public string upperBound { get; set; } = "";

		public string bookType { get; set; } = "";

		public string book { get; set; } = "";

		public string page { get; set; } = "";

		public string legal { get; set; } = "";

		/// <summary>
		/// An int, unlike the text criteria around it, holding 0 when not set.
		/// </summary>
		public int recordCount { get; set; } = 0;

		public string Lot { get; set; } = "";

		public string Block { get; set; } = "";

		public string Unit { get; set; } = "";

		public string Building { get; set; } = "";

		public string Subdivision { get; set; } = "";

		public string Comment { get; set; } = "";

		public string Section { get; set; } = "";

		public string Township { get; set; } = "";

		public string Range { get; set; } = "";

		public string Description { get; set; } = "";

		public string AddressLine1 { get; set; } = "";

		public string AddressLine2 { get; set; } = "";

		public string StreetNumber { get; set; } = "";

		public string StreetName { get; set; } = "";

		public string StreetSuffix { get; set; } = "";

		public string StreetDirection { get; set; } = "";

		public string City { get; set; } = "";

		public string State { get; set; } = "";

		public string Zip { get; set; } = "";

		public string PlatBook { get; set; } = "";

		public string PlatPage { get; set; } = "";

		public string FolioNumber { get; set; } = "";

		public string FolioType { get; set; } = "";

		public string Period { get; set; } = "";

		public string Week { get; set; } = "";

		public string Apt { get; set; } = "";

		public string Phase { get; set; } = "";

		public string LandLot { get; set; } = "";

		public string District { get; set; } = "";

		public string PropertySection { get; set; } = "";

		public string Condo { get; set; } = "";

		public string SubID { get; set; } = "";

		/// <summary>
		/// Text rather than a bool, so its unset value is the empty string, not false.
		/// </summary>
		public string MarriageDateInsteadOfRecordDate { get; set; } = "";

		public string TownName { get; set; } = "";

		/// <summary>
		/// Defaults to null, unlike its neighbours, so readers must test for null as well as for
		/// empty.
		/// </summary>
		public string selectedNamesIds { get; set; } = null;

		public string selectedNames { get; set; } = null;

		public string quarter { get; set; } = "";

		/// <summary>
		/// Defaults to false, as do the other bool criteria below.
		/// </summary>
		public bool exclude { get; set; } = false;

		public string jurisdiction { get; set; } = "";

		public string levycode { get; set; } = "";

		public string shortplatnumber { get; set; } = "";

		public string rightofway { get; set; } = "";

		public string easement { get; set; } = "";

		public string ownername { get; set; } = "";

		public string legaltitle { get; set; } = "";

		public string owneraddress1 { get; set; } = "";

		public string owneraddress2 { get; set; } = "";

		public string ownerstreetnumber { get; set; } = "";

		public string ownerstreetname { get; set; } = "";

		public string ownerstreetsuffix { get; set; } = "";

		public string ownerstreetdirection { get; set; } = "";

		public string ownercity { get; set; } = "";

		public string ownerstate { get; set; } = "";

		public string ownerzip { get; set; } = "";

		public string textfield1 { get; set; } = "";

		public string textfield2 { get; set; } = "";

		public string textfield3 { get; set; } = "";

		public string textfield4 { get; set; } = "";

		public string textfield5 { get; set; } = "";

		/// <summary>
		/// Also text rather than a bool, starting as an empty string.
		/// </summary>
		public string ExactQuarterSearch { get; set; } = "";

		public bool mobileHomesOnly { get; set; } = false;

		public long legallookupid { get; set; } = 0;

		public bool abstractmasterrecording { get; set; } = false;

		public bool abstractallistings { get; set; } = false;

		public string legalcode { get; set; } = "";

		public string legalgroup { get; set; } = "";

		public string legalblock { get; set; } = "";

		public string legalfromlot { get; set; } = "";

		public string legaltolot { get; set; } = "";

		/// <summary>
		/// No initializer: both dates start null, meaning no date bound, and nothing here requires
		/// beginDate to precede endDate.
		/// </summary>
		public DateTime? beginDate
		{
			get;
			set;
		}

		public DateTime? endDate
		{
			get;
			set;
		}

		/// <summary>
		/// Not initialized, so an unset filter holds default(SearchTypeEnum), the enum value
		/// numbered 0.
		/// </summary>
		public SearchTypeEnum searchType { get; set; }

		public bool ReturnIndexGroups { get; set; }

		/// <summary>
		/// Nullable, unlike the other flags, so unset can be told apart from an explicit false.
		/// </summary>
		public bool? includeNickNames { get; set; }
		#endregion Properties
	}
}
