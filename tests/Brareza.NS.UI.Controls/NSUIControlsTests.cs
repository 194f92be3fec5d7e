using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.Utilities;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Xunit;

namespace Brareza.Tests
{
    public class NSUIControlsTests
    {
        private class Options
        {
            [CommandLineArgument]
            public int Count { get; set; }

            [CommandLineArgument(Required = true)]
            public string Name;

            [CommandLineArgument(Required = true)]
            public string Title { get; set; }
        }

        [Fact]
        public void CommandLineParserLoadsArgumentsAndFlagsMissingOnes()
        {
            NameValueCollection args = new NameValueCollection { { "Count", "3" }, { "Name", "plain" }, { "Options-Count", "7" } };
            Options options = new Options();
            CommandLineParser parser = new CommandLineParser(args, "Options");
            parser.LoadObjectFromCommandLine(options);

            Assert.Equal(7, options.Count);
            Assert.Equal("plain", options.Name);
            Assert.True(parser.IsAnyRequiredArgumentMissing());

            WebWizard wizard = new WebWizard();
            new CommandLineParser(new NameValueCollection { { "StartPageIndex", "2" }, { "WizardMode", "advanced" } }).LoadObjectFromCommandLine(wizard);
            Assert.Equal(2, wizard.StartPageIndex);
            Assert.Equal(WizardMode.Advanced, wizard.WizardMode);
        }

        [Fact]
        public void CollectionSavedToXmlLoadsEveryValueBack()
        {
            NameObjectCollection values = new NameObjectCollection();
            values.Add("first");
            values.Add("second");
            values.Add("Title", new string('\u30a6', 2000));

            NameObjectCollection loaded = new NameObjectCollection();
            loaded.LoadFromXml(values.SaveToXml(new System.Xml.XmlDocument()));

            Assert.Equal(3, loaded.Count);
            Assert.Equal("second", loaded[1]);
            Assert.Equal(new string('\u30a6', 2000), loaded["Title"]);
        }

        [Fact]
        public void WebWizardRestoredFromSessionMovesToAnotherPage()
        {
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/wiz/Host.aspx", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));

            WebWizard wizard = new WebWizard();
            wizard.WizardPages.Add("http://localhost/wiz/Welcome.aspx", "Welcome");
            wizard.WizardPages.Add("http://localhost/wiz/Options.aspx", "Options");
            wizard.WizardPages.Add("http://localhost/wiz/Summary.aspx", "Summary");
            wizard.StartPageIndex = 1;
            string key = wizard.InstanceGuid.ToString("B").ToUpper();
            new Persister(new SessionStore(context.Session, wizard.InstanceGuid)).SaveObject(key, wizard);

            // A wizard page finds its wizard in the session and moves on from there.
            WebWizard restored = new WebWizard();
            Assert.True(new Persister(new SessionStore(context.Session, wizard.InstanceGuid)).LoadObject(key, restored));
            Assert.Equal(1, restored.StartPageIndex);
            Assert.True(restored.SetNextActivePageByIndex(2));
            Assert.Equal("Summary", restored.NextActivePage);
            Assert.Equal("http://localhost/wiz/Summary.aspx?InstanceGuid=" + key, restored.WizardPages.GetURLByFriendlyName(restored.NextActivePage));
            Assert.Equal(1, restored.WizardPages.GetPageIndexByFriendlyName("options"));
            Assert.False(restored.SetNextActivePageByIndex(3));
        }

        [Fact]
        public void RelativeUrlTakesThePlaceOfTheReferencePagesLastSegmentOnly()
        {
            System.Web.UI.Page page = new System.Web.UI.Page();
            page.ProcessRequest(new HttpContext(new HttpRequest("", "http://localhost/app/Pages/Pages", ""), new HttpResponse(new StringWriter())));
            Assert.Equal("http://localhost/app/Pages/B.aspx", StringUtilities.GetFullyQualifiedURL("B.aspx", page));

            page = new System.Web.UI.Page();
            page.ProcessRequest(new HttpContext(new HttpRequest("", "http://localhost/app/folder/", ""), new HttpResponse(new StringWriter())));
            Assert.Equal("http://localhost/app/folder/B.aspx", StringUtilities.GetFullyQualifiedURL("B.aspx", page));
        }
    }
}
