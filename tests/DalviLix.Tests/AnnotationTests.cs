/*
 * Builds annotations and form fields on a one-page ABCpdf document and checks the PDF text of the
 * objects they write. Each test adds annotations through its InteractiveForm. It then reads
 * objects back by ID from the object soup as strings and matches dictionary entries. The pdf
 * overloads and reference let a test follow an entry from one object to another, such as an
 * appearance stream, a parent field or a 3D stream.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using WebSupergoo.ABCpdf11;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.Annotations;
using Xunit;

namespace DalviLix.Tests
{
    public class AnnotationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from its own document.
        /// </summary>
        private readonly Doc doc = new Doc();
        private readonly InteractiveForm form;

        public AnnotationTests()
        {
            // Annotations need a current page, because a Doc without one makes the annotation
            // constructors throw, as the first test checks.
            doc.Page = doc.AddPage();
            form = new InteractiveForm(doc);
        }

        private string pdf(int id)
        {
            return doc.ObjectSoup[id].ToString();
        }

        private string pdf(Annotation annotation)
        {
            return pdf(annotation.AnnotationElement.Object.ID);
        }

        // the id that the entry /key refers to
        private static int reference(string pdf, string key)
        {
            // If the entry is missing, the group value is empty and int.Parse throws a
            // FormatException, which fails the test.
            return int.Parse(Regex.Match(pdf, "/" + key + @" (\d+) 0 R").Groups[1].Value);
        }

        // a caller's annotation that embeds a file
        private class FileAttachmentAnnotation : Annotation
        {
            public readonly EmbeddedFileStreamElement File;

            public FileAttachmentAnnotation(InteractiveForm form, FileInfo info) : base(form)
            {
                // The subtype is set before embedding, and the element EmbedFileStream returns is
                // kept so a test can read the embedded stream.
                AnnotationElement.EntrySubtype = "FileAttachment";
                File = EmbedFileStream(info);
            }

            public static string ContentType(string fileName)
            {
                return GetContentType(fileName);
            }
        }

        [Fact]
        public void MarkupAnnotationsAreOnThePage()
        {
            // Colors are given as 0–255 components and written scaled to 0–1, so "255 0 0" becomes
            // /C [1 0 0] and "0 0 255" becomes /IC [0 0 1].
            CircleAnnotation circle = new CircleAnnotation(form, "10 20 110 120", "255 0 0", "0 0 255");
            circle.BorderWidth = 2;
            circle.BorderStyle = "Dashed";
            circle.BorderDash = "[3 2]";
            // The checks below expect an /N appearance form whose /BBox equals the rect.
            circle.UpdateAppearance();
            LineAnnotation line = new LineAnnotation(form, "10 200 200 250", "0 0 0");
            line.LineEndingsStyle = "OpenArrow Circle";
            // A caption with non-ASCII letters is written as a UTF-16 hex string, hence the <FEFF
            // expected in /Contents. Setting it also writes /Cap true.
            line.Caption = "Puščica";
            // The rect is the vertices' bounding box: x runs from 300 to 400 and y from 300 to
            // 380, which gives /Rect [300 300 400 380].
            PolygonAnnotation polygon = new PolygonAnnotation(form, "300 300 400 310 350 380", "0 0 0", "255 255 255");
            polygon.CloudyEffect = 1;
            StampAnnotation stamp = new StampAnnotation(form, "300 500 400 540", "ODOBRENO", "0 128 0");

            Assert.Equal("10 20 110 120", circle.Rect.String);
            Assert.Contains("/Subtype /Circle", pdf(circle));
            // "Dashed" is written as /S /D, in the same /BS dictionary as the width and the dash
            // array.
            Assert.Contains("/C [1 0 0] /IC [0 0 1] /BS <</W 2 /S /D /D [3 2]>>", pdf(circle));
            Assert.StartsWith("<</Type /XObject /Subtype /Form /BBox [10 20 110 120]", pdf(reference(pdf(circle), "N")));
            Assert.Contains("/L [10 200 200 250]", pdf(line));
            Assert.Contains("/LE [/OpenArrow /Circle] /Cap true /Contents <FEFF", pdf(line));
            Assert.Contains("/Vertices [300 300 400 310 350 380] /Rect [300 300 400 380]", pdf(polygon));
            Assert.Contains("/BE <</S /C /I 1>>", pdf(polygon));
            Assert.Contains("/Subtype /Stamp", pdf(stamp));
            Assert.True(stamp.Rect.Width > stamp.Rect.Height);
            Assert.Contains("/Subtype /Form", pdf(reference(pdf(stamp), "N")));
            // Every annotation's ID must be referenced from the page dictionary.
            foreach (Annotation annotation in new Annotation[] { circle, line, polygon, stamp })
                Assert.Contains(annotation.AnnotationElement.Object.ID + " 0 R", pdf(doc.Page));

            ArgumentException refused = Assert.Throws<ArgumentException>(() => new SquareAnnotation(new InteractiveForm(new Doc()), "0 0 10 10", "0 0 0", "0 0 0"));
            Assert.Equal("No page available.", refused.Message);
        }

        [Fact]
        public void FormFieldsOfEachKind()
        {
            // A field with one widget shares the widget's dictionary, so /FT and /T show up in the
            // widget itself. The third argument becomes /Ff.
            FormField name = form.AddField("ime", "Tx", 0, new TextFieldAnnotation(form, "10 10 200 30"));
            FormField agree = form.AddField("soglasje", "Btn", 0, new CheckBoxAnnotation(form, "10 40 30 60", true));
            // 1 << 15 is 32768, the radio flag. With two widgets the field becomes a parent whose
            // /Kids list both, and each kid points back through /Parent.
            FormField payment = form.AddField("placilo", "Btn", 1 << 15, new RadioButtonAnnotation(form, "10 70 30 90", "banka", true),
                new RadioButtonAnnotation(form, "40 70 60 90", "gotovina", false));
            // 1 << 17 gives /Ff 131072, the combo-box flag.
            FormField currency = form.AddField("valuta", "Ch", 1 << 17, new ChoiceFieldAnnotation(form, "10 100 100 120"));
            // The second array holds selected indices, written as /I [1].
            currency.SetOptions(new[] { "EUR", "USD" }, new[] { 1 });
            FormField send = form.AddField("poslji", "Btn", 1 << 16, new ButtonAnnotation(form, "10 130 100 150", "Pošlji"));

            Assert.Contains("/Subtype /Widget", pdf(name.Widget));
            Assert.Contains("/FT /Tx /T (ime)", pdf(name.Widget));
            Assert.Contains("/AS /Yes", pdf(agree.Widget));
            Assert.Contains("/MK <</CA (4)>>", pdf(agree.Widget));
            string group = pdf(payment.FieldElement.Object.ID);
            Assert.Matches(@"/Kids \[(\d+) 0 R (\d+) 0 R\] /FT /Btn /Ff 32768", group);
            string kid = pdf(int.Parse(Regex.Match(group, @"/Kids \[(\d+)").Groups[1].Value));
            // The first kid was created selected, so its state is its own export name, and its /N
            // appearances hold that name and /Off.
            Assert.Contains("/AS /banka", kid);
            Assert.Matches("/AP <</N <</banka \\d+ 0 R /Off \\d+ 0 R>>>>", kid);
            Assert.Equal(payment.FieldElement.Object.ID, reference(kid, "Parent"));
            Assert.Contains("/FT /Ch /T (valuta) /Ff 131072 /Opt [(EUR) (USD)] /I [1]", pdf(currency.Widget));
            Assert.Contains("/MK <</BG [0.75293] /CA <FEFF", pdf(send.Widget));
            Assert.Contains("/Ff 65536", pdf(send.Widget));
            Assert.Contains("/Fields [" + name.Widget.AnnotationElement.Object.ID + " 0 R", pdf(doc.Root));
        }

        [Fact]
        public void DottedNamesMakeAFieldTree()
        {
            FormField address = form.AddField("adresa", null, 0);
            // The last dotted part becomes /T, and the part before it finds the existing parent,
            // so only "ulica" is written.
            FormField street = form.AddField("adresa.ulica", "Tx", 0, new TextFieldAnnotation(form, "10 10 200 30"));
            // A trailing dot leaves an empty last part, so this child of the street field has no
            // /T.
            FormField more = form.AddField("adresa.ulica.", "Tx", 0, new TextFieldAnnotation(form, "10 40 200 60"));

            int streetID = street.FieldElement.Object.ID;
            Assert.Contains("/Kids [" + streetID + " 0 R]", pdf(address.FieldElement.Object.ID));
            Assert.Contains("/T (ulica)", pdf(streetID));
            Assert.Equal(address.FieldElement.Object.ID, reference(pdf(streetID), "Parent"));
            Assert.Equal(streetID, doc.Form["adresa.ulica"].ID);
            Assert.Contains("/Kids [" + more.FieldElement.Object.ID + " 0 R]", pdf(streetID));
            Assert.DoesNotContain("/T ", pdf(more.FieldElement.Object.ID));
            // A child field stays out of the root's /Fields.
            Assert.DoesNotContain(streetID + " 0 R", pdf(doc.Root));
        }

        [Fact]
        public void D3DAnnotationEmbedsTheFileWithTwoViews()
        {
            string model = Path.GetTempFileName() + ".u3d";
            File.WriteAllBytes(model, new byte[] { 0x55, 0x33, 0x44, 0 });
            D3DAnnotation d3d = new D3DAnnotation(form, "10 10 300 300");

            d3d.SetOBJ(model);

            // SetOBJ fills the activation dictionary /3DA and adds a 3D stream that the annotation
            // reaches through /3DD.
            Assert.Contains("/Subtype /3D /3DA <</A /PV /D /PI>>", pdf(d3d));
            string stream = pdf(reference(pdf(d3d), "3DD"));
            Assert.StartsWith("<</Type /3D /Subtype /U3D /VA [<</Type /3DView", stream);
            Assert.Contains("/IN (default_4)", stream);
            Assert.Contains("/IN (top_10)", stream);
            Assert.EndsWith("/DV (default_4)>>", stream);
        }

        [Fact]
        public void EmbeddedFileOfAnAnnotation()
        {
            string video = Path.GetTempFileName() + ".mp4";
            File.WriteAllBytes(video, new byte[100]);

            FileAttachmentAnnotation attachment = new FileAttachmentAnnotation(form, new FileInfo(video));

            string embedded = attachment.File.Object.ToString();
            // The MIME type becomes the /Subtype name with its slash escaped as #2F. The 100 bytes
            // written give /Size 100.
            Assert.Contains("/Filter /FlateDecode /Type /EmbeddedFile /Subtype /video#2Fmp4 /Params <</Size 100 /ModDate (D:", embedded);
            // Extension matching ignores case, and an extension with no known type gives null.
            Assert.Equal("application/pdf", FileAttachmentAnnotation.ContentType("racun.PDF"));
            Assert.Null(FileAttachmentAnnotation.ContentType("racun.xml"));
        }
    }
}
