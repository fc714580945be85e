/*
 * Runs self-service web account sign-up: a GET shows an empty form, and a POST validates it,
 * creates the user and emails a link that carries the encrypted email address. The link comes back
 * to ValidateNewUserAccount, which decodes the address, marks the matching user authenticated,
 * saves it and sends a second email. Password fields that post back blank are refilled from
 * TempData written by the previous request. CaptchaImage draws an addition challenge and stores
 * its sum in Session. The model reports its own errors in nvRangeErrors, and ReportErrors copies
 * them into ModelState.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Mvc;
using LandmarkWeb.Models;
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.Serializer;
using LandmarkWeb.Content.Misc;

namespace LandmarkWeb.Controllers
{
    public class RegisterWebUserController : _FenrizaBaseController
    {
        /// <summary>
        /// Saves both password values in TempData so a later POST whose password fields come back
        /// blank can refill them; null is turned into an empty string first.
        /// </summary>
        private void LoadViewBag(string password,string passwordConfirm)
        {
            if (password == null)
                password = string.Empty;
            if (passwordConfirm == null)
                passwordConfirm = string.Empty;
            TempData["Password1"] = password;
            TempData["Password2"] = passwordConfirm;
        }
        [HttpGet]
        [OutputCache( NoStore = true, Duration = 0, VaryByParam = "None" )]	// indicate page is never to be cached for future access
        public ActionResult Index()
        {
            RegisterWebUserModel registerWebUserModel = new RegisterWebUserModel();
            Initialize(".blue");
            ViewBag.RegisterationCompletePendingAuthenticated = false;
            // TempData is seeded from the new model before its passwords are blanked, so the view
            // shows empty password inputs.
            LoadViewBag(registerWebUserModel.Password, registerWebUserModel.ConfirmPassword);
            registerWebUserModel.Password = string.Empty;
            registerWebUserModel.ConfirmPassword = string.Empty;

            return View(registerWebUserModel);
        }
        [HttpPost]
        public ActionResult Index(RegisterWebUserModel registerWebUserModel, string SignUp, string Reset)
        {
            ViewBag.RegisterationCompletePendingAuthenticated = false;
            // A blank password drops its ModelState entry and any required error, and takes the
            // value kept in TempData by the previous request.
            if (string.IsNullOrWhiteSpace(registerWebUserModel.Password))
            {
                ModelState.Remove("Password");
                registerWebUserModel.Password = TempData["Password1"].ToString();
            }
            if (string.IsNullOrWhiteSpace(registerWebUserModel.ConfirmPassword))
            {
                ModelState.Remove("ConfirmPassword");
                registerWebUserModel.ConfirmPassword = TempData["Password2"].ToString();
            }
            // The posted checkbox entry is removed so the converted boolean, not the raw posted
            // value, is what validation and the redisplayed view use.
            ModelState.Remove("WantReceiptEmail");
            registerWebUserModel.WantReceiptEmail = Misc.GetBooleanValueFromCheckBox(registerWebUserModel.WantReceiptEmail);

            // Saves the passwords again, because TempData entries that were read are dropped after
            // this request.
            LoadViewBag(registerWebUserModel.Password,registerWebUserModel.ConfirmPassword);

            // Reset and SignUp are submit-button names; only the button that was pressed posts a
            // non-null value. After a reset, the form is simply shown again.
            if (Reset != null)
                registerWebUserModel.Clear();

            if (SignUp != null)
            {
                // Runs only when ModelState is valid and the model's own range checks add no
                // errors.
                if (ValidateModelRange(registerWebUserModel))
                {
                    registerWebUserModel.CreateWebUser();
                    // CreateWebUser reports failure by adding to nvRangeErrors, so the count
                    // decides whether the email goes out.
                    if (registerWebUserModel.nvRangeErrors.Count == 0)
                    {
                        ViewBag.RegisterationCompletePendingAuthenticated = true;
                        string subject = string.Format("A new account with {0} County needs to be authenticated.", Main.Instance().GetSettingValue.GetCountyName());
                        // The id is the email encrypted by WebMonitorCrypto, taken as UTF-8 bytes
                        // and Base64-encoded; ValidateNewUserAccount undoes these steps in
                        // reverse.
                        string action = Url.Action("ValidateNewUserAccount", "RegisterWebUser") + "/?id=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(WebMonitorCrypto.EncryptPlainString(registerWebUserModel.Email)));

                        string url;
                        if (NoPortWithForce()) url = string.Format("{0}://{1}{2}", URLScheme(HttpContext.Request.Url), HttpContext.Request.Url.Host, action);
                        else url = string.Format("{0}://{1}:{2}{3}", URLScheme(HttpContext.Request.Url), HttpContext.Request.Url.Host, HttpContext.Request.Url.Port, action);

                        // The configured preference text starts the body, and the HTML link
                        // follows it; this send passes true as its last argument, while the
                        // confirmation email passes false.
                        string body = Main.Instance().GetSettingValue.GetPreference("WebAuthenticationEmailBody");
                        if (!string.IsNullOrWhiteSpace(body))
                            body += Environment.NewLine;
                        body += "Click this link to validate the account <br /> <a href='" + url + "'>Click here to validate</a> <br />";
                        body += Environment.NewLine;
                        body += "Once validated, a second email will arrive indicating your account is ready for use.";
                        string errMsg = Misc.SendEmail(string.Empty, registerWebUserModel.LastName, registerWebUserModel.FirstName, registerWebUserModel.Email, subject, body, true);
                        // An empty return means the send worked. Otherwise the message is added
                        // under an empty key, which makes it a form-level error, and the
                        // completion flag is cleared, even though the user was already created.
                        if (errMsg != string.Empty)
                        {
                            ViewBag.RegisterationCompletePendingAuthenticated = false;
                            registerWebUserModel.nvRangeErrors.Add(string.Empty, errMsg);
                        }
                    }
                    // On success, messages for the logon page travel in TempData across the
                    // redirect.
                    ReportErrors(registerWebUserModel);
                    if (registerWebUserModel.nvRangeErrors.Count == 0)
                    {
                        StringCollection list = new StringCollection();
                        list.Add("New Account Created:");
                        list.Add(string.Format("An Inactive Account was created for {0} {1}.", registerWebUserModel.FirstName, registerWebUserModel.LastName));
                        list.Add("The User Name for the Account is " + registerWebUserModel.Email);
                        list.Add("An activation email was sent.  Open the email and activate the account.");
                        TempData["logonMsg"] = list;
                        return RedirectToAction("LogOn", "Account");
                    }
                }
            }

            // Shows the form again after errors, after a reset, or when neither button was posted.
            return View(registerWebUserModel);
        }
        public ActionResult RegisterStatus()
        {
            return View();
        }
        public ActionResult ValidateNewUserAccount(string id)
        {
            // Base64-decodes the id, reads the bytes as UTF-8 and decrypts them to get the email.
            string email = WebMonitorCrypto.DecryptPlainString(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(id)));
            WebUser webUser = Main.Instance().GetWebUserByEmail(email);
            // The logon message below is set whether or not a matching user was found.
            if (webUser != null)
            {
                webUser.Authenticated = true;
                // Saves the changed flag.
                Main<WebUser>.Change(webUser);
                string subject = string.Format("Your account with {0} County has been authenticated and is ready for use.", Main.Instance().GetSettingValue.GetCountyName());
                string action = Url.Action("Logon", "Account");

                string url;
                if (NoPortWithForce()) url = string.Format("{0}://{1}{2}", URLScheme(HttpContext.Request.Url), HttpContext.Request.Url.Host, action);
                else url = string.Format("{0}://{1}:{2}{3}", URLScheme(HttpContext.Request.Url), HttpContext.Request.Url.Host, HttpContext.Request.Url.Port, action);

                string body = "Proceed to " + url;
                Misc.SendEmail(string.Empty, webUser.LastName, webUser.FirstName, webUser.Email, subject, body, false);
            }
            TempData["logonMsg"] = new StringCollection() { string.Format("Your account with {0} County has been authenticated and is ready for use.", Main.Instance().GetSettingValue.GetCountyName()) };
            return RedirectToAction("LogOn", "Account");
        }
        /// <summary>
        /// The model's range checks run only after attribute validation passes, and the result
        /// includes errors that ReportErrors adds.
        /// </summary>
        private bool ValidateModelRange(RegisterWebUserModel registerWebUserModel)
        {
            if (ModelState.IsValid)
            {
                // A missing Session value is passed on as an empty string.
                string captcha = Session["Captcha"] == null ? string.Empty : Session["Captcha"].ToString();
                registerWebUserModel.ValidateModelRange(captcha);
                ReportErrors(registerWebUserModel);
            }

            return ModelState.IsValid;
        }
        public ActionResult CaptchaImage(string prefix, bool noisy = true)
        {

            // Seeded from the clock ticks cast to int.
            var rand = new Random( ( int )DateTime.Now.Ticks );
    
            // Generate 2 random numbers
            int a = rand.Next( 10, 99 );
            // Upper bounds are exclusive, so a is 10 to 98 and b is 0 to 8; for example, a=42 and
            // b=7 give "42 + 7 = ?" and store 49.
            int b = rand.Next( 0, 9 );
            
            string captcha = string.Format("{0} + {1} = ?", a, b);

            // Store answer
            Session[ "Captcha" + prefix ] = a + b;
    
            // Image stream to return
            FileContentResult img = null;
    
            // The nested using blocks dispose the graphics, the bitmap and the stream in that
            // order; the result keeps the byte array it was given.
            using( var mem = new MemoryStream() ) {
            using( var bmp = new System.Drawing.Bitmap( 260, 60 ) ) {
            using( var gfx = System.Drawing.Graphics.FromImage( (System.Drawing.Image) bmp ) ) {
                gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gfx.FillRectangle( System.Drawing.Brushes.White, new System.Drawing.Rectangle( 0, 0, bmp.Width, bmp.Height ) );

                // Add some noise
                if( noisy ) {

                    var pen = new System.Drawing.Pen( System.Drawing.Color.Yellow );

                    int i, r, x, y;
    
                    // Draws nine circles with random colours, each r wide and high (r is 0 to 42)
                    // with its corner at (x-r, y-r).
                    for( i = 1; i < 10; i++ ) {
    
                        pen.Color = System.Drawing.Color.FromArgb( rand.Next(0, 255), rand.Next(0, 255), rand.Next(0, 255) );
    
                        r = rand.Next(0, (130/3));
                        x = rand.Next(0, 130);
                        y = rand.Next(0, 30);
    
                        gfx.DrawEllipse( pen, (x-r), (y-r), r, r );
                    }
                }

                // Print Text
                gfx.DrawString( captcha, new System.Drawing.Font("Tahoma", 30 ), System.Drawing.Brushes.Gray, 2, 3 );

                // Send Image
                bmp.Save( mem, System.Drawing.Imaging.ImageFormat.Jpeg );
                // GetBuffer hands over the stream's underlying array.
                img = this.File( mem.GetBuffer(), "image/Jpeg" ); } } }
    
            return img;
        }
        /// <summary>
        /// Adds each key and message pair from nvRangeErrors to ModelState, and returns true if
        /// there was any; the callers here ignore the return value.
        /// </summary>
        private bool ReportErrors(RegisterWebUserModel registerWebUserModel)
        {
            bool bErrors = false;
            for (int i = 0; i < registerWebUserModel.nvRangeErrors.Count; i++)
            {
                bErrors = true;
                ModelState.AddModelError(registerWebUserModel.nvRangeErrors.GetKey(i), registerWebUserModel.nvRangeErrors.Get(i));
            }
            return bErrors;
        }
    }

}
