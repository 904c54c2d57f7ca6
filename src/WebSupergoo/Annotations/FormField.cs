using System;
using System.Collections.Generic;
using System.Linq;

using WebSupergoo.ABCpdf11.Atoms;
using WebSupergoo.ABCpdf11.Elements;
using WebSupergoo.ABCpdf11.Objects;

namespace WebSupergoo.Annotations
{
    public class FormField
    {
        public readonly InteractiveForm Form;

        #region Constructors

        /// <param name="name">The full name for this form field.</param>
        /// <param name="fieldID">The ID of an IndirectObject which represents this form's field dictionary entry and should have the annotation subtype.</param>
        internal FormField(InteractiveForm form, string name, int fieldID)
        {
            Name = name;
            Form = form;

            FieldElement = new FieldElement(Form.Doc.ObjectSoup[fieldID]);

            Widgets = new List<WidgetAnnotation>();
            Widgets.Add(new WidgetAnnotation(fieldID, form, true));

            AddToForm();
            ConnectKids();
        }

        /// <param name="name">The full name for this form field.</param>
        /// <param name="annot">We don't address the situation where this object is an additional widget as it would imply that the user had written a similar field name but not used the same pdfformfieldhelper to create it.</param>
        internal FormField(InteractiveForm form, string name, WidgetAnnotation annot)
        {
            Name = name;
            Form = form;

            FieldElement = new FieldElement(annot.WidgetElement.Object);

            Widgets = new List<WidgetAnnotation>();
            Widgets.Add(annot);

            AddToForm();
            ConnectKids();
        }

        /// <summary>
        /// The constructor for when we create a form field with several different widgets.
        /// </summary>
        /// <param name="name">The full name for this form field.</param>
        /// <param name="fieldID">The ID of an IndirectObject which represents this form's field dictionary entry and may also serve to hold widgets.</param>
        internal FormField(InteractiveForm form, string name, int fieldID, List<WidgetAnnotation> kids)
        {
            Name = name;
            Form = form;

            FieldElement = new FieldElement(Form.Doc.ObjectSoup[fieldID]);

            Widgets = kids;

            AddToForm();
            ConnectKids();
        }

        #endregion Constructors
        #region Methods

        public void SetOptions(string[] options, int[] selected)
        {
            ComboFieldElement combo = new ComboFieldElement(FieldElement.Object);

            if (options != null)
                combo.EntryOpt = new ArrayElement<Element>(ArrayAtom.FromStrings(options), Host);
            if (selected != null)
                combo.EntryI = selected;
        }

        #endregion Methods
        #region Properties

        public string Name { get; set; }

        public FieldElement FieldElement { get; protected set; }

        public WidgetAnnotation Widget
        {
            get
            {
                if (Widgets.Count > 0)
                    return Widgets[0];
                return null;
            }
        }

        private List<WidgetAnnotation> Widgets { get; set; }

        public ABCpdf11.Objects.IndirectObject Host
        {
            get { return FieldElement.Host; }
        }

        internal void AddToForm()
        {
            string name = Name;
            if (name != null)
            {
                if (name.Contains("."))
                {
                    string lastName;
                    List<string> names = new List<string>(name.Split('.'));

                    lastName = names[names.Count - 1];
                    names.RemoveAt(names.Count - 1);

                    string shortname = string.Join(".", names);
                    FieldElement parent = new FieldElement(Form.Doc.Form[shortname]);
                    if (parent.EntryKids == null) parent.EntryKids = new ArrayElement<FieldElement>();
                    parent.EntryKids.Add(FieldElement);
                    FieldElement.EntryParent = parent;
                    if (!string.IsNullOrEmpty(lastName))
                        FieldElement.EntryT = lastName;
                }
                else
                {
                    FieldElement.EntryT = name;

                    CatalogElement catalog = new CatalogElement(Form.Doc.ObjectSoup[Form.Doc.Root]);
                    catalog.EntryAcroForm.EntryFields.Add(FieldElement);
                }
            }
        }

        internal void ConnectKids()
        {
            int id = FieldElement.Object.ID;

            if (Widgets.Count == 0 || (Widgets.Count == 1 && Widgets[0].AnnotationElement.Object.ID == id))
            {
                FieldElement.EntryKids = null;
                return;
            }

            FieldElement.EntryKids = new ArrayElement<FieldElement>(FieldElement);

            string kidType = null;
            Element kidValue = null;

            foreach (WidgetAnnotation annot in Widgets)
            {
                FieldElement kid = new FieldElement(annot.WidgetElement.Object);

                if (kid.Object.ID != id)
                {
                    kid.EntryParent = FieldElement;
                    FieldElement.EntryKids.Add(kid);
                }

                if (kidType == null) kidType = kid.EntryFT;
                if (kidValue == null) kidValue = kid.EntryDV;

                kid.EntryFT = null;
                kid.EntryV = null;
                kid.EntryDV = null;
            }

            if (kidType != null) FieldElement.EntryFT = kidType;
            if (kidValue != null) FieldElement.EntryDV = kidValue;
        }

        #endregion Properties
    }
}
