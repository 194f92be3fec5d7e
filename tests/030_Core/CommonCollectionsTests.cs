using System;
using System.IO;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Singletons;
using Xunit;

namespace Brareza.Tests
{
    public class CommonCollectionsTests
    {
        private static readonly Guid A = new Guid("11111111-1111-1111-1111-111111111111");
        private static readonly Guid B = new Guid("22222222-2222-2222-2222-222222222222");

        [Fact]
        public void GuidCollectionUniqueDropsRepeatsAlsoThroughTheBaseType()
        {
            GuidCollection guids = new GuidCollectionUnique { A, B, A };
            guids.AddRange(new[] { B, A });
            Assert.Equal(new[] { A, B }, guids.ToArray());
            Assert.Equal(new[] { A, B }, new GuidCollection(new[] { A, B, A, B }).RemoveDuplicates().ToArray());
        }

        [Fact]
        public void GuidCollectionXmlRoundTripReplacesContents()
        {
            StringWriter text = new StringWriter();
            using (XmlTextWriter writer = new XmlTextWriter(text))
            {
                new GuidCollection(new[] { A, B }).ToXml(writer, "commandlineOptions");
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(text.ToString());

            GuidCollection read = new GuidCollection(B);
            read.FromXml(document.DocumentElement);
            Assert.Equal(new[] { A, B }, read.ToArray());
            read.FromXml(null);
            Assert.Empty(read);
        }

        [Fact]
        public void GuidCollectionEventsReportEachChange()
        {
            int changes = 0;
            GuidCollectionEvents guids = new GuidCollectionEvents();
            guids.InsertCompleteEvent += (sender, index, value) => changes++;
            guids.SetCompleteEvent += (sender, index, previous, value) => changes++;
            guids.RemoveEvent += (sender, index, value) => changes++;
            guids.ClearCompleteEvent += sender => changes++;
            guids.Add(A);
            guids[0] = B;
            guids.Remove(B);
            guids.Clear();
            Assert.Equal(4, changes);
        }

        [Fact]
        public void SetOperationsAndMultiDictionary()
        {
            Assert.Equal(new[] { A }, Set<Guid>.Difference(new[] { A, B }, new[] { B }).ToArray());
            Assert.Equal(new[] { B }, Set<Guid>.Intersection(new[] { A, B }, new[] { B }).ToArray());
            ISet<Guid> set = new Set<Guid>(new[] { A });
            Assert.True(set.ContainsAll(new[] { A }) && set.ContainsNone(new[] { B }));

            MultiDictionary<Guid, Guid> map = new MultiDictionary<Guid, Guid>();
            map.Add(A, B);
            map.Add(A, A);
            Assert.Equal(2, map[A].Count);
            map.Remove(A, A);
            map.Remove(A, B);
            Assert.False(map.ContainsKey(A));
        }

        [Fact]
        public void EncodedListsDecodeToTheSameItems()
        {
            string[] items = { "a,b", "c\\d", "" , "e" };
            Assert.Equal(items, Escaping.DecodeList(Escaping.EncodeList(items)));
            Assert.Equal(new[] { A, B }, Escaping.DecodeGuidList(Escaping.EncodeList(new[] { A, B }), ParseErrorAction.ThrowException));
            Assert.Throws<FormatException>(() => Escaping.DecodeGuidList("x," + A, ParseErrorAction.ThrowException));
            Assert.Equal(new[] { A }, Escaping.DecodeGuidList("x," + A, ParseErrorAction.Skip));
        }

        [Fact]
        public void EscapedValuesStayInsideTheirLiteral()
        {
            Assert.Equal("'o''k','x'", Escaping.EscapeListForSql(new[] { "o'k", "x" }));
            Assert.Equal("&lt;a href=&quot;x&quot;&gt;&amp;&#39;", Escaping.Escape("<a href=\"x\">&'", EscapeFor.HtmlAttribute));

            XmlDocument document = new XmlDocument();
            document.LoadXml("<r><n alias=\"it's &quot;q&quot;\"/><n alias=\"other\"/></r>");
            string alias = "it's \"q\"";
            XmlNode node = document.SelectSingleNode("//n[@alias=" + Escaping.Escape(alias, EscapeFor.XPath) + "]");
            Assert.Equal(alias, node.Attributes["alias"].Value);
        }

        [Fact]
        public void SingletonRunsItsFactoryOnceOnFirstUse()
        {
            int runs = 0;
            Singleton<object> singleton = new Singleton<object>(true, () => { runs++; return new object(); });
            Assert.Null(singleton.Peek());
            Assert.Same(singleton.Value, singleton.Value);
            Assert.True(singleton.IsValueCreated);
            Assert.Equal(1, runs);
        }
    }
}
