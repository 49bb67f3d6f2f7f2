/*
 * Serves the site's MVC pages and handles sign-in, sign-up with a picture upload, and username
 * availability checks against the customs table. Sign-in checks the posted credentials against
 * stored password hashes and, on a match, sets a forms cookie that is not persistent. Actions
 * marked Authorize require that cookie. Add hashes the password and saves the new customer through
 * the injected Interface1, while checkuser opens its own short-lived context.
 */
using aaaa.Models;
using System;
using System.Linq;
using System.Drawing.Imaging;
using System.Web; 
using System.Web.Mvc;
using System.Web.Security;
using Ninject;
namespace aaaa.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Ninject supplies this through the constructor, binding Interface1 to Class1, and Add
        /// saves through it rather than through db.
        /// </summary>
        Interface1 inter;
        private Database1Entities3 db = new Database1Entities3();

        public HomeController(Interface1 user)
        {
            inter = user;
        }

        public ViewResult Index()
        {
            return View();
        }

        public ViewResult Login()
        {
            return View();
        }

        public ViewResult signup()
        {
            return View();
        }

        public ViewResult last()
        {
            return View();
        }

        public ViewResult unsuccessful()
        {
            return View();
        }

        public ActionResult loogin()
        {
            string name = Request["username"];
            string pass = Request["password"];

            // Only username and password are projected, and every row is enumerated and compared
            // here. The first row whose username equals the supplied name exactly (case-sensitive)
            // and whose stored hash verifies against the supplied password signs the user in. No
            // match redirects to index.
            var query = from m in db.customs
                        select new { m.username, m.password };
            foreach (var n in query)
            {
                if (n.username.Equals(name) && System.Web.Helpers.Crypto.VerifyHashedPassword(n.password, pass))
                {
                    FormsAuthentication.SetAuthCookie(name, false);
                    return RedirectToAction("options");
                }
            }
            return RedirectToAction("index");
        }

        [Authorize]
        public ViewResult options()
        {
            return View();
        }
        [Authorize]
        public ViewResult high_class()
        {
            return View();
        }
        [Authorize]
        public ViewResult medium_class()
        {
            return View();
        }
        public ViewResult info()
        {
            return View();
        }
        [Authorize]
        public ViewResult id()
        {
            return View();
        }

        public ActionResult Add(custom s)
        {
            HttpPostedFileBase file = Request.Files[0];
            // GetFileName drops any directory part the client sent, so only the bare name is
            // joined to the Images folder.
            string t = System.IO.Path.GetFileName(file.FileName);
            if (!IsImageFileName(t))
            {
                return RedirectToAction("unsuccessful");
            }
            // A 32-hex-digit GUID prefix keeps uploads with the same name apart, e.g. cat.png
            // becomes <32 hex digits>_cat.png.
            t = Guid.NewGuid().ToString("N") + "_" + t;
            file.SaveAs(Server.MapPath("~/Images/" + t));
            s.picture = t;
            // Only the hash is stored, and loogin later checks it with VerifyHashedPassword.
            s.password = System.Web.Helpers.Crypto.HashPassword(s.password);

            inter.save(s);
            return RedirectToAction("Index");

        }
        public JsonResult checkuser()
        {
            using (Database1Entities3 c1 = new Database1Entities3())
            {
                try
                {
                    string Name = Request["username"];
                    // First throws InvalidOperationException when no username matches, so true
                    // means the name is taken and false means it is free.
                    var k = c1.customs.First(x => x.username.Equals(Name));
                    return Json(true, JsonRequestBehavior.AllowGet);
                    
                }
                catch (InvalidOperationException)
                {
                    return Json(false, JsonRequestBehavior.AllowGet);

                }
            }
        }

        [Authorize]
        public ViewResult low_class()
        {
            return View();
        }

        private static bool IsImageFileName(string fileName)
        {
            string ext = System.IO.Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }
            // Decoder extensions are semicolon-separated patterns such as *.JPG;*.JPEG, so .jpg
            // becomes *.jpg and is compared case-insensitively.
            string pattern = "*" + ext;
            return ImageCodecInfo.GetImageDecoders().Any(c => c.FilenameExtension != null &&
                c.FilenameExtension.Split(';').Any(e => e.Equals(pattern, StringComparison.OrdinalIgnoreCase)));
        }

        public ActionResult delete(int id = 0)
        {
            // Looks the customer up by key and shows it, and an id with no matching row returns
            // 404.
            custom custom = db.customs.Find(id);
            if (custom == null)
            {
                return HttpNotFound();
            }
            return View(custom);
        }

    }
}
