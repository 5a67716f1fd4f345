// Stands in for Spire.Doc (e-iceblue's word-processor document library). A template is a plain text file: each line
// is a paragraph, {{Name}} marks the bookmark Name, and a line "@Name=Value" is the custom document property Name.
// SaveToFile writes the filled paragraphs as the simple file the Spire.Pdf stand-in loads and prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Spire.Doc.Documents;
using Spire.Doc.Fields;

namespace Spire.Doc
{
    public class Document : IDisposable
    {
        private readonly List<Paragraph> _paragraphs = new List<Paragraph>();

        /// <summary>
        /// Reads a plain text file, one paragraph per line, where Spire.Doc opens a Word document.
        /// </summary>
        public Document(string fileName)
        {
            Bookmarks = new BookmarkCollection();
            CustomDocumentProperties = new CustomDocumentProperties();
            foreach (string line in File.ReadAllLines(fileName))
            {
                Match property = Regex.Match(line, @"^@(\w+)=(.*)$");
                if (property.Success)
                {
                    CustomDocumentProperties.Add(property.Groups[1].Value, property.Groups[2].Value.Trim());
                    continue;
                }
                Paragraph paragraph = new Paragraph();
                int start = 0;
                foreach (Match bookmark in Regex.Matches(line, @"\{\{(\w+)\}\}"))
                {
                    paragraph.ChildObjects.Add(new TextRange(line.Substring(start, bookmark.Index - start)));
                    BookmarkStart bookmarkStart = new BookmarkStart(paragraph, bookmark.Groups[1].Value);
                    paragraph.ChildObjects.Add(bookmarkStart);
                    Bookmarks.Add(new Bookmark(bookmarkStart));
                    start = bookmark.Index + bookmark.Length;
                }
                paragraph.ChildObjects.Add(new TextRange(line.Substring(start)));
                _paragraphs.Add(paragraph);
            }
        }

        public BookmarkCollection Bookmarks { get; private set; }

        public CustomDocumentProperties CustomDocumentProperties { get; private set; }

        /// <summary>
        /// One line per paragraph; pictures are written inline as {{image:width:height:base64 png}}.
        /// </summary>
        public void SaveToFile(string fileName, ToPdfParameterList paramList)
        {
            // paramList is ignored and the output is plain text lines, not the PDF that Spire.Doc
            // writes when given a ToPdfParameterList.
            File.WriteAllLines(fileName, _paragraphs.Select(p => string.Concat(p.ChildObjects.Select(o => o.Save()))));
        }

        public void Close()
        {
            _paragraphs.Clear();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public abstract class DocumentObject
    {
        internal abstract string Save();
    }

    public class DocumentObjectCollection
    {
        private readonly List<DocumentObject> _items = new List<DocumentObject>();

        public int IndexOf(DocumentObject entity)
        {
            return _items.IndexOf(entity);
        }

        public void Insert(int index, DocumentObject entity)
        {
            _items.Insert(index, entity);
        }

        internal void Add(DocumentObject entity)
        {
            _items.Add(entity);
        }

        internal void Remove(DocumentObject entity)
        {
            _items.Remove(entity);
        }

        internal IEnumerable<T> Select<T>(Func<DocumentObject, T> selector)
        {
            return _items.Select(selector);
        }
    }

    public class Bookmark
    {
        internal Bookmark(BookmarkStart bookmarkStart)
        {
            BookmarkStart = bookmarkStart;
        }

        public BookmarkStart BookmarkStart { get; private set; }
    }

    public class BookmarkCollection
    {
        private readonly List<Bookmark> _bookmarks = new List<Bookmark>();

        public Bookmark FindByName(string name)
        {
            return _bookmarks.FirstOrDefault(b => b.BookmarkStart.Name == name);
        }

        /// <summary>
        /// Removes the bookmark mark only; what was put in its place stays.
        /// </summary>
        public void Remove(Bookmark bookmark)
        {
            bookmark.BookmarkStart.OwnerParagraph.ChildObjects.Remove(bookmark.BookmarkStart);
            _bookmarks.Remove(bookmark);
        }

        internal void Add(Bookmark bookmark)
        {
            _bookmarks.Add(bookmark);
        }
    }

    public class CustomDocumentProperties
    {
        private readonly Dictionary<string, DocumentProperty> _properties = new Dictionary<string, DocumentProperty>();

        public DocumentProperty this[string name]
        {
            get
            {
                DocumentProperty property;
                return _properties.TryGetValue(name, out property) ? property : null;
            }
        }

        internal void Add(string name, string value)
        {
            _properties[name] = new DocumentProperty(value);
        }
    }

    public class DocumentProperty
    {
        private readonly string _value;

        internal DocumentProperty(string value)
        {
            _value = value;
        }

        public int ToInt()
        {
            return int.Parse(_value);
        }
    }

    public class ToPdfParameterList
    {
        public bool IsEmbeddedAllFonts { get; set; }
    }
}

namespace Spire.Doc.Documents
{
    public class Paragraph
    {
        private readonly DocumentObjectCollection _childObjects = new DocumentObjectCollection();

        public DocumentObjectCollection ChildObjects
        {
            get { return _childObjects; }
        }
    }

    public class BookmarkStart : DocumentObject
    {
        internal BookmarkStart(Paragraph ownerParagraph, string name)
        {
            OwnerParagraph = ownerParagraph;
            Name = name;
        }

        internal string Name { get; private set; }

        public Paragraph OwnerParagraph { get; private set; }

        internal override string Save()
        {
            return "";
        }
    }

    public class BookmarksNavigator
    {
        private readonly Document _document;
        private Bookmark _current;

        public BookmarksNavigator(Document document)
        {
            _document = document;
        }

        public void MoveToBookmark(string bookmarkName)
        {
            _current = _document.Bookmarks.FindByName(bookmarkName);
        }

        /// <summary>
        /// Template bookmarks are empty, so the text goes straight after the bookmark mark. The
        /// plain-text template has no formatting to keep.
        /// </summary>
        public void ReplaceBookmarkContent(string text, bool saveFormatting)
        {
            DocumentObjectCollection objects = _current.BookmarkStart.OwnerParagraph.ChildObjects;
            // Nothing already in the bookmark is removed, unlike Spire.Doc, which replaces the
            // bookmark's content; calling this twice on one bookmark keeps both texts, the later
            // one first, since each goes in right after the mark.
            objects.Insert(objects.IndexOf(_current.BookmarkStart) + 1, new TextRange(text));
        }
    }
}

namespace Spire.Doc.Fields
{
    public class TextRange : DocumentObject
    {
        private readonly string _text;

        internal TextRange(string text)
        {
            _text = text;
        }

        internal override string Save()
        {
            return _text.Replace("\r", " ").Replace("\n", " ");
        }
    }

    public class DocPicture : DocumentObject
    {
        private System.Drawing.Image _image;

        /// <summary>
        /// The owner document is ignored in this stub.
        /// </summary>
        public DocPicture(Document document)
        {
        }

        public float Width { get; set; }

        public float Height { get; set; }

        public void LoadImage(System.Drawing.Image image)
        {
            _image = image;
            Width = image.Width;
            Height = image.Height;
        }

        internal override string Save()
        {
            using (MemoryStream png = new MemoryStream())
            {
                _image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{{{image:{0}:{1}:{2}}}}}", Width, Height, Convert.ToBase64String(png.ToArray()));
            }
        }
    }
}
