/*
 * Shapes miscellaneous search results into grid rows. GetMiscWebSearchResult numbers the results
 * on from a starting count and builds each row with GetWebResult. Each row is a set of positional
 * cells keyed "0", "1" and so on, plus row id and row class entries. The filter types carry query
 * metadata and a JSON list of name/value items.
 */
using LandmarkWeb.Models.Search;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LandmarkWeb.Models
{
    public class MiscSearch
    {
        public bool ECommerce { get; set; }

        public bool ShowAddToCartButtons { get; set; }

        public List<MiscSearchColumn> Columns { get; set; }


        /// <summary>
        /// c is the count before the first row, so passing 20 numbers the rows 21, 22 and onward;
        /// total is used only for padding.
        /// </summary>
        public static List<WebSearchResults> GetMiscWebSearchResult(IEnumerable<MiscSearchResult> res, int c, bool showCart)
        {

            int count = c;
            List<WebSearchResults> x = new List<WebSearchResults>();
            var total = res.Count();
            foreach (var i in res)
                x.Add(GetWebResult(showCart, ref count, total, i));

            return x;

        }

        public static WebSearchResults GetWebResult(bool showCart, ref int count, int total, MiscSearchResult x)
        {
            WebSearchResults retVal = new WebSearchResults(null, null, false);
            int pos = 0;

            // count is incremented before use and written back through ref, so the caller's
            // counter advances by one per row. Even numbers get the 'even result' class.
            count++;
            string rowClass = (count % 2 == 0) ? "even result" : "result";

            // The row number is left-padded to the width of total, so row 7 of 120 becomes '  7'.
            retVal.Add("" + pos++, "nobreak_" + count.ToString().PadLeft(total.ToString().Length), count);
            retVal.Add("" + pos++, string.Format(x.Viewed ? "<i id='eye_{0}' class='icon-eye-open' aria-hidden='true' title='Viewed'></i>" : "<i id='eye_{0}' class='' title='Viewed' aria-hidden='true'></i>", $"{x.DocumentId}_{count}"), x.Viewed);
            retVal.Add("" + pos++, $"unclickable_<a href='javascript:void(0);' title='Add to My View List' onclick='AddDocumentToList({x.DocumentId});'><i aria-hidden='true' title='Add to View' id='viewList-{count}' class='icon-plus' data-documentid='{x.DocumentId}'></i></a>", x.DocumentId);          
            // The cart cell is added only when showCart is true, which shifts every later cell key
            // up by one.
            if (showCart)
            {
                System.Text.StringBuilder addToCart = new System.Text.StringBuilder();
                addToCart.Append($"unclickable_<input class='btn btn-cart' type='button' value='Add to Cart' documentid='{x.DocumentId}' onclick='javascript:AddToCart({x.DocumentId})' />");
                if (!Main.Instance().GetSettingValue.WebAllowPurchaseOfUnverifiedDocuments)
                    addToCart.Append($" <textarea class='btn-cartTextArea' style='display:none; width:115px; height:55px;' textareaid='{x.DocumentId}'></textarea>");

                retVal.Add("" + pos++, addToCart.ToString(), x.DocumentId);
            }

            // One cell per value, in the order the result supplies them.
            foreach (var v in x.Values)
                retVal.Add("" + pos++, v.ToString(), v.Value);

            retVal.Add("" + pos++, "hidden_" + x.DocumentId.ToString(), x.DocumentId);
            // DT_RowId and DT_RowClass are the keys the DataTables grid reads. The id includes
            // count, so the same document on two rows still gets distinct ids.
            retVal.Add("DT_RowId", $"doc_{x.DocumentId}_{count}", x.DocumentId);
            retVal.Add("DT_RowClass", rowClass, rowClass);

            return retVal;
        }



    }

    public class MiscSearchColumn
    {
        public string Name { get; set; }
        public string ColumnType { get; set; }
    }

    public class MiscSearchFilter : Landmark.Domain.MainModule.Entities.SearchFilterItem
    {
        public int Total { get; set; }

        public long QueryId { get; set; }

        public string Description { get; set; }

        public string ItemsJSON { get; set; }

        /// <summary>
        /// Parsed from ItemsJSON on every read, so each access returns a new list and changes made
        /// to that list are not kept.
        /// </summary>
        public List<MiscSearchFilterItem> Items { get { return JsonConvert.DeserializeObject<List<MiscSearchFilterItem>>(ItemsJSON); } }
    }

    public class MiscSearchFilterItem
    {

        public string Name { get; set; }

        public string Value { get; set; }

    }
}
