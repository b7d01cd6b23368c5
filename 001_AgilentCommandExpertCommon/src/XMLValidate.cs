/*
 * Checks an XML file against the given XSD files once, during construction, and keeps the result
 * for later reads. Schema files are loaded into the reader settings first, and then the document
 * is read through to its end. Problems from schema loading and from validation go to one handler,
 * which clears the valid flag and records each message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Agilent.CommandExpert.Common
{
    public class XMLValidate
    {
        private IList<String> _pathSchemas = null;
        private String _pathXML = null;

        /// <summary>
        /// Starts true and only ever changes to false, so one reported problem marks the whole file
        /// invalid.
        /// </summary>
        private Boolean _isValid = true;
        private List<String> _listValidationErrors = new List<String>();

        public XMLValidate(IList<String> pathSchemas, String pathXML)
        {
            _pathSchemas = pathSchemas;
            _pathXML = pathXML;

            this.Validate();
        }

        public Boolean IsValid { get { return _isValid; } }
        /// <summary>
        /// Returns a new array on each call, so callers cannot change the stored list.
        /// </summary>
        public String[] ValidationErrors { get { return _listValidationErrors.ToArray(); } }

        protected void SchemaValidationEventHandler(object sender, ValidationEventArgs e)
        {
            _isValid = false;
            _listValidationErrors.Add(e.Message);
        }

        protected void Validate()
        {
            XmlReaderSettings readXmlReaderSettings = new XmlReaderSettings();

            // Set the validation settings.
            readXmlReaderSettings.ValidationType = ValidationType.Schema;
            // Lets inline schemas and schemaLocation hints in the document add to the schemas
            // loaded below.
            readXmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
            readXmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            readXmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
            readXmlReaderSettings.XmlResolver = null;

            // Load the schema.
            foreach (String path in _pathSchemas)
            {
                using (XmlTextReader xmlTextReader = new XmlTextReader(path))
                {
                    XmlSchema xmlSchema = XmlSchema.Read(xmlTextReader, SchemaValidationEventHandler);
                    readXmlReaderSettings.Schemas.Add(xmlSchema);
                }
            }

            readXmlReaderSettings.ValidationEventHandler += new ValidationEventHandler(SchemaValidationEventHandler);

            // XmlReader the file to validate
            using (XmlReader xmlReader = XmlReader.Create(_pathXML, readXmlReaderSettings))
            {
                // Reading to the end is what runs validation; malformed XML throws out of the
                // constructor instead of being recorded.
                while (xmlReader.Read()) { }
            }
        }
    }
}
