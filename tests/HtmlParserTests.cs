/*
 * Tests the HtmlDocument parser by building trees from fixed markup and checking names, parents,
 * attributes and inner text. They also check how unmatched start and end tags are resolved and how
 * element lookups return results in document order. Asynchronous loading from a URL is tested
 * against LocalServer, with a helper that blocks until the callback fires. A final test covers
 * SplitWithQuotes.
 */
using System;
using System.Linq;
using System.Threading;
using Quadezo.Library;
using Xunit;

namespace Tests
{
    public class HtmlParserTests
    {
        /// <summary>
        /// The page mixes in a doctype, a script whose code contains &lt; and a quoted &lt;p&gt;, a
        /// comment and a self-closing br. The asserts below expect none of the first three to turn
        /// into elements.
        /// </summary>
        const string Page = "<!DOCTYPE html>\n<html><head><title>The title</title><script>if (a < b) { x = '<p>'; }</script></head>" +
            "<body><!-- a note --><div class=\"nav\" id=\"top\"><a class=\"nav\" href=\"Page.html?a=b\">Home</a>" +
            "<a href=\"href.html\">Two <b>bold</b></a><br/></div><p>Last</p></body></html>";

        [Fact]
        public void ParsesTheTreeWithAttributesAndText()
        {
            var doc = new HtmlDocument(Page);
            var html = doc.DocumentElement;
            // Element names come back in upper case, whatever case the source uses.
            Assert.Equal("HTML", html.ElementName);
            Assert.Null(html.Parent);
            Assert.Equal(new[] { "HEAD", "BODY" }, html.Children.Select(c => c.ElementName));

            var head = html.Children[0];
            // The script and its embedded <p> do not show up as children of HEAD, and the comment
            // is not a child of BODY.
            Assert.Equal(new[] { "TITLE" }, head.Children.Select(c => c.ElementName));

            var body = html.Children[1];
            Assert.Same(html, body.Parent);
            Assert.Equal(new[] { "DIV", "P" }, body.Children.Select(c => c.ElementName));
            var div = body.Children[0];
            Assert.Equal(new[] { "A", "A", "BR" }, div.Children.Select(c => c.ElementName));
            // The br written as <br/> is flagged IsSingleLine.
            Assert.True(div.Children[2].IsSingleLine);
            Assert.True(div.Children[1].IsDecendantOf(html));
            Assert.Equal("Two bold", div.Children[1].InnerText);
            // Text from separate elements is joined by single spaces, and the script code and the
            // comment text are left out.
            Assert.Equal("The title Home Two bold Last", html.InnerText);

            var link = div.Children[0];
            // StartTag.Text holds only the attribute part after the tag name, without the angle
            // brackets.
            Assert.Equal("class=\"nav\" href=\"Page.html?a=b\"", link.StartTag.Text);
            // Attribute keys are stored in upper case in source order. The lookups below show that
            // they match whatever the case of the key given.
            Assert.Equal(new[] { "CLASS", "HREF" }, link.Attributes.Keys);
            Assert.Equal("nav", link.Attributes["class"].Value);
            Assert.Equal("Page.html?a=b", link.Attributes["HREF"].Value);
            Assert.Equal("href.html", div.Children[1].Attributes["href"].Value);
            // Asking for an attribute the tag lacks gives an entry with an empty Value.
            Assert.Equal("", link.Attributes["title"].Value);
        }

        [Fact]
        public void AMismatchedEndTagClosesTheTagsLeftOpenAndAStrayOneNothing()
        {
            // Here b and i are never closed, </table> matches no open tag, and the last </div> has
            // nothing left to close.
            var doc = new HtmlDocument("<div><p><b>bold<i>both</p></table><span>after</span></div></div>");
            var div = doc.DocumentElement;
            Assert.Equal(new[] { "P", "SPAN" }, div.Children.Select(c => c.ElementName));
            var p = div.Children[0];
            Assert.NotNull(p.StopTag);
            // B was closed implicitly, so it has no StopTag, while P got its own.
            Assert.Null(p.Children[0].StopTag);
            Assert.Equal("I", p.Children[0].Children[1].ElementName);
        }

        [Fact]
        public void LooksUpEachElementOnceInDocumentOrder()
        {
            var doc = new HtmlDocument(Page);
            Assert.Equal("The title", doc.Title.InnerText);
            Assert.Equal("HEAD", doc.Head.ElementName);
            Assert.Equal("BODY", doc.Body.ElementName);
            // Links lists the anchors in document order.
            Assert.Equal(new[] { "Page.html?a=b", "href.html" }, doc.Links.Select(a => a.Attributes["href"].Value));
            Assert.Equal(doc.Links, doc.FindElements("a"));
            // Name lookups match whatever the case of the name given, so "A" and "a" find the same
            // elements.
            Assert.Same(doc.Links[0], doc.FindFirstElement("A"));
            Assert.Same(doc.Links[1], doc.FindLastElement("a"));
            // The predicate receives upper-case names. "H" therefore matches HTML and HEAD, in
            // document order, but not the lower-case source text.
            Assert.Equal(new[] { "HTML", "HEAD" }, doc.FindElements(name => name.StartsWith("H")).Select(e => e.ElementName));
            // When no element matches, FindFirstElement gives null.
            Assert.Null(doc.FindFirstElement("table"));

            var nested = new HtmlDocument("<div id=\"outer\"><div id=\"inner\"></div></div>");
            // The inner div is last in document order even though the outer one closes after it.
            Assert.Equal("inner", nested.FindLastElement("div").Attributes["id"].Value);
        }

        [Fact]
        public void LoadsAPageFromAUrlAndGivesNullWhenTheDownloadFails()
        {
            using (var server = new LocalServer(200, "<html><head><title>Served</title></head></html>"))
                Assert.Equal("Served", Load(server.Url).Title.InnerText);
            // Nothing listens on a free port, so the download fails and the callback receives
            // null.
            Assert.Null(Load(LocalServer.FreeUrl()));
        }

        /// <summary>
        /// Load reports through a callback, so this helper waits up to 10 seconds on the event. It
        /// asserts that the callback fired before returning the document it received.
        /// </summary>
        static HtmlDocument Load(string url)
        {
            HtmlDocument loaded = null;
            var done = new ManualResetEventSlim();
            HtmlDocument.Load(url, doc => { loaded = doc; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            return loaded;
        }

        [Fact]
        public void SplitWithQuotesKeepsSeparatorsInsideQuotesAndDropsTheQuotes()
        {
            // Quotes keep the space in "b c" and the comma in "d,e" and are then dropped. The
            // double space yields an empty item between them.
            Assert.Equal(new[] { "a", "b c", "", "d,e" }, "a \"b c\"  \"d,e\"".SplitWithQuotes(' '));
            // Each of the given separators splits on its own.
            Assert.Equal(new[] { "x", "y", "z" }, "x,y;z".SplitWithQuotes(',', ';'));
        }
    }
}
