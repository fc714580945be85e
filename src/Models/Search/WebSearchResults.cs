/*
 * A list of key/value search results that masks confidential entries as they are added, with
 * lookups by key and conversion to a plain dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace LandmarkWeb.Models.Search
{
    public class WebSearchResults : List<WebSearchResult>
    {
        readonly string confidentialTextSetting;
        readonly string confidentialText;
        readonly bool confidential;

        public WebSearchResults(string confidentialTextSetting, string confidentialText, bool confidential)
        {
            this.confidentialTextSetting = confidentialTextSetting;
            this.confidentialText = confidentialText;
            this.confidential = confidential;
        }

        public string GetValue(string i)
        {
            var r = this.FirstOrDefault(x => x.Key == i);
            return r == null ? null : r.Value;
        }

        public object GetActualValue(string i)
        {
            var r = this.FirstOrDefault(x => x.Key == i);
            return r == null ? null : r.ActualValue;
        }

        public void Add(string key, string value, object actualValue)
        {
            // Masks the whole value when it contains a comma followed by the mask text: with mask
            // "X", "A,X" is stored as "X".
            if (confidential && (value != null && value.Contains("," + confidentialTextSetting)))
                value = confidentialTextSetting;

            Add(new WebSearchResult() { Key = key, Value = value, ActualValue = actualValue });
        }

        public void Add(string key, string value, object actualValue, string field)
        {
            // confidentialText is a comma-wrapped field list, so field "Name" matches only
            // ",Name,", not a field whose name merely contains it.
            if (confidential && confidentialText != null && confidentialText.Contains("," + field + ","))
            {
                value = confidentialTextSetting;
                // Value types fall back to their default (0, false, DateTime.MinValue) and
                // reference types to null, so the real value is not kept.
                actualValue = actualValue != null && actualValue.GetType().IsValueType
                    ? Activator.CreateInstance(actualValue.GetType())
                    : null;
            }

            Add(key, value, actualValue);
        }

        public Dictionary<string, string> GetResult()
        {
            // Duplicate keys make ToDictionary throw, while GetValue just returns the first match.
            return this.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
