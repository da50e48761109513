/*
 * Page class with only an empty constructor, adding nothing to its base page.
 */
namespace Welririx.CRM.CallCentre
{
    using Welririx.UI.Web;
    using Welririx.Core;
    using Welririx.CRM;
    using Welririx.UI.Web.Controls;
    using System.Web.UI.WebControls;
    using System.Web.UI;


    public class FileSystemBrowser : UI.Web.Controls.Page
    {
        public FileSystemBrowser()
        {
        }

    }
}
