/*
 * Checks ScriptTreeContent, which builds a node tree from SCRIPT/ITEM XML, leaves out nodes the
 * user may not see, and writes the tree back out as XML. It also keeps a current node. The link
 * texts and IDs come from that node's children, and its File page supplies HTML that can be read
 * and written back. Every test builds its input through Load.
 */
using System.IO;
using System.Xml;
using Welririx.Core.AccessControl;
using Xunit;

namespace Welririx.CRM.CallCentre.Tests
{
    public class ScriptTreeTests
    {
        /// <summary>
        /// The items are inserted without escaping, so callers must pass well-formed XML and write
        /// "&amp;amp;" themselves. The image path and the "operator" user are fixed.
        /// </summary>
        private static ScriptTreeContent Load(string items, string blankUrl = "blank.htm")
        {
            var xml = new XmlDocument();
            xml.LoadXml("<SCRIPT BlankUrl=\"" + blankUrl + "\">" + items + "</SCRIPT>");
            return new ScriptTreeContent(xml, "/Client/images/CRM/CallCentre/", new AccessUser("operator"));
        }

        [Fact]
        public void XmlRoundTripKeepsEveryNodeAndAttribute()
        {
            ScriptTreeContent content = Load(
                "<ITEM Name=\"Call Centre\" IsInitiallyExpanded=\"True\" MessageURL=\"home.htm\" UrlType=\"URL\" TreeIcon=\"phone\">" +
                "<ITEM Name=\"Water &amp; Sewer\" IsInitiallyExpanded=\"False\" LinkText=\"Water problems\" UrlType=\"File\" ProblemCode=\"WLEAK\" TreeIcon=\"drop\" AccessID=\"5001\" />" +
                "<ITEM Name=\"Roads\" IsInitiallyExpanded=\"False\" UrlType=\"URL\" /></ITEM>");

            var again = new XmlDocument();
            again.LoadXml(content.ToXmlString());
            // The output is parsed again with a declaration added, so the reloaded tree is built
            // from serialised text and not from the first document.
            again.InsertBefore(again.CreateXmlDeclaration("1.0", "utf-8", null), again.DocumentElement);
            Assert.Equal("Call Centre", new ScriptTreeContent(again, "", new AccessUser("operator")).RootNode.Name);
            XmlElement root = (XmlElement)again.DocumentElement.FirstChild;
            Assert.Equal("blank.htm", again.DocumentElement.GetAttribute("BlankUrl"));
            Assert.Equal("Call Centre", root.GetAttribute("Name"));
            Assert.Equal("home.htm", root.GetAttribute("MessageURL"));
            Assert.Equal("phone", root.GetAttribute("TreeIcon"));
            XmlElement water = (XmlElement)root.ChildNodes[0];
            // The "&amp;" in the input is read as a plain ampersand and comes back the same after
            // serialising.
            Assert.Equal("Water & Sewer", water.GetAttribute("Name"));
            Assert.Equal("Water problems", water.GetAttribute("LinkText"));
            Assert.Equal("File", water.GetAttribute("UrlType"));
            Assert.Equal("WLEAK", water.GetAttribute("ProblemCode"));
            Assert.Equal("drop", water.GetAttribute("TreeIcon"));
            Assert.Equal("5001", water.GetAttribute("AccessID"));
            Assert.Equal(2, root.ChildNodes.Count);
            // The child's ProblemCode "WLEAK" resolves to ProblemCodeKey 2.
            Assert.Equal(2, ((ScriptTreeNode)content.RootNode.Children[0]).ProblemCodeKey);
            // Roads had no MessageURL, and the serialised XML leaves the attribute out instead of
            // writing it empty.
            Assert.False(((XmlElement)root.ChildNodes[1]).HasAttribute("MessageURL"));
        }

        [Fact]
        public void NodeTheUserMayNotSeeIsLeftOut()
        {
            ScriptTreeContent content = Load(
                "<ITEM Name=\"Root\"><ITEM Name=\"Water\" AccessID=\"5001\" /><ITEM Name=\"Supervisors\" AccessID=\"5002\" />" +
                "<ITEM Name=\"Unknown right\" AccessID=\"9999\" /></ITEM>");

            // For "operator" the node with AccessID 5002 is hidden. The node with 9999 still
            // appears in the links, but its AccessID is not written back to the XML.
            Assert.False(content.UserHasAllNodeAccess);
            // With no current node set, the links come from the root's children, and Name is used
            // where there is no LinkText.
            Assert.Equal(new[] { "Water", "Unknown right" }, content.LinkNodeTextValues);
            Assert.DoesNotContain("AccessID=\"9999\"", content.ToXmlString());
        }

        [Fact]
        public void CurrentNodeGivesLinksAndTheHtmlOfAFileNode()
        {
            // A temporary file serves as the page of the File-type node.
            string page = Path.GetTempFileName();
            File.WriteAllText(page, "<p>Is the water running? Café</p>");
            ScriptTreeContent content = Load(
                "<ITEM Name=\"Root\"><ITEM Name=\"Water\" LinkText=\"Water problems\" UrlType=\"File\" MessageURL=\"" + page + "\">" +
                "<ITEM Name=\"Burst main\" /><ITEM Name=\"Low pressure\" UrlType=\"File\" MessageURL=\"" + page + ".missing\" /></ITEM><ITEM Name=\"Roads\" /></ITEM>");

            // LinkText "Water problems" is shown in place of the node's Name.
            Assert.Equal(new[] { "Water problems", "Roads" }, content.LinkNodeTextValues);
            // LinkNodeIDs follow the same order as the texts, so index 0 is Water.
            string water = content.LinkNodeIDs[0];
            content.SetCurrentNode(water);
            Assert.Equal("Water", content.CurrentNode.Name);
            Assert.Equal("<p>Is the water running? Café</p>", content.CurrentHTMLScript);
            // Setting CurrentHTMLScript writes to the MessageURL file, and the "é" survives the
            // round trip.
            content.CurrentHTMLScript = "<p>Is the water off? Café</p>";
            Assert.Equal("<p>Is the water off? Café</p>", File.ReadAllText(page));
            // Once Water is current, the links list its children.
            Assert.Equal(new[] { "Burst main", "Low pressure" }, content.LinkNodeTextValues);
            string[] children = content.LinkNodeIDs;
            content.SetCurrentNode(children[1]);
            // A File node whose page does not exist gives an empty string.
            Assert.Equal("", content.CurrentHTMLScript);
            content.SetCurrentNode(children[0]);
            // A node with no UrlType also gives an empty string.
            Assert.Equal("", content.CurrentHTMLScript);
        }
    }
}
