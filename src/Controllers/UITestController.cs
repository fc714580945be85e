/*
 * UI test pages: three actions only render their views. NavigationTest runs one fixed search twice
 * to fill ViewBag with the pages after and before a set book and page, plus the book, for its
 * view.
 */
using System;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Content;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Models;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web;

namespace LandmarkWeb.Controllers
{
    public class UITestController : Controller
    {
        // GET: UITest
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Modal()
        {
            return View();
        }

        public ActionResult SearchResultTest()
        {
            return View();
        }

        public ActionResult NavigationTest()
        {
            // Defaults that are shown when a search returns no rows.
            ViewBag.CurrPage = "2857A";
            ViewBag.PrevPage = 0;
            ViewBag.NextPage = 0;
            ViewBag.Book = 0;

            SearchFilter sf = new SearchFilter();
            sf.WebPerformingSearch = true;
            sf.DocumentIDs.Add(33362);
            sf.BookTypeCode = "OR";
            sf.Book = "694";
            sf.Page = "2875A";
            ((SearchFilterItem)sf).SearchType = SearchTypeEnum.IsAreaDocID;
            sf.NavigationItemType = NavigationItemTypeEnum.ItemIsPage;
            sf.NavigationDirection = NavigationDirectionEnum.Ascending;
            sf.WebPerformingSearch = true;
            // The first row of the ascending search is taken as the next page.
            List<Landmark.Domain.MainModule.Entities.SearchResult> searchResults = Main.Instance().SearchService.GetSearchResults(sf);
            if (searchResults != null && searchResults.Count > 0)
            {
                ViewBag.NextPage= searchResults[0].Page;
                ViewBag.Book = searchResults[0].Book;
            }

            // The same filter is reused with only the direction flipped, so its first row is the
            // previous page, and its book overwrites the one set above.
            sf.NavigationDirection = NavigationDirectionEnum.Descending;
            sf.WebPerformingSearch = true;
            searchResults = Main.Instance().SearchService.GetSearchResults(sf);
            if (searchResults != null && searchResults.Count > 0)
            {
                ViewBag.PrevPage = searchResults[0].Page;
                ViewBag.Book = searchResults[0].Book;
            }


            return View();
        }
    }
}
