/*
 * Parses HTML text into a tree of elements without a validating grammar. HtmlDocument.Prepare
 * scans the text character by character into tag and text strings, skipping comments, declarations
 * and script blocks, and wraps each string in a Tag. CreateElementsFromTags then walks those tags
 * once, keeping a stack of open start tags and a current element, and links HtmlElements as
 * parents and children. Each Tag points back to the element it opened or closed, so FindElements
 * can search the flat tag list instead of the tree. Load fetches a page asynchronously and hands
 * the parsed document, or null, to a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;


namespace Quadezo.Library
{
    /// <summary>
    /// One token of the scanned text: a start tag, an end tag or a run of free text, chosen by its
    /// first characters. For example, '&lt;img src="#"/&gt;' gives TagName IMG, Text 'src="#"' and
    /// IsStandAlone true; '&lt;/div&gt;' gives TagName DIV and Text 'div'; 'Hello' gives a FreeText
    /// token with no name.
    /// </summary>
    public class Tag
    {
        public string Text { get; private set; }
        public string TagName { get; private set; }
        public TagTypeCode TagType { get; private set; }
        public bool IsStandAlone { get; set; } // a tag that takes no end element, such as <br/> or <img src="#"/>

        /// <summary>
        /// Set by the HtmlElement constructor for start and text tokens and by AddEndTag for end
        /// tokens; an end tag that closes nothing keeps null.
        /// </summary>
        public HtmlElement Element { get; set; }


        public Tag(string text)
        {
            if (text.StartsWith("<")) // html tag
            {
                // Trim strips every leading and trailing '<', '>' and '/', so both '</p>' and
                // '<br/>' reduce to the bare inner text.
                var tag = text.Trim('<', '>', '/');

                // Is an end tag
                if (text.StartsWith("</"))
                {
                    this.TagType = TagTypeCode.StopElement;
                    this.TagName = tag.ToUpper();
                    this.Text = tag;
                    return;
                }
                else
                {
                    // Is also a self closing tag. it closes itself when it opens <img /> so there is no start and end
                    // such as <br/> or <img src="#"/>
                    if (text.EndsWith("/>"))
                        this.IsStandAlone = true;

                    // find this tag's name
                    var i = tag.IndexOfAny(new char[] { ' ', '\r', '\t', '\n' }) > -1 ? tag.IndexOfAny(new char[] { ' ', '\r', '\t', '\n' }) : tag.Length;
                    // The name runs up to the first space, tab or line break, or is the whole tag
                    // when there is none; it is upper-cased so later lookups compare without
                    // regard to case.
                    var name = tag.Substring(0, i);
                    this.TagName = name.ToUpper();
                    this.TagType = TagTypeCode.StartElement;
                    // Only the leading name goes; the rest is the tag's attributes.
                    this.Text = tag.Substring(name.Length).Trim();
                }
            }
            else // a free text
            {
                this.TagName = null;
                this.TagType = TagTypeCode.FreeText;
                this.Text = text;
                IsStandAlone = true;
            }
        }

    }//* End Tag*/

    public class HtmlAttribute
    {
        public string Name { get; private set; }
        public string Value { get; private set; }
        public HtmlAttribute(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }//* End HtmlAttribute*/

    /// <summary>
    /// Attribute map keyed by upper-cased name. The indexer upper-cases on both read and write;
    /// reading a missing name returns a fresh attribute with an empty value that is not stored, so
    /// a lookup such as Attributes["href"].Value does not throw. The inherited Add and base indexer
    /// skip this upper-casing, so callers of those pass keys already upper-cased.
    /// </summary>
    public class HtmlAttributeCollection : Dictionary<string, HtmlAttribute>
    {
        public new HtmlAttribute this[string name]
        {
            get
            {
                if (this.ContainsKey(name.ToUpper()))
                    return base[name.ToUpper()];
                return new HtmlAttribute(name.ToUpper(), "");
            }
            set
            {
                if (this.ContainsKey(name.ToUpper()))
                    base[name.ToUpper()] = value;
                else
                    this.Add(name.ToUpper(), value);
            }
        }

    }//* End HtmlAttributeCollection*/

    public class HtmlElement
    {
        public Tag StartTag { get; private set; }
        public Tag StopTag { get; private set; }
        public List<HtmlElement> Children { get; private set; }
        public HtmlElement Parent { get; private set; }
        public string ElementName { get; private set; }
        public HtmlAttributeCollection Attributes { get; private set; }
        public bool IsSingleLine { get; set; } // single line tags have no end tags, such as <br>, <img src="#">

        public HtmlDocument Document { get; set; }

        /// <summary>
        /// Text tokens become '#TEXT' elements with null Children and Attributes, so only named
        /// elements can hold children. For a start tag the attribute text is parsed right away.
        /// </summary>
        public HtmlElement(Tag start_tag)
        {
            this.StartTag = start_tag; this.StartTag.Element = this;
            if (start_tag.TagType != TagTypeCode.FreeText)
            {
                // create a new Element
                this.ElementName = start_tag.TagName;
                this.Children = new List<HtmlElement>();
                this.Attributes = new HtmlAttributeCollection();
                // initilize element attributes
                InitilizeAttributes(start_tag);
            }
            else
                this.ElementName = "#TEXT";
            this.IsSingleLine = start_tag.IsStandAlone;
        }

        /// <summary>
        /// Walks the Parent chain recursively; false for the root and for the element itself.
        /// </summary>
        public bool IsDecendantOf(HtmlElement element)
        {
            if (this.Parent == null) return false;
            if (this.Parent == element) return true;
            return Parent.IsDecendantOf(element);
        }

        /// <summary>
        /// Splits the start tag's attribute text on spaces, keeping quoted spaces. For 'href="a b"
        /// class=x' the pieces are 'href=a b' and 'class=x', giving HREF = 'a b' and CLASS = 'x'.
        /// Pieces without '=' (such as 'disabled'), pieces starting with '=', and pieces with
        /// nothing after it are skipped.
        /// </summary>
        private void InitilizeAttributes(Tag start_tag)
        {
            if (!string.IsNullOrEmpty(start_tag.Text))
            {
                var attrs = start_tag.Text.SplitWithQuotes(' ');
                foreach (var attr in attrs)
                {
                    var i = attr.IndexOf('=');
                    if (i > 0)
                    {
                        var name = attr.Substring(0, i).ToUpper();
                        // The name is upper-cased as the collection's key; the value is the text
                        // after the '=', as written, its quotes already dropped by SplitWithQuotes.
                        var value = attr.Substring(i + 1);

                        if (!string.IsNullOrEmpty(value))
                            this.Attributes.Add(name, new HtmlAttribute(name, value));
                    }
                }
            }
        }

        /// <summary>
        /// Only end tokens are stored; the token is linked back so it also points at this element.
        /// </summary>
        public void AddEndTag(Tag tag)
        {
            if (tag.TagType == TagTypeCode.StopElement)
            {
                this.StopTag = tag;
                this.StopTag.Element = this;
            }
        }

        /// <summary>
        /// The tree builder passes only named elements as the parent; a '#TEXT' element has no
        /// Children list.
        /// </summary>
        public void AddChildElement(HtmlElement element)
        {
            element.Parent = this;
            this.Children.Add(element);
        }

        /// <summary>
        /// Joins the text of all descendant text nodes in document order, with one space after each
        /// child, then trims. For &lt;p&gt;Hi&lt;b&gt;there&lt;/b&gt;&lt;/p&gt; the result is 'Hi
        /// there'; a child with no text, such as &lt;br/&gt;, still adds a space, so
        /// &lt;p&gt;a&lt;br/&gt;b&lt;/p&gt; gives 'a  b' with two spaces.
        /// </summary>
        public string InnerText
        {
            get
            {
                StringBuilder text = new StringBuilder();

                if (this.ElementName == "#TEXT")
                    text.Append(this.StartTag.Text + " ");
                else
                {
                    foreach (var child in this.Children)
                    {
                        if (child.ElementName == "#TEXT")
                            text.Append(child.StartTag.Text + " ");
                        else
                            text.Append(child.InnerText + " ");
                    }
                }

                return text.ToString().Trim();
            }
        }

        /// <summary>
        /// Concatenates the stored token texts without brackets: a start tag's attribute text (or a
        /// text node's own text), the inner text, and the end tag's bare name when one was matched.
        /// </summary>
        public override string ToString()
        {
            return this.StartTag.Text + InnerText + (StopTag != null ? StopTag.Text : "");
        }
    }//* End HtmlElement*/

    public class HtmlDocument
    {
        public HtmlElement DocumentElement { get; private set; }
        /// <summary>
        /// Every token in source order; built once by Prepare and read both by the tree builder and
        /// by FindElements.
        /// </summary>
        internal List<Tag> internal_tags;

        /// <summary>
        /// Returns at once; the page is downloaded in the background and load_handler runs when the
        /// download completes. A failed download makes e.Result throw, and the handler gets null.
        /// The handler call sits inside the same try, so an exception thrown by load_handler itself
        /// is also caught and the handler is called a second time with null. A malformed url throws
        /// from the Uri constructor before any download starts.
        /// </summary>
        public static void Load(string url_string, Action<HtmlDocument> load_handler)
        {
            var web = new WebClient();
            // Event handler for completed functions
            web.DownloadStringCompleted += (sender, e) =>
            {
                try
                {
                    var doc = new HtmlDocument(e.Result);
                    load_handler(doc);
                }
                catch { load_handler(null); }
            };

            // download data asynchronously
            web.DownloadStringAsync(new Uri(url_string));
        }

        public HtmlDocument(string text)
        {
            // Prepare must fill internal_tags first, since the tree builder reads the field rather
            // than taking a parameter.
            this.internal_tags = this.Prepare(text);
            this.DocumentElement = CreateElementsFromTags();
        }

        /// <summary>
        /// Builds the tree in one pass. stack holds the start tags of open elements, innermost on
        /// top, and current is the innermost open element. The result is whichever element is
        /// current after the last token. That is the root when every opened element was closed,
        /// because closing the root leaves it current. It is a deeper element when some stay open,
        /// and null when there is no start tag. Start tags met after the root closes become its
        /// children.
        /// </summary>
        private HtmlElement CreateElementsFromTags()
        {
            Stack<Tag> stack = new Stack<Tag>();
            HtmlElement current = null;

            foreach (var tag in this.internal_tags)
            {
                switch (tag.TagType)
                {
                    case TagTypeCode.StartElement:
                        {
                            // The first start tag becomes the root. Text before it has no parent
                            // and is passed over.
                            if (current == null)
                            {
                                current = new HtmlElement(tag);
                                current.Document = this;
                                stack.Push(tag);
                            }
                            else
                            {
                                var element = new HtmlElement(tag);
                                element.Document = this;
                                current.AddChildElement(element);
                                // Self-closing elements are added without opening them. A tag such
                                // as <br> written without a slash is opened like any other and
                                // takes the following siblings as children until an enclosing end
                                // tag unwinds it.
                                if (!element.IsSingleLine)
                                {
                                    current = element;
                                    stack.Push(tag);
                                }
                            }
                        }
                        break;
                    case TagTypeCode.StopElement:
                        {
                            // An end tag with no open start tag of its name closes nothing.
                            if (!stack.Any(open => open.TagName.ToLower().Trim() == tag.TagName.ToLower().Trim()))
                                break;
                            // Unwinds until the matching start tag. With open HTML, BODY, P, BR
                            // and the token </body>, BR is popped and does not match, so P is
                            // popped and current moves from BR to P. P does not match, so BODY is
                            // popped and current moves to BODY. BODY matches, takes the end tag,
                            // and current moves to HTML. The skipped P and BR keep no StopTag. The
                            // Any check above makes sure a match is reached before the stack
                            // empties.
                            Tag start_tag = stack.Pop();
                            Action close_element = null;
                            close_element = () =>
                                {
                                    if (start_tag.TagName.ToLower().Trim() == tag.TagName.ToLower().Trim())
                                    {
                                        current.AddEndTag(tag);
                                        if (current.Parent != null)
                                            current = current.Parent;
                                    }
                                    else
                                    {
                                        start_tag = stack.Pop();
                                        if (current.Parent != null)
                                            current = current.Parent;
                                        close_element();
                                    }
                                };
                            close_element();
                        }
                        break;
                    case TagTypeCode.FreeText:
                        {
                            // Text becomes a child of the innermost open element, or of the root
                            // once all elements are closed.
                            var element = new HtmlElement(tag);
                            element.Document = this;
                            if (current != null)
                                current.AddChildElement(element);
                        }
                        break;
                }
            }

            return current;
        }

        /// <summary>
        /// Splits the raw text into tag and text strings, while dropping comments, the doctype
        /// and other declarations, and the contents of script blocks.
        /// </summary>
        private List<Tag> Prepare(string text)
        {
            // queue collects characters since the last '<' or '>', and tags gathers the finished
            // token strings. in_script and in_comment suppress tokens until their closing markers
            // are seen.
            var queue = new Queue<char>();
            var tags = new Queue<string>();
            var in_script = false;
            var in_comment = false;

            foreach(var c in text)
            {
                switch (c)
                {
                    case '<':
                        // A '<' ends any pending text, which is kept as a text token unless it
                        // falls in a script or comment.
                        if (queue.Count > 0)
                        {
                            var str = new string(queue.ToArray());
                            if (!string.IsNullOrEmpty(str.Trim()))
                            {
                                // A comment whose body holds '<' reaches this flush while still
                                // open, so the comment state is set from the pending text.
                                if (str.ToLower().StartsWith("<!--"))
                                    in_comment = true;

                                if (!in_script && !in_comment && !str.ToLower().StartsWith("/script>"))
                                    tags.Enqueue(str.Trim());
                            }
                            queue.Clear();
                        }

                        // Inside a script the '<' is not queued, so a closing '</script>' arrives
                        // at the next '>' as '/script>', the form tested below.
                        if (in_script)
                            continue;

                        queue.Enqueue(c);
                        break;
                    case '>':
                        queue.Enqueue(c);

                        var string_tag = new string(queue.ToArray());

                        if (!string.IsNullOrEmpty(string_tag.Trim()))
                        {
                            var trimmed_tag = string_tag.Trim();
                            // close script
                            if (in_script && trimmed_tag.ToLower().StartsWith("/script>"))
                            {
                                in_script = false;
                                queue.Clear();
                                continue;
                            }
                            // close comment
                            else if (in_comment && string_tag.ToLower().EndsWith("-->"))
                            {
                                in_comment = false;
                                queue.Clear();
                                continue;
                            }
                            // open script
                            else if (trimmed_tag.ToLower().StartsWith("<script"))
                                in_script = true;
                            // open comment, unless it closes in the same tag
                            else if (trimmed_tag.ToLower().StartsWith("<!--"))
                                in_comment = !trimmed_tag.EndsWith("-->");
                            // tag not in comment or script, nor a declaration
                            else if (!in_script && !in_comment && !trimmed_tag.StartsWith("<!") && !string.IsNullOrEmpty(string_tag.Trim()))
                                tags.Enqueue(trimmed_tag);
                        }
                        queue.Clear();

                        break;
                    default:
                        {
                            queue.Enqueue(c);
                        }
                        break;
                }
            }

            // Characters after the last '>' with no '<' following remain in queue and do not
            // become a token.
            return tags.Select(a => new Tag(a)).ToList();
        }

        public HtmlElement FindFirstElement(string element_name)
        {
            return FindElements(element_name).FirstOrDefault();
        }


        public HtmlElement FindLastElement(string element_name)
        {
            return FindElements(element_name).LastOrDefault();
        }


        /// <summary>
        /// The name is upper-cased to match the stored TagName, so the search ignores case. Results
        /// are in source order, which FindFirstElement and FindLastElement rely on.
        /// </summary>
        public List<HtmlElement> FindElements(string element_name)
        {
            return FindElements(name => name == element_name.ToUpper());
        }

        /// <summary>
        /// condition receives the upper-cased tag name.
        /// </summary>
        public List<HtmlElement> FindElements(Func<string, bool> condition)
        {
            // Only start tags count: an end tag points at the element it closed, which its start
            // tag gives already.
            return (from tag in internal_tags
                    where tag.TagType == TagTypeCode.StartElement && condition(tag.TagName)
                    select tag.Element).ToList();
        }

        public List<HtmlElement> Links
        {
            get
            {
                return FindElements("a");
            }
        }

        /// <summary>
        /// Null when the text has no body start tag; Head and Title behave the same way.
        /// </summary>
        public HtmlElement Body
        {
            get { return this.FindFirstElement("body"); }
        }

        public HtmlElement Head
        {
            get { return this.FindFirstElement("head"); }
        }

        public HtmlElement Title
        {
            get { return this.FindFirstElement("title"); }
        }

    }//* End HtmlDocument*/
}
