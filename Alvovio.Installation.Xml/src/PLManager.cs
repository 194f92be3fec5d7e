/*
 * Loads product listings from XML and saves them back, optionally split into separate language,
 * string and EULA files. Load reads the listing and an optional language document, and lets a
 * caller-supplied callback reject either one. It then builds the listing with PLReader and marks
 * it as loaded with its path. Save always writes the main listing with PLWriter, and for each
 * PLType flag writes a further listing beside pl.FilePath holding copies of the listing's strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Alvovio.Installation.Xml
{
    public static class PLManager
    {
        public delegate bool XMLSignatureValidate(XmlDocument doc, string name);

        public static ProductListing Load(string plPath, string langPath, Xml.ProcessorType platform, XMLSignatureValidate xmlValidationFunc = null)
        {
            XmlDocument plDoc = new XmlDocument();
            plDoc.Load(plPath);
            // A false result from the validation callback ends the load with null instead of a
            // listing; without a callback no check is made.
            if (xmlValidationFunc != null && !xmlValidationFunc(plDoc, plPath))
                return null;

            XmlDocument langDoc = null;
            if (!string.IsNullOrEmpty(langPath))
            {
                langDoc = new XmlDocument();
                langDoc.Load(langPath);
                if (xmlValidationFunc != null && !xmlValidationFunc(langDoc, langPath))
                    return null;
            }
            PLReader reader = new PLReader(plDoc, langDoc, platform);
            ProductListing pl = reader.Read();

            pl.Loaded = true;
            pl.FilePath = plPath;
            return pl;
        }

        /// <summary>
        /// Reads only the listing file, with no language document and no validation.
        /// </summary>
        public static ProductListing Load(string plPath, Xml.ProcessorType platform)
        {
            XmlDocument plDoc = new XmlDocument();
            plDoc.Load(plPath);
            PLReader reader = new PLReader(plDoc, null, platform);
            ProductListing pl = reader.Read();

            pl.Loaded = true;
            pl.FilePath = plPath;
            return pl;
        }

        /// <summary>
        /// Flags combine, so Lang | Eula writes the main file plus the language and EULA files. The
        /// Simple bit itself is never tested.
        /// </summary>
        [Flags]
        public enum PLType
        {
            Simple = 1,
            Lang = 2,
            Strings = 4,
            Eula = 8
        };

        public static string Save(ProductListing pl, string fileName = null, PLType type = PLType.Simple)
        {
            // The default name is appended to the listing's own path, so pl.xml becomes
            // pl.xml.saved.pl.xml. The extra files below always take their names from pl.FilePath,
            // not from fileName.
            if (string.IsNullOrEmpty(fileName))
                fileName = pl.FilePath + ".saved.pl.xml";

            Xml.PLWriter wrtNew = new Xml.PLWriter(pl, fileName, null);
            wrtNew.Write();

            HashSet<Guid> eulaStrings = null;
            // Collects the string IDs used by each product's EULA addendum and each base EULA
            // text. The Strings file gets every other string and the Eula file gets only these, so
            // together they cover all of pl.Strings.
            if (type.HasFlag(PLType.Strings) || type.HasFlag(PLType.Eula))
            {
                eulaStrings = new HashSet<Guid>();
                foreach (var g in pl.Products.Values.Select(p => p.Eula.GetProperty("AddendumText").StringId))
                    eulaStrings.Add(g);
                foreach (var g in pl.BaseEulas.Values.Select(e => e.GetProperty("Text").StringId))
                    eulaStrings.Add(g);
            }

            if (type.HasFlag(PLType.Lang))
            {
                //save lang file
                string fileName2 = pl.FilePath + ".saved.pl-lang.xml";
                // Unlike the Strings and Eula listings, this one is built with true, and it
                // receives every string, EULA text included.
                Xml.ProductListing plLanguage = new Xml.ProductListing(true);
                plLanguage.SetProperty("Name", new LocalizedString("Language PL", plLanguage));
                plLanguage.SetProperty("Description", new LocalizedString("Language PL", plLanguage));
                foreach (var s in pl.Strings.Values)
                    s.Copy(plLanguage);
                Xml.PLWriter wrtLang = new Xml.PLWriter(plLanguage, fileName2, null);
                wrtLang.Write();
            }

            if (type.HasFlag(PLType.Strings))
            {
                string fileName3 = pl.FilePath + ".saved.strings.pl.xml";
                Xml.ProductListing plStrings = new Xml.ProductListing(false);
                plStrings.SetProperty("Name", new LocalizedString("Strings PL", plStrings));
                plStrings.SetProperty("Description", new LocalizedString("Strings PL", plStrings));
                foreach (var s in pl.Strings.Values.Where(s => !eulaStrings.Contains(s.StringId)))
                    s.Copy(plStrings);
                Xml.PLWriter wrtStrings = new Xml.PLWriter(plStrings, fileName3, null);
                wrtStrings.Write();
            }

            if (type.HasFlag(PLType.Eula))
            {
                string fileName4 = pl.FilePath + ".saved.eula.pl.xml";
                Xml.ProductListing plEula = new Xml.ProductListing(false);
                plEula.SetProperty("Name", new LocalizedString("EULA PL", plEula));
                plEula.SetProperty("Description", new LocalizedString("EULA PL", plEula));
                foreach (var s in pl.Strings.Values.Where(s => eulaStrings.Contains(s.StringId)))
                    s.Copy(plEula);
                Xml.PLWriter wrtEula = new Xml.PLWriter(plEula, fileName4, null);
                wrtEula.Write();
            }
            // Only the main file's name is returned, even when extra files were written.
            return fileName;
        }
    }
}
