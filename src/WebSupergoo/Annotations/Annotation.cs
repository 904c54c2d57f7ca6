using System;
using System.Globalization;
using System.IO;

using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11.Objects;

namespace WebSupergoo.Annotations
{
    public class Annotation
    {
        public readonly InteractiveForm Form;

        /// <summary>
        /// Initializes a new annotation in the current page. The annotation is not visible until you set BorderWidth and/or Rect.
        /// </summary>
        /// <param name="form">An InteractiveForm instance.</param>
        protected Annotation(InteractiveForm form)
        {
            if (form.Doc.Page == 0)
                throw new ArgumentException("No page available.");

            Form = form;
            int annot = form.Doc.AddObject("<</Type /Annot /F 4>>");
            AnnotationElement = new AnnotationElement(form.Doc.ObjectSoup[annot]);

            AddToPage();
        }

        /// <summary>
        /// Uses an existing IndirectObject to construct a new annotation instance.
        /// </summary>
        /// <param name="id">The ID of the annotation.</param>
        /// <param name="form">An InteractiveForm instance.</param>
        /// <param name="addToPage">Whether to add the annotation to a page or not. Use this when you know the annotation is already on the page and are simply recreating the Annotation class to interact with its AnnotationElement.</param>
        internal Annotation(int id, InteractiveForm form, bool addToPage)
        {
            Form = form;
            AnnotationElement = new AnnotationElement(form.Doc.ObjectSoup[id]);
            if (addToPage)
                AddToPage();
        }

        /// <summary>
        /// Gets or sets a value indicating the thickness of the border, in points. A value of 0 specifies no border. If this is not specified, the annotation has no border.
        /// </summary>
        public double BorderWidth
        {
            set
            {
                BorderStyleElement.EntryW = value;
            }
        }

        /// <summary>
        /// Gets or sets a validated style for the border.
        /// Values include:
        /// <para>S: solid rectangle surrounding the annotation (Default).</para>
        /// <para>D: dashed rectangle surrounding the annotation. The dash pattern may be specified by the D entry in border style dictionary.</para>
        /// <para>B: simulated embossed rectangle that appears to be raised above the surface of the page.</para>
        /// <para>I: simulated engraved rectangle that appears to be recessed below the surface of the page.</para>
        /// <para>U: single line along the bottom of the annotation rectangle.</para>
        /// </summary>
        public string BorderStyle
        {
            set
            {
                BorderStyleElement.EntryS = string.IsNullOrEmpty(value) ? null : value[0].ToString();
            }
        }

        /// <summary>
        /// Gets or sets a dash array defining a pattern of dashes and gaps that is used in drawing a dashed border (border style S). See: Tables 8.20 in the PDF 32000-1:2008 specification.
        /// </summary>
        public string BorderDash
        {
            set
            {
                BorderStyleElement.EntryD = new ArrayElement<Element>(Atom.FromString(value), AnnotationElement.Host);
            }
        }

        /// <summary>
        /// Gets the BorderStyleElement describing the width and dash pattern for lines drawn by line-drawing annotations and for borders drawn around link annotations.
        /// </summary>
        public BorderStyleElement BorderStyleElement
        {
            get
            {
                CircleAnnotationElement annot = new CircleAnnotationElement(AnnotationElement.Object);

                if (annot.EntryBS == null)
                    annot.EntryBS = new BorderStyleElement(AnnotationElement);

                return annot.EntryBS;
            }
        }

        /// <summary>
        /// Gets or sets the annotation's visible area on the page.
        /// </summary>
        public ABCpdf11.XRect Rect
        {
            get
            {
                return new ABCpdf11.XRect(AnnotationElement.EntryRect.Atom.ToString());
            }

            set
            {
                AnnotationElement.EntryRect = new RectangleElement(ArrayAtom.FromXRect(value), AnnotationElement.Host);
            }
        }

        public string Color
        {
            set
            {
                AnnotationElement.EntryC = Array.ConvertAll(value.Split(' '), s => double.Parse(s, NumberFormatInfo.InvariantInfo) / 255);
            }
        }

        protected EmbeddedFileStreamElement EmbedFileStream(FileInfo info)
        {
            string filename = info.FullName;

            StreamObject stream = new StreamObject(Form.Doc.ObjectSoup, filename);
            if (stream.Length > 64)
                stream.CompressFlate();
            EmbeddedFileStreamElement embedded = new EmbeddedFileStreamElement(stream);
            embedded.EntryType = "EmbeddedFile";
            embedded.EntrySubtype = GetContentType(filename);
            embedded.EntryParams = new EmbeddedFileParameterElement(embedded);
            embedded.EntryParams.EntrySize = (int)info.Length;
            embedded.EntryParams.EntryModDate = StringAtom.DateToString(info.LastWriteTimeUtc);
            embedded.EntryParams.EntryCreationDate = StringAtom.DateToString(info.CreationTimeUtc);

            return embedded;
        }

        protected static string GetContentType(string fileName)
        {
            return GetContentType(fileName, fileName.Length);
        }

        protected static string GetContentType(string fileName, int end)
        {
            if (end < 4) return null;
            int st = end - 4;

            if (string.Compare(fileName, st, ".pdf", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                return "application/pdf";
            if (string.Compare(fileName, st, ".swf", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                return "application/x-shockwave-flash";
            if (string.Compare(fileName, st, ".wmv", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                return "video/x-ms-wmv";
            if (string.Compare(fileName, st, ".mpg", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                return "video/mpeg";
            if (string.Compare(fileName, st, ".avi", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                return "video/avi";
            if (string.Compare(fileName, st, ".mp4", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                return "video/mp4";
            return null;
        }

        /// <summary>
        /// Update the annotation's appearance stream so it can be rendered into page images. This is done automatically in Doc.GetInfo and Doc.Render but it's necessary to call it manually in other cases, such as when you've used Doc.Flatten().
        /// </summary>
        public void UpdateAppearance()
        {
            if (AnnotationElement.Object is ABCpdf11.Objects.Annotation annObj)
            {
                annObj.UpdateAppearance();
            }
        }

        /// <summary>
        /// Add annotation to the new document's page. This is called by default when the annotation is created.
        /// </summary>
        public void AddToPage()
        {
            if (AnnotationElement.EntryP == null)
            {
                if (Form.Doc.Page == 0) {
                    throw new ArgumentException("No page available");
                }
  
                PageObjectElement pagObj = new PageObjectElement(Form.Doc.ObjectSoup[Form.Doc.Page]);
                AnnotationElement.EntryP = pagObj;
                if (pagObj.EntryAnnots == null)
                    pagObj.EntryAnnots = new ArrayElement<AnnotationElement>(AnnotationElement);
                pagObj.EntryAnnots.Add(AnnotationElement);
            }
        }

        public AnnotationElement AnnotationElement { get; protected set; }
    }
}
