using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;

namespace Welririx.CRM.CallCentre
{
    /// <summary>
    /// Contains content of a loaded script tree that is read from a xml file and 
    /// can be provided with functions to manipulate nodes.
    /// </summary>
    public class ScriptTreeContent : IScriptTreeContent
    {
        public const string NODE_NAME = "SCRIPT";
        private const string NODE_ATTRIBUTE_BLANK_URL = "BlankUrl";

        // Indentation depth of the script element in the exported Xml.
        private const int m_XmlNodeDepth = 1;   
        private string[] m_LinkNodeIDs;
        private string m_ImagePath;
        private string[] m_LinkNodeTextValues;
        private string m_BlankURL;
        private string m_CurrentHTMLScript;
        private RecursiveIndexer m_ScriptIndexer;
        private ScriptTreeNode m_RootNode;
        private int m_CurrentNodeDepth;
        private ScriptTreeNode m_CurrentNode;
        private int m_DeepestNodeDepth;
        private int m_LargestLinkListNodeCount;
        private int m_NodeCount;
        private IAccessUser m_CurrentUser;

        public IAccessUser CurrentUser
        {
            get { return m_CurrentUser; }
            set { m_CurrentUser = value;}
        }

        public string[] LinkNodeIDs
        {
            get { return m_LinkNodeIDs; }
        }

        public string[] LinkNodeTextValues
        {
            get { return m_LinkNodeTextValues; }
        }

        public string ImagePath
        {
            get { return m_ImagePath; } 
        }

        public void SetCurrentNode(string ID)
        {
            // get the node
            m_CurrentNode = GetNode(ID);

            // if the node isn't null then change parameters
            if (m_CurrentNode != null)
            {
                m_CurrentNodeDepth = m_CurrentNode.NodeDepth;
                LoadScriptLinks();
                LoadHTML();

            }
        }

        public int DeepestNodeDepth
        { 
            get { return m_DeepestNodeDepth; }
        }

        public int LargestLinkListNodeCount
        { 
            get{ return m_LargestLinkListNodeCount; } 
        }

        public string BlankURL
        {
            get { return m_BlankURL; }
            set { m_BlankURL = value; }
        }

        public ScriptTreeNode CurrentNode
        { 
            get { return m_CurrentNode; }
        }

        public string CurrentHTMLScript
        {
            get { return m_CurrentHTMLScript; }
            set { StringToFile(m_CurrentNode.Url, value); m_CurrentHTMLScript = value; }
        }

        public ScriptTreeNode RootNode
        {
            get { return m_RootNode; }
        }

        public Hashtable IndexedNodeTable
        {
            get { return m_ScriptIndexer.IndexedTable; }
        }

        private MenuCommandCollection m_ContextMenu = new MenuCommandCollection();

        public MenuCommandCollection ContextMenu
        {
            get { return m_ContextMenu; }
        }

        public int NodeCount
        {
            get { return m_NodeCount; }
            set { m_NodeCount = value; }
        }

        public int CurrentNodeDepth
        {
            get { return m_CurrentNodeDepth; }
        }

        private ArrayList m_EndNodes = new ArrayList();

        public ArrayList EndNodes
        {
            get { return m_EndNodes; }
        }

        private bool m_UserHasAllNodeAccess = true;

        public bool UserHasAllNodeAccess
        {
            get { return m_UserHasAllNodeAccess; }
        }

        public ScriptTreeContent(
            XmlDocument xmlcontent, 
            string imagePath,
            IAccessUser currentUser)
            : this(xmlcontent, imagePath, new MenuCommandCollection(), currentUser)
        {
        }

        public ScriptTreeContent(
            XmlDocument xmlcontent,
            string imagePath,
            MenuCommandCollection contextMenu,
            IAccessUser currentUser)
        {
            m_CurrentUser = currentUser;
            m_ImagePath = imagePath;

            // load the blank url
            if (xmlcontent.DocumentElement.Attributes != null &&
                xmlcontent.DocumentElement.Attributes[NODE_ATTRIBUTE_BLANK_URL] != null)
                m_BlankURL = xmlcontent.DocumentElement.Attributes[NODE_ATTRIBUTE_BLANK_URL].Value;
            else
                m_BlankURL = "";

            // assign the context menu
            m_ContextMenu = contextMenu;

            m_ScriptIndexer = new RecursiveIndexer();

            // load the tree
            m_RootNode = XmlToScriptTreeNode(xmlcontent, ref m_ScriptIndexer);

            SetCurrentNode(m_RootNode.NodeId);
        }

        public static string FileToString(string FilePath)
        {
            string returnString = "";
            FileStream fs = File.OpenRead(FilePath);
            byte[] btBuf = new byte[fs.Length];

            //reads the filestream into the byte buffer
            fs.Read(btBuf, 0, (int)fs.Length);
            returnString = System.Text.Encoding.UTF8.GetString(btBuf);
            fs.Close();

            return returnString;
        }

        // saves a specified string to the specified file location
        public static void StringToFile(string FilePath, string Message)
        {
            FileStream fs = File.Create(FilePath);

            //converts the message to bytes
            byte[] btBuf = System.Text.Encoding.UTF8.GetBytes(Message);
            fs.Write(btBuf, 0, btBuf.Length);
            fs.Close();
        }

        public static string GetFullNodePath(ScriptTreeNode oNode, string Delimetre)
        {
            return GetFullNodePath(oNode, Delimetre, 0);
        }

        public static string GetFullNodePath(ScriptTreeNode oNode, string Delimetre, int MaxLength)
        {
            StringBuilder parentName = new StringBuilder();
            string RetVal;

            int trimLength = MaxLength - oNode.Name.Length - Delimetre.Length;

            foreach (ScriptTreeNode parent in oNode.Parents)
                parentName.Append(parent.Name + Delimetre);

            if (parentName.ToString().Length > trimLength && MaxLength != 0)
                RetVal = parentName.ToString().Substring(0, Math.Max(trimLength, 0)) + Delimetre;
            else
                RetVal = parentName.ToString();

            return RetVal + oNode.Name;
        }

        private ScriptTreeNode XmlToScriptTreeNode(XmlDocument xmlDocument, ref RecursiveIndexer recursiveIndexer)
        {
            // get the root xml node
            XmlNode rootXmlNode = xmlDocument.DocumentElement.ChildNodes[0];

            // create the actual root script node
            ScriptTreeNode rootTreeNode = new ScriptTreeNode(rootXmlNode, this, m_ContextMenu, null);

            // up the node counter and the depth counter
            m_NodeCount++;
            m_CurrentNodeDepth++;
            recursiveIndexer.Index(rootTreeNode.NodeId, rootTreeNode);
            EndNodes.Add(rootTreeNode);

            int rootChildrenCount = LoadScriptTreeNodes(rootTreeNode, rootXmlNode, ref m_NodeCount);

            // if there are no children then set to false.
            if (rootChildrenCount == 0) rootTreeNode.MightHaveChildren = false;

            // decrement the depth to make it accurate
            m_DeepestNodeDepth--;

            return rootTreeNode;
        }

        // load all the nodes of the script xml and create tree nodes
        private int LoadScriptTreeNodes(ScriptTreeNode rootTreeNode, XmlNode theXmlNode, ref int NodeID)
        {
            int count = 0;

            // calculate deepest & widest node counts
            if (theXmlNode.ChildNodes.Count > m_LargestLinkListNodeCount)
                m_LargestLinkListNodeCount = theXmlNode.ChildNodes.Count;

            if (m_CurrentNodeDepth > m_DeepestNodeDepth)
                m_DeepestNodeDepth = m_CurrentNodeDepth;

            // now get the child nodes of the current node...
            IAccessItem accessItem = (IAccessItem) ServerApplication.NewComponent(
                    "Welririx.Core.AccessControl.AccessItem", CurrentUser);

            for (int index = 0; index < theXmlNode.ChildNodes.Count; index++)
            {
                XmlNode curxmlNode = theXmlNode.ChildNodes[index];
                // check for access assigned to this node
                bool loadNode = true;
                if (curxmlNode.Attributes != null &&
                    curxmlNode.Attributes["AccessID"] != null &&
                    curxmlNode.Attributes["AccessID"].Value != "0")
                {
                    accessItem.AccessId = Int32.Parse(curxmlNode.Attributes["AccessID"].Value);
                    if (accessItem.AccessId > 0)
                    {
                        // check whether the current user has access to the assigned AccessId
                        // if not then don't load the node, set to false
                        if (!m_CurrentUser.HasAccess(accessItem.AccessId))
                        {
                            // see if the access item really exists
                            Result result = accessItem.Load();

                            // if we didn't find a record then there is no security on this item!
                            if (result.IsSuccess && result != Result.NoDataFound)
                            {
                                loadNode = false;
                            }
                            // remove the completely useless AccessID
                            else
                            {
                                curxmlNode.Attributes.Remove(curxmlNode.Attributes["AccessID"]);
                                loadNode = true;
                            }
                        }
                    }
                    accessItem.Clear();
                }

                // if the access is fine load the Tree Node
                if (loadNode)
                {
                    // create a tree node
                    ScriptTreeNode curTreeNode = new ScriptTreeNode(curxmlNode, this, m_ContextMenu, rootTreeNode);

                    // add the tree node to the indexer collection and the root nodes child list
                    m_ScriptIndexer.AddToTreeNodeWebCollection(rootTreeNode.Children, curTreeNode.NodeId, curTreeNode);

                    // add the parents of the root node to the current node parents
                    foreach (ScriptTreeNode parent in rootTreeNode.Parents)
                        curTreeNode.Parents.Add(parent);

                    // add the root node to the current nodes parent collection
                    curTreeNode.Parents.Add(rootTreeNode);

                    // add the current node to the end node list
                    EndNodes.Add(curTreeNode);

                    // if the root node already was an end node remove it
                    if (rootTreeNode.IsEndNode)
                    {
                        EndNodes.Remove(rootTreeNode);
                        rootTreeNode.IsEndNode = false;
                    }

                    // increment the id's for the node
                    NodeID++;
                    m_CurrentNodeDepth++;

                    // up the returning node count and call the recursive method
                    count++;

                    int childrenNodesCount = LoadScriptTreeNodes(curTreeNode, curxmlNode, ref NodeID);

                    // if there are no children then set to false.
                    if (childrenNodesCount == 0) curTreeNode.MightHaveChildren = false;
                }
                else
                    m_UserHasAllNodeAccess = false;
            }

            // decrement the node depths
            m_CurrentNodeDepth--;

            // return the count of loaded child nodes
            return count;
        }

        /// <summary>
        /// LoadHTML Method:  Loads the script of the current node from a local file when its
        /// URL type is File, and clears it when its URL type is URL.
        /// </summary>
        public void LoadHTML()
        {
            switch (m_CurrentNode.UrlType)
            {
                // load the html from a file and store it in the class.
                case ScriptURLType.File:
                    try
                    {
                        m_CurrentHTMLScript = FileToString(m_CurrentNode.Url);
                    }
                    catch
                    {
                        // a missing or unreadable page shows no script, not the previous node's
                        m_CurrentHTMLScript = "";
                    }
                    break;
                    // URL Type:  the script is navigated to, so no html is held.
                case ScriptURLType.URL:
                    m_CurrentHTMLScript = "";
                    break;
            }
        }

        private void LoadScriptLinks()
        {
            // create the two arrays of script links
            m_LinkNodeTextValues = new string[m_CurrentNode.Children.Count];
            m_LinkNodeIDs = new string[m_CurrentNode.Children.Count];

            // iterate through the children nodes and create each script link.
            for (int i = 0; i < m_CurrentNode.Children.Count; i++)
            {
                string textValue = "";

                // load the textvalue from linktext if the link text isn't blank else load it 
                // from the DisplayText property.
                if (((ScriptTreeNode)m_CurrentNode.Children[i]).LinkText != "")
                    textValue = ((ScriptTreeNode)m_CurrentNode.Children[i]).LinkText;
                else
                    textValue = m_CurrentNode.Children[i].DisplayText;

                // add the textvalue to the textvalues array 
                m_LinkNodeTextValues[i] = textValue;
                m_LinkNodeIDs[i] = m_CurrentNode.Children[i].NodeId;
            }
        }


        private string LoadNodeXml(ScriptTreeNode rootNode)
        {
            StringBuilder sb = new StringBuilder();

            // open the tag
            sb.Append(rootNode.ToXmlOpeningTag() + "\r\n");

            // iterate the children calling the recursive method
            foreach (ScriptTreeNode curNode in rootNode.Children)
                sb.Append(LoadNodeXml(curNode));

            // close the root tag
            sb.Append(rootNode.ToXmlClosingTag() + "\r\n");

            return sb.ToString();
        }

        /// <summary>
        /// Gets a node based off the scriptTree Node ID
        /// </summary>
        public ScriptTreeNode GetNode(string TreeNodeID)
        {
            return (ScriptTreeNode)m_ScriptIndexer[TreeNodeID];
        }

        public void Save(string FileName)
        {
            // create an xml document
            XmlDocument xmlDoc = new XmlDocument();

            //Load Xml
            xmlDoc.LoadXml(ToXmlString());
            xmlDoc.Save(FileName);
        }

        public string ToXmlString()
        {
            return ToXmlOpeningTag() + ToXmlClosingTag();
        }

        public string ToXmlOpeningTag()
        {
            StringBuilder retSB = new StringBuilder();
            for (int i = 0; i < m_XmlNodeDepth; i++) retSB.Append("\t");
            retSB.Append('<' + NODE_NAME + ' ' + NODE_ATTRIBUTE_BLANK_URL + '=' + '"' + System.Security.SecurityElement.Escape(m_BlankURL) + '"' + ">\r\n");
            retSB.Append(LoadNodeXml(m_RootNode) + "\r\n");
            return retSB.ToString();
        }

        public string ToXmlClosingTag()
        {
            StringBuilder retSB = new StringBuilder();
            for (int i = 0; i < m_XmlNodeDepth; i++) retSB.Append("\t");
            retSB.Append("</" + NODE_NAME + ">");
            return retSB.ToString();
        }

        public void IndexNode(ScriptTreeNode theNode)
        {
            m_ScriptIndexer.Index(theNode.NodeId, theNode);
        }

        public void ChangeNodeId(ScriptTreeNode oNode, string newId)
        {
            m_ScriptIndexer.ChangeKey(oNode.NodeId, newId);
            oNode.NodeId = newId;
        }
    }
}
