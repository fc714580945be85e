/*
 * Holds one key with its text value and, alongside it, an untyped object value.
 */
using System.ComponentModel.DataAnnotations;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.Search
{
	public class WebSearchResult
	{
		#region Properties

		public string Key { get; set; }

		public string Value { get; set; }

        public object ActualValue { get; set; }
		#endregion Properties
	}
}
