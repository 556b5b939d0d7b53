/*
 * Builds paths under a fixed subfolder of the roaming application-data folder and keeps a log of
 * update attempts in an XML file there. WriteMetadata passes to UpdateMetadataFileHelper, which
 * appends one UpdateAttempt element per call and rewrites the whole file.
 * GetMostRecentUpdateAttempt reads the last element back, returning null for a missing file,
 * element or attribute, or an unparsable flag. Both public manager methods swallow every
 * exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using appupdatercommon.CoreLanguage.TypeExtensions;
using Path = appupdatercommon.CoreLanguage.IO.Path;

namespace appupdatercommon.utilities.BundleApplicationRepairTool
{
    public class BundleApplicationRepairToolManager
    {
        /// <summary>
        /// Recomputed on every read, and the four paths below are all built from it;
        /// UpdateMetadataFileHelper.BartAppDataDir builds the same path separately.
        /// </summary>
        public static string BartAppDataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelvaTo\\Repair");
            }
        }

        public static string BartAppDataExecutableFilePath
        {
            get
            {
                return Path.Combine(BartAppDataDir, "BundleApplicationRepairTool.exe");
            }
        }

        public static string BartAppDataConfigFilePath
        {
            get
            {
                return Path.Combine(BartAppDataDir, "BundleApplicationRepairTool.exe.config");
            }
        }

        public static string AuLauncherExecutableFilePath
        {
            get
            {
                return Path.Combine(BartAppDataDir, "aulauncher.exe");
            }
        }

        public static string AttributionsFilePath
        {
            get
            {
                return Path.Combine(BartAppDataDir, "Attributions.txt");
            }
        }

        /// <summary>
        /// Any exception from loading, parsing or saving is discarded, so the caller gets no
        /// failure signal, and a file that fails to load stays as it was.
        /// </summary>
        public void WriteMetadata(bool visible)
        {
            try
            {
                UpdateMetadataFileHelper.AddUpdateToMetadata(visible);
            }
            catch (Exception)
            {
            }
        }

        public void CreateBartLauncherScheduledTask()
        {
            try
            {
                BundleApplicationRepairToolScheduledTask.CreateTask();
            }
            catch (Exception)
            {
            }
        }
    }

    public class UpdateAttemptElement
    {
        private readonly bool _visible;
        private readonly string _utcTimestamp;

        public UpdateAttemptElement(bool visible, string utcTimestamp)
        {
            _visible = visible;
            _utcTimestamp = utcTimestamp;
        }

        public bool Visible
        {
            get { return _visible; }
        }

        public string UtcTimestamp
        {
            get { return _utcTimestamp; }
        }

        /// <summary>
        /// XAttribute writes the bool as lowercase "true" or "false", which bool.TryParse in
        /// GetMostRecentUpdateAttempt reads back; the timestamp is stored unchecked.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement("UpdateAttempt",
                new XAttribute("visible", _visible),
                new XAttribute("timestamp", _utcTimestamp));
        }
    }

    public class UpdateAttemptsElement
    {
        private readonly System.Collections.Generic.List<UpdateAttemptElement> _childElements;

        public UpdateAttemptsElement(System.Collections.Generic.List<UpdateAttemptElement> elements)
        {
            _childElements = elements;
        }

        public XElement ToXElement()
        {
            XElement element = new XElement("UpdateAttempts");

            foreach (var child in _childElements)
            {
                element.Add(child.ToXElement());
            }

            return element;
        }
    }

    public class UpdateMetadataFileHelper
    {
        public static string BartAppDataDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelvaTo\\Repair");
            }
        }

        public static string MetadataFilePath
        {
            get
            {
                return Path.Combine(BartAppDataDir, "UpdateMetadata.xml");
            }
        }

        /// <summary>
        /// Stamps the attempt with the current UTC time passed through ToUnixTimestampSeconds and
        /// written as a string.
        /// </summary>
        public static void AddUpdateToMetadata(bool visible)
        {
            AddUpdateToMetadata(visible, DateTime.UtcNow.ToUnixTimestampSeconds().ToString());
        }

        /// <summary>
        /// Loads and rewrites the entire file on each call, so cost grows with the stored attempts;
        /// nothing here removes old entries.
        /// </summary>
        public static void AddUpdateToMetadata(bool visible, string timestamp)
        {
            // Ensure metadata directory exists
            Directory.CreateDirectory(BartAppDataDir);

            XElement existingMetadata;

            // If a metadata file already exists...
            if (File.Exists(MetadataFilePath))
            {
                // Load existing Xml document
                existingMetadata = XElement.Load(MetadataFilePath);

                // Add this event at the end
                existingMetadata.Add(new UpdateAttemptElement(visible, timestamp).ToXElement());
            }
            // If a metadata does not exist...
            else
            {
                // With no file yet, the root is created holding this attempt as its only child, so
                // later calls can load and append to it.
                existingMetadata = new UpdateAttemptsElement(new System.Collections.Generic.List<UpdateAttemptElement>
                {
                    new UpdateAttemptElement(visible, timestamp)
                }).ToXElement();
            }

            // Then save to overwrite file
            existingMetadata.Save(MetadataFilePath);
        }

        public static UpdateAttemptElement GetMostRecentUpdateAttempt()
        {
            if (!File.Exists(MetadataFilePath))
            {
                return null;
            }

            // Load as Xml document
            XElement xml = XElement.Load(MetadataFilePath);
            // Descendants walks in document order, so in the flat layout written above this is the
            // most recently appended attempt; a root with no children gives null.
            XElement lastNode = xml.Descendants().LastOrDefault();

            if (lastNode == null)
            {
                return null;
            }

            string visible = lastNode.Attribute("visible")?.Value;
            string timestamp = lastNode.Attribute("timestamp")?.Value;

            if (string.IsNullOrEmpty(visible) || string.IsNullOrEmpty(timestamp))
            {
                return null;
            }

            bool visibleParsed;

            // Accepts "true" or "false" in any letter case; any other text returns null instead of
            // throwing.
            if (!bool.TryParse(visible, out visibleParsed))
            {
                return null;
            }

            return new UpdateAttemptElement(visibleParsed, timestamp);
        }
    }
}
