/*
 * Keeps a per-user cart of microfilm requests (doc type, book, page, comments) across requests and
 * emails it to the user and the clerk's address. The cart lives in TempData under cMicrofilmModel.
 * The GET Index rebuilds or restores the model, stores it back and renders it. The POST Index
 * copies the saved rows onto the posted model, handles the add or submit button, and always
 * redirects back to the GET. RemoveFromFilmCart edits the same TempData model. Both the POST and
 * RemoveFromFilmCart expect a GET to have stored the model first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System.Text;

namespace LandmarkWeb.Controllers
{
    public class MicrofilmController : _FenrizaBaseController
    {
        /// <summary>
        /// TempData key for the cart model. Every action that reads it writes it back, because
        /// TempData drops a value once it has been read.
        /// </summary>
        const string cMicrofilmModel = "MicrofilmModel";

        /// <summary>
        /// Copies each key/message pair of nvRangeErrors into ModelState in order. Clearing first
        /// leaves only the model's own errors for the view to show.
        /// </summary>
        private void ReportErrors(MicrofilmModel microfilmModel)
        {
            ModelState.Clear();
            for (int i = 0; i < microfilmModel.nvRangeErrors.Count; i++)
            {
                ModelState.AddModelError(microfilmModel.nvRangeErrors.GetKey(i), microfilmModel.nvRangeErrors.Get(i));
            }
        }

        /// <summary>
        /// NoStore with zero duration keeps browsers and proxies from caching the page, so going
        /// back reloads the current cart.
        /// </summary>
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult Index()
        {
            MicrofilmModel microfilmModel = null;

            if (!CheckForValidActiveWebUser()) { return GoLogon(); }

            Initialize(".blue");

            // A model is present here after an add, a failed submit or a removal. Reading it marks
            // it for deletion, which is why it is stored again further down.
            if (TempData[MicrofilmController.cMicrofilmModel] != null)
            {
                microfilmModel = (MicrofilmModel)TempData[MicrofilmController.cMicrofilmModel];
            }
            // Covers the first visit and the visit after a successful submit, which sets the
            // TempData entry to null. The confirmation field starts equal to the user's email.
            if (microfilmModel == null)
            {
                microfilmModel = new MicrofilmModel();
                microfilmModel.EmailUser = webUser.Email;
                microfilmModel.EmailUserConfirm = microfilmModel.EmailUser; 
            }

            // The clerk-email setting is checked only when no errors were carried over, so its
            // message is not added to an existing list. The empty key makes it a model-level
            // error.
            if (microfilmModel.nvRangeErrors.Count == 0)
            {
                if (Main.Instance().GetSettingValue.WebMicrofilmClerksEmail == string.Empty)
                {
                    microfilmModel.nvRangeErrors.Add(string.Empty, "Error: Setting WebMicrofilmClerksEmail.");
                }
            }

            // The flag comes from a successful submit. The message is shown once and then cleared.
            if (TempData["WebMicrofilmEmailSentMsg"] != null)
            {
                ViewBag.WebMicrofilmEmailSentMsg = Main.Instance().GetSettingValue.WebMicrofilmEmailSentMsg;
                TempData["WebMicrofilmEmailSentMsg"] = null;
            }

            // DocTypeItems is static on MicrofilmModel. It is filled on the first request and
            // shared by all users after that, so later changes to MvcApplication.BookTypes do not
            // show until the app restarts.
            if (MicrofilmModel.DocTypeItems == null)
            {
                List<SelectListItem> select = LoadBookTypes();
                MicrofilmModel.DocTypeItems = select;
            }

            AlwaysHaveOneRow(microfilmModel);
            TempData[MicrofilmController.cMicrofilmModel] = microfilmModel;
            ReportErrors(microfilmModel);

            return View(microfilmModel);
        }

        /// <summary>
        /// Puts "--Select--" first, then one item per book type sorted by trimmed description.
        /// Blank descriptions are skipped. The value and text are the untrimmed description, and
        /// duplicates are kept.
        /// </summary>
        private static List<SelectListItem> LoadBookTypes()
        {
            List<SelectListItem> select = new List<SelectListItem>();
            SelectListItem selectListItem = new SelectListItem { Value = "--Select--", Text = "--Select--" };
            select.Add(selectListItem);
            foreach (Landmark.Domain.MainModule.Entities.BookType item in MvcApplication.BookTypes.OrderBy(x => x.Description.NullSafeTrim()).ToList())
            {
                if (item.Description.NullSafeTrim() != string.Empty)
                {
                    selectListItem = new SelectListItem { Value = item.Description, Text = item.Description };
                    select.Add(selectListItem);
                }
            }


            return select;
        }

        public void AlwaysHaveOneRow(MicrofilmModel tMicrofilmModel)
        {
            if (tMicrofilmModel.tMicrofilmProperties.Count == 0)
            {
                MicrofilmProperties microfilmProperties = new MicrofilmProperties(0, string.Empty, string.Empty, string.Empty, string.Empty, "Please add microfilm requests.");
                tMicrofilmModel.tMicrofilmProperties.Add(microfilmProperties);
            }
            else if (tMicrofilmModel.tMicrofilmProperties.Count > 1)
            {
                int LineNumber = 0;
                List<IMicrofilmProperties> MicrofilmProperties = new List<IMicrofilmProperties>();
                foreach (IMicrofilmProperties tIMicrofilmProperties in tMicrofilmModel.tMicrofilmProperties)
                {
                    if (tIMicrofilmProperties.comments != "Please add microfilm requests.")
                    {
                        tIMicrofilmProperties.lineNumber = ++LineNumber;
                        MicrofilmProperties.Add(tIMicrofilmProperties);
                    }
                }
                tMicrofilmModel.tMicrofilmProperties = MicrofilmProperties;
            }
        }


        [HttpPost]
        public ActionResult Index(MicrofilmModel tMicrofilmModel)
        {
            if (!CheckForValidActiveWebUser()) { return GoLogon(); }

            // The button name is compared case-insensitively with "add" and "submit". Any other
            // value makes no change and just redirects.
            string ButtonClicked = GetNameOfButtonClicked();

            // The rows come only from the stored model, and they replace whatever rows were bound
            // from the form.
            MicrofilmModel savedMicrofilmModel = (MicrofilmModel)TempData[MicrofilmController.cMicrofilmModel];
            tMicrofilmModel.tMicrofilmProperties = savedMicrofilmModel.tMicrofilmProperties;

            if (ButtonClicked.ToLower() == "add")
            {
                tMicrofilmModel.VerifyAdd();
                if (tMicrofilmModel.nvRangeErrors.Count == 0)
                {
                    // With two rows already stored, the new row gets line number 3 and an id of
                    // its own; AlwaysHaveOneRow below removes the placeholder and renumbers.
                    MicrofilmProperties microfilmProperties = new MicrofilmProperties(tMicrofilmModel.tMicrofilmProperties.Count + 1, Guid.NewGuid().ToString("N"), tMicrofilmModel.docType, tMicrofilmModel.book, tMicrofilmModel.page, tMicrofilmModel.comments);
                    tMicrofilmModel.tMicrofilmProperties.Add(microfilmProperties);
                    tMicrofilmModel.Reset();
                    AlwaysHaveOneRow(tMicrofilmModel);
                    TempData[MicrofilmController.cMicrofilmModel] = tMicrofilmModel;
                }
            }

            // After a successful send, the cart is emptied and the TempData model is nulled, so
            // the next GET starts a fresh model and shows the sent message.
            if (ButtonClicked.ToLower() == "submit")
            {
                tMicrofilmModel.VerifySubmit();
                if (tMicrofilmModel.nvRangeErrors.Count == 0)
                {
                    SubmitRequest(tMicrofilmModel);
                    tMicrofilmModel.tMicrofilmProperties.Clear();
                    TempData[MicrofilmController.cMicrofilmModel] = null;
                    TempData["WebMicrofilmEmailSentMsg"] = Main.Instance().GetSettingValue.WebMicrofilmEmailSentMsg;
                }
            }

            if (tMicrofilmModel.nvRangeErrors.Count > 0)
            {
                //We put on temp data because of the 'Bad data RedirectToAction' that is pattern.
                TempData[MicrofilmController.cMicrofilmModel] = tMicrofilmModel;
            }

            // Every outcome redirects to the GET. Errors reach the view through the model saved in
            // TempData, which ReportErrors turns into ModelState entries.
            return RedirectToAction("index");
        }

        /// <summary>
        /// Builds a text summary of the cart and sends it with SendEmail. It goes to the address
        /// the user entered and to the configured clerk address, joined with a comma.
        /// </summary>
        private void SubmitRequest(MicrofilmModel tMicrofilmModel)
        {
            WebUser masterAccount = GetMasterAccount(webUser.Id);
            string format = string.Format("Your request for microfilm has been sent.  ");
            string fromName = webUser.FirstName;
            string fromLastName = webUser.LastName;
            string toEmailAddress = tMicrofilmModel.EmailUser;
            StringBuilder sbSubject = new StringBuilder();
            sbSubject.AppendLine(string.Format("This email confirms a microfilm request made to {0}.", Main.Instance().GetSettingValue.GetCountyName()));
            sbSubject.AppendLine("");
            // The emails are compared case-insensitively. A sub-user a@x acting for master b@x
            // gets "made by a@x for account b@x". When the user is the master, only the master
            // email is named.
            if (!(string.Equals(webUser.Email, masterAccount.Email, StringComparison.InvariantCultureIgnoreCase)))
            {
                sbSubject.AppendLine(string.Format("The request was made by {0} for account {1}.", webUser.Email, masterAccount.Email));
            }
            else
            {
                sbSubject.AppendLine(string.Format("The request by master account {0}.", masterAccount.Email));
            }
            sbSubject.AppendLine("");
            sbSubject.AppendLine("The following films where requested:");
            foreach (IMicrofilmProperties item in tMicrofilmModel.tMicrofilmProperties)
            {
                // Each row becomes a line such as "1 DocType: Deed, Book: 12, Page:7". Its
                // comments follow on their own line when not empty, then a blank line.
                sbSubject.AppendLine(string.Format("{0} DocType: {1}, Book: {2}, Page:{3}", item.lineNumber, item.docType, item.book, item.page));
                if (item.comments != string.Empty) { sbSubject.AppendLine(item.comments); }
                sbSubject.AppendLine("");
            }

            toEmailAddress += "," + Main.Instance().GetSettingValue.WebMicrofilmClerksEmail;
            LandmarkWeb.Content.Misc.Misc.SendEmail(format, fromName, fromLastName, toEmailAddress, "Microfilm Request", sbSubject.ToString(), false);
        }

        /// <summary>
        /// Removes every row with the given id and renumbers the remaining rows from 1. An unknown
        /// id only renumbers. It always returns true and stores the model back for the next
        /// request.
        /// </summary>
        [HttpPost]
        public bool RemoveFromFilmCart(string MicrofilmPropertiesId)
        {
            int LineNumber = 0;
            MicrofilmModel microfilmModel = (MicrofilmModel)TempData[MicrofilmController.cMicrofilmModel];
            List<IMicrofilmProperties> MicrofilmProperties = new List<IMicrofilmProperties>();
            foreach (IMicrofilmProperties tIMicrofilmProperties in microfilmModel.tMicrofilmProperties)
            {
                if (tIMicrofilmProperties.MicrofilmPropertiesId != MicrofilmPropertiesId)
                {
                    tIMicrofilmProperties.lineNumber = ++LineNumber;
                    MicrofilmProperties.Add(tIMicrofilmProperties);
                }
            }
            microfilmModel.tMicrofilmProperties = MicrofilmProperties;

            TempData[MicrofilmController.cMicrofilmModel] = microfilmModel;
            return true;
        }

        /// <summary>
        /// Fills the entry fields with fixed values and appends five rows with ids "1" to "5" and
        /// books "11" to "15".
        /// </summary>
        public void TestData(MicrofilmModel tMicrofilmModel)
        {
            tMicrofilmModel.docType = "Deed";
            tMicrofilmModel.book = "book";
            tMicrofilmModel.page = "7";
            tMicrofilmModel.comments = "my comments";
            for (int i = 1; i < 6; i++)
            {
                MicrofilmProperties microfilmProperties = new MicrofilmProperties(i, i.ToString(), "aff", (i + 10).ToString(), "page", "comment " + i.ToString());
                tMicrofilmModel.tMicrofilmProperties.Add(microfilmProperties);
            }
        }

    }
}
