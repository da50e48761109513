/*
 * Drives a modal file browser. The InitView overloads save an optional start folder, base URL and
 * browse type in applet state, then open the Admin FileSystemBrowser page. InitialLoad fills the
 * tree root with the files of that folder, or of the Scripts folder under the server application
 * path when none is set. GetChildNodes expands folder nodes, whose IDs end in a backslash, by
 * queuing add-node commands. OnSelect closes the popup with the chosen file node's ID.
 */
namespace Welririx.CRM.CallCentre
{
    using System;
    using Welririx;
    using Welririx.UI.Web;
    using Welririx.Core;
    using Welririx.CRM;
    using Welririx.UI.Web.Controls;
    using System.IO;
    using System.Web.UI.WebControls;
    using System.Web.UI;

    /// <summary>
    /// This is applet for the file system browser.
    /// </summary>
    public class FileSystemBrowserApplet : ChildVisualApplet
    {
        /// <summary>
        /// State keys shared by the InitView overloads, InitialLoad, GetChildNodes and cleanup;
        /// values saved before the popup opens are read back when the page loads.
        /// </summary>
        private const string STATE_VARIABLE_PATH = "InitialPath";
        private const string STATE_VARIABLE_URL = "InitialUrl";
        private const string STATE_VARIABLE_BROWSE_TYPE = "BrowseType";


        public override Result InitView()
        {
            Result res = Result.Success;
            string sPopupTitle = "Browse";
            res = OpenModalWindow(PageUrl, 500, 636, sPopupTitle);
            return res;
        }

        /// <summary>
        /// Saves all three settings before opening, because InitialLoad on the popup page reads
        /// them only from state.
        /// </summary>
        public Result InitView(string sPopupTitle, string browseType, string initialPath, string initialUrl)
        {
            Result res = Result.Success;
            SaveStateValue(STATE_VARIABLE_BROWSE_TYPE, browseType);
            SaveStateValue(STATE_VARIABLE_PATH, initialPath);
            SaveStateValue(STATE_VARIABLE_URL, initialUrl);
            res = OpenModalWindow(PageUrl, 500, 636, sPopupTitle);

            return res;
        }

        /// <summary>
        /// Sets only the start folder; the browse type is not written here.
        /// </summary>
        public Result InitView(string initialPath)
        {
            Result res = Result.Success;
            string sPopupTitle = "Browse";
            SaveStateValue(STATE_VARIABLE_PATH, initialPath);
            res = OpenModalWindow(PageUrl, 500, 636, sPopupTitle);

            return res;
        }

        public override Result InitViewDelegate(string appletid, string moniker, string method, params object[] args)
        {
            return base.InitViewDelegate(appletid, moniker, method, args);
        }

        protected override string PageUrl
        {
            get
            {
                return base.PagePath + @"/Admin/FileSystemBrowser.aspx";
            }
        }

        protected override Result InitialLoad()
        {
            Tree tree = (Tree)FindControl("tree");
            // The root ID has no trailing backslash, so GetChildNodes never expands it.
            tree.RootNode.ID = "Root";
            tree.RootNode.IconUrl = "none";
            string[] files;

            // A blank or whitespace path falls back to the Scripts folder. Directory.GetFiles
            // lists only files, not subfolders, and throws if the folder does not exist.
            if (!string.IsNullOrWhiteSpace(GetStateValue<string>(STATE_VARIABLE_PATH)))
            {
                files = Directory.GetFiles((string)GetStateValue(STATE_VARIABLE_PATH));
            }
            else
            {
                files = Directory.GetFiles(GetWWWRootPath());
            }

            for (int j = 0; j < files.Length; j++)
            {

                string file = files[j];
                // Each full path is tested against a fixed list of suffixes and skipped on a
                // match; for example, a file named web.config ends with config and is left out.
                if (!file.EndsWith("_private") && !file.EndsWith("_vti_cnf") && !file.EndsWith("_vti_log")
                    && !file.EndsWith("_vti_pvt") && !file.EndsWith("_vti_script") && !file.EndsWith("_vti_txt")
                    && !file.EndsWith("aspnet_client") && !file.EndsWith("config") && !file.EndsWith("Dashboard")
                    && !file.EndsWith("DataMinerService") && !file.EndsWith("DynamicPortal8") && !file.EndsWith("Welririx8Services")
                    && !file.EndsWith("WelririxReports") && !file.EndsWith("MappingServices") && !file.EndsWith("NextGen"))
                {
                    string browseType = GetStateValue(STATE_VARIABLE_BROWSE_TYPE) != null ? (string)GetStateValue(STATE_VARIABLE_BROWSE_TYPE) : "";
                    string fileNameWithExtension = "";
                    string fileValueToBeSend = "";

                    // A non-empty browse type turns each node into a URL for the file; otherwise
                    // the node keeps the disk path.
                    if (browseType != "")
                    {
                        System.Web.UI.Page p = (System.Web.UI.Page)this.Page;
                        // Base URL from the current request's host and application path, used only
                        // in the fallback mapping below.
                        String call_url = "http://" + p.Request.Url.Host + p.Request.ApplicationPath.ToString();

                        if (!string.IsNullOrWhiteSpace(GetStateValue<string>(STATE_VARIABLE_URL)) && !string.IsNullOrWhiteSpace(GetStateValue<string>(STATE_VARIABLE_PATH)))
                        {
                            // Swaps the start folder prefix for the stored URL. With path D:\S and
                            // URL /web/S, the file D:\S\a.js becomes /web/S\a.js, then /web/S/a.js
                            // after the slash replace below.
                            fileNameWithExtension = file.Replace(GetStateValue<string>(STATE_VARIABLE_PATH), GetStateValue<string>(STATE_VARIABLE_URL));
                        }
                        else
                        {
                            // Without both values, only files under the Scripts folder are mapped
                            // to the web URL; other paths pass through apart from the slash
                            // change.
                            fileNameWithExtension = file.Replace(ServerApplication.Path + "CRM\\CallCentreApplet\\Scripts", call_url + "/CRM/CallCentreApplet/Scripts");
                        }

                        fileNameWithExtension = fileNameWithExtension.Replace("\\", "/");
                        fileValueToBeSend = fileNameWithExtension;

                    }
                    else
                    {
                        // Node text is the bare name without extension while the ID keeps the full
                        // path, so OnSelect returns the full disk path.
                        fileNameWithExtension = GetFileNameFromFilePath(file, false);
                        fileValueToBeSend = file;
                    }

                    TreeNodeWeb newFile = new TreeNodeWeb(fileValueToBeSend, fileNameWithExtension);
                    newFile.IconUrl = "none";
                    newFile.MightHaveChildren = false;
                    tree.RootNode.Children.Add(newFile);

                }
            }
            return Result.Success;
        }

        public Result GetChildNodes()
        {
            TreeSelectionState state = (TreeSelectionState)GetControlValue("tree");
            string nodeid = state.ActionNodeId;
            // only folders inside the folder the browser opened on are listed
            string root = Path.GetFullPath((!string.IsNullOrWhiteSpace(GetStateValue<string>(STATE_VARIABLE_PATH)) ? GetStateValue<string>(STATE_VARIABLE_PATH) : GetWWWRootPath()).Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // The start folder is normalised and given exactly one trailing separator. So D:\S and
            // D:\S\ both yield D:\S\, and a sibling such as D:\S2\ fails the prefix test. The
            // ordinal comparison is case-sensitive. Only IDs ending in a backslash, the folder
            // marker, are expanded.
            if (nodeid.EndsWith("\\") && Path.GetFullPath(nodeid.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(root, StringComparison.Ordinal))
            {
                string[] dirs = Directory.GetDirectories(nodeid);

                
                
                for (int j = 0; j < dirs.Length; j++)
                {

                    string dir = dirs[j];
                    // The trailing backslash marks the node as a folder, so GetChildNodes can
                    // expand it and OnSelect ignores it.
                    TreeNodeWeb newDir = new TreeNodeWeb(dir + "\\", dir);
                    Page.AddCommand(new CmdAddTreeNode("tree", nodeid, newDir, true));
                }

                string[] files = Directory.GetFiles(nodeid);

                for (int j = 0; j < files.Length; j++)
                {

                    string file = files[j];
                    // Unlike InitialLoad, both the ID and the text are the full path.
                    TreeNodeWeb newFile = new TreeNodeWeb(file, file);
                    newFile.IconUrl = "none";
                    newFile.MightHaveChildren = false;
                    Page.AddCommand(new CmdAddTreeNode("tree", nodeid, newFile, true));
                }

                // An empty folder gets an explicit no-more-nodes command, so the tree is told the
                // node has no children.
                if (dirs.Length == 0 && files.Length == 0)
                    Page.AddCommand(new CmdNoMoreTreeNodes("tree", nodeid));
            }
            return Result.Success;
        }

        public Result OnSelect()
        {
            TreeSelectionState state = (TreeSelectionState)GetControlValue("tree");
            string nodeid = state.ActionNodeId;

            // Folder IDs end in a backslash; selecting one leaves the popup open and returns
            // Success.
            if (!(nodeid.EndsWith("\\")))
                return CloseModalView(true, nodeid);

            return Result.Success;
        }

        private string GetWWWRootPath()
        {
            // Plain concatenation, so ServerApplication.Path must end with a separator for this to
            // form a valid folder path.
            return ServerApplication.Path + "CRM\\CallCentreApplet\\Scripts";
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue(STATE_VARIABLE_PATH);
            ClearStateValue(STATE_VARIABLE_BROWSE_TYPE);
        }

        private string GetFileNameFromFilePath(string filePath,bool extensionRequired)
        {
            // For D:\S\a.b.js, i points past the last backslash, giving a.b.js, and dropping the
            // extension leaves a.b. With no separator, LastIndexOfAny gives -1, so i is 0 and the
            // whole string is kept. A name without a dot is returned unchanged.
            int i = filePath.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            string fileNameFromPath = filePath.Substring(i, filePath.Length - (i));
            if (!extensionRequired)
            {
                int j = fileNameFromPath.LastIndexOf('.');
                if (j >= 0)
                    fileNameFromPath = fileNameFromPath.Substring(0, j);
            }
            
            return fileNameFromPath;
        }

        private static char m_TreeNodePagePrefix = '#';
        private static char m_TreeNodeFamilyPrefix = '$';
        private static char m_TreeNodeSeparator = '|';

        private static string m_sPageUrl = @"/AddPagePopup.aspx";
    }


}
