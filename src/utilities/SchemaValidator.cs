using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace appupdatercommon.utilities
{
    /// <summary>
    /// Validates XML compliance against Xml.Schema
    /// </summary>
    public class SchemaValidator
    {

        /// <summary>
        /// List of validation exceptions that occured during the last
        /// call to Validate()
        /// If Validate() is consecutively called, this should be
        /// cleared at the beginning of each Validate() call.
        /// </summary>
        public List<ValidationEventArgs> Failures { get; private set; }
        
        /// <summary>
        /// Flag to indicate another exception occured during the last
        /// call to Validate().
        /// If Validate() is consecutively called, this should be
        /// cleared at the beginning of each Validate() call.
        /// </summary>
        public bool ExceptionThrown { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SchemaValidator() : base()
        {
            Failures = new List<ValidationEventArgs>();
        }

        /// <summary>
        /// Validates and xml file against a known schema.
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="schemaFile"></param>
        /// <returns>true if validation passes, false if it fails or threw exception</returns>
        public bool Validate(string xml, string schemaFile)
        {
            // State is reset here so Failures and ExceptionThrown describe only this call.
            Failures.Clear();
            ExceptionThrown = false;
            try
            {
                using (FileStream fs = new FileStream(schemaFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (XmlTextReader reader = new XmlTextReader(fs))
                {
                    // Null resolvers stop the schema and the document from fetching external
                    // entities or DTDs referenced by URI.
                    reader.XmlResolver = null;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    // LoadXml parses the instance before the schema is read; malformed xml raises
                    // XmlException and is reported through ExceptionThrown rather than Failures.
                    doc.LoadXml(xml);
                    doc.Schemas.Add(null, reader);
                    // Validation problems go to the handler instead of throwing, so all of them
                    // are collected.
                    doc.Validate(ValidationEventHandler);
                }
                // Any recorded event, warnings included, counts as failure.
                return !Failures.Any();
            }

            catch (IOException)
            {
                ExceptionThrown = true;
                return false;
            }
            catch (XmlException)
            {
                ExceptionThrown = true;
                return false;
            }
            catch (XmlSchemaException)
            {
                ExceptionThrown = true;
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                ExceptionThrown = true;
                return false;
            }
        }

        /// <summary>
        /// validation event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            Failures.Add(e);
        }
    }
}
