// Part of the browser engine stand-in: Mono's DOM interfaces over an XmlDocument, with just what
// Mono's HtmlDocument, HtmlElement and HtmlElementCollection and the page's scripts call. Every
// other member throws NotSupportedException.
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	internal class Node : INode
	{
		protected readonly WebBrowser browser;
		internal readonly XmlNode node;

		internal Node(WebBrowser browser, XmlNode node)
		{
			this.browser = browser;
			this.node = node;
		}

		internal static Node Wrap(WebBrowser browser, XmlNode node)
		{
			if (node == null)
				return null;
			return node is XmlElement ? new Element(browser, node) : new Node(browser, node);
		}

		/// <summary>
		/// Builds a fresh snapshot on every read, unlike the DOM's live childNodes, so a list held
		/// across a later RemoveChild or AppendChild keeps its old members.
		/// </summary>
		public INodeList ChildNodes { get { return new NodeList(browser, node.ChildNodes); } }
		public INode FirstChild { get { return Wrap(browser, node.FirstChild); } }

		public INode RemoveChild(INode child)
		{
			node.RemoveChild(((Node)child).node);
			browser.SyncApplet(false);
			return child;
		}

		/// <summary>
		/// Moves the node here from wherever it was.
		/// </summary>
		public INode AppendChild(INode child)
		{
			node.AppendChild(((Node)child).node);
			browser.SyncApplet(false);
			return child;
		}

		public IElementCollection GetElementsByTagName(string id)
		{
			// The name is matched exactly against each descendant's local name, so "*" finds no
			// element here, unlike DOM getElementsByTagName, where "*" matches every element.
			return new NodeList(browser, node.SelectNodes(".//*[local-name()='" + id + "']"));
		}

		public INode InsertBefore(INode newChild, INode refChild) { throw WebBrowser.No; }
		public INode ReplaceChild(INode newChild, INode oldChild) { throw WebBrowser.No; }
		public void FireEvent(string eventName) { throw WebBrowser.No; }
		public void AttachEventHandler(string eventName, EventHandler handler) { throw WebBrowser.No; }
		public void DetachEventHandler(string eventName, EventHandler handler) { throw WebBrowser.No; }
		public void AttachEventHandler(string eventName, Delegate handler) { throw WebBrowser.No; }
		public void DetachEventHandler(string eventName, Delegate handler) { throw WebBrowser.No; }
		public IAttributeCollection Attributes { get { throw WebBrowser.No; } }
		public INode LastChild { get { throw WebBrowser.No; } }
		public string LocalName { get { throw WebBrowser.No; } }
		public INode Next { get { throw WebBrowser.No; } }
		public IDocument Owner { get { throw WebBrowser.No; } }
		public INode Parent { get { throw WebBrowser.No; } }
		public INode Previous { get { throw WebBrowser.No; } }
		public NodeType Type { get { throw WebBrowser.No; } }
		public string Value { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public IntPtr AccessibleObject { get { throw WebBrowser.No; } }

		/// <summary>
		/// None of these events is ever raised by this stub.
		/// </summary>
		public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter,
			MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
	}

	internal class Element : Node, IElement
	{
		internal Element(WebBrowser browser, XmlNode node) : base(browser, node) { }

		public IElementCollection All { get { return new NodeList(browser, node.SelectNodes(".//*")); } }
		public IElementCollection Children { get { return new NodeList(browser, node.SelectNodes("*")); } }
		public string TagName { get { return node.LocalName.ToUpperInvariant(); } }

		public IElement AppendChild(IElement child)
		{
			return (IElement)AppendChild((INode)child);
		}

		public void Blur() { throw WebBrowser.No; }
		public void Focus() { throw WebBrowser.No; }
		public bool HasAttribute(string name) { throw WebBrowser.No; }
		public string GetAttribute(string name) { throw WebBrowser.No; }
		public void ScrollIntoView(bool alignWithTop) { throw WebBrowser.No; }
		public void SetAttribute(string name, string value) { throw WebBrowser.No; }
		public int ClientWidth { get { throw WebBrowser.No; } }
		public int ClientHeight { get { throw WebBrowser.No; } }
		public int ScrollHeight { get { throw WebBrowser.No; } }
		public int ScrollWidth { get { throw WebBrowser.No; } }
		public int ScrollLeft { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public int ScrollTop { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public int OffsetHeight { get { throw WebBrowser.No; } }
		public int OffsetWidth { get { throw WebBrowser.No; } }
		public int OffsetLeft { get { throw WebBrowser.No; } }
		public int OffsetTop { get { throw WebBrowser.No; } }
		public IElement OffsetParent { get { throw WebBrowser.No; } }
		public string InnerText { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string InnerHTML { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string OuterText { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string OuterHTML { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string Style { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public int TabIndex { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public bool Disabled { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public Stream ContentStream { get { throw WebBrowser.No; } }
	}

	internal class Document : Node, IDocument
	{
		private readonly string url;

		internal Document(WebBrowser browser, XmlDocument xml, string url) : base(browser, xml)
		{
			this.url = url;
		}

		internal XmlNode BodyNode { get { return node.SelectSingleNode("//*[local-name()='body']"); } }
		public IElement Body { get { return (IElement)Wrap(browser, BodyNode); } }
		public IElement DocumentElement { get { return (IElement)Wrap(browser, ((XmlDocument)node).DocumentElement); } }
		public string Url { get { return url; } }

		public IAttribute CreateAttribute(string name) { throw WebBrowser.No; }
		public IElement CreateElement(string tagName) { throw WebBrowser.No; }
		public IElement GetElementById(string id) { throw WebBrowser.No; }
		public IElement GetElement(int x, int y) { throw WebBrowser.No; }
		public void Write(string text) { throw WebBrowser.No; }
		public string InvokeScript(string script) { throw WebBrowser.No; }
		public IElement Active { get { throw WebBrowser.No; } }
		public string ActiveLinkColor { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public IElementCollection Anchors { get { throw WebBrowser.No; } }
		public IElementCollection Applets { get { throw WebBrowser.No; } }
		public string Background { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string BackColor { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string Charset { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string Cookie { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public IDocumentType DocType { get { throw WebBrowser.No; } }
		public string Domain { get { throw WebBrowser.No; } }
		public string ForeColor { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public IElementCollection Forms { get { throw WebBrowser.No; } }
		public IElementCollection Images { get { throw WebBrowser.No; } }
		public IDOMImplementation Implementation { get { throw WebBrowser.No; } }
		public string LinkColor { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public IElementCollection Links { get { throw WebBrowser.No; } }
		public IStylesheetList Stylesheets { get { throw WebBrowser.No; } }
		public string Title { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public string VisitedLinkColor { get { throw WebBrowser.No; } set { throw WebBrowser.No; } }
		public IWindow Window { get { throw WebBrowser.No; } }

		public event EventHandler LoadStopped;
	}

	/// <summary>
	/// A snapshot of nodes, each wrapped as it is (elements as Element).
	/// </summary>
	internal class NodeList : ArrayList, IElementCollection
	{
		internal NodeList(WebBrowser browser, IEnumerable nodes)
		{
			foreach (XmlNode node in nodes)
				Add(Node.Wrap(browser, node));
		}

		INode INodeList.this[int index] { get { return (INode)this[index]; } set { throw WebBrowser.No; } }
		IElement IElementCollection.this[int index] { get { return (IElement)this[index]; } set { throw WebBrowser.No; } }
	}
}
