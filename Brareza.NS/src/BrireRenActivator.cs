/*
 * Resolves an alias to a remoting URI by reading an XML config file, then returns a proxy for the
 * object at that URI through Activator.GetObject. Resolved URIs are kept in a shared static cache
 * keyed by file name and alias, so a pair is read from disk only until a non-empty URI is cached
 * for it. The alias is looked up first among remoteObjectUris entries and then among hostedObjects
 * entries, whose address HostedObjectUri builds from the element and its parent.
 */
using System;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Brareza.Profiling.CodeProfiling;


namespace Brareza.NS
{
    public static class BrireRenActivator
    {
      /// <summary>
      /// Shared by all threads and guarded by locking on itself; the read and the later write take
      /// separate locks, so two threads that miss together may both load the file and store the
      /// same URI.
      /// </summary>
      private static readonly NullableDictionary<string, string> UriCache = new NullableDictionary<string, string>(32);


      /// <summary>
      /// Reads from the default hosted-objects file; the cast throws if the returned proxy is not a
      /// T.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      [TargetedPatchingOptOut("Performance critical")]
      internal static T GetObject<T>(string uriAlias) => (T)GetObject(typeof(T), "CoreHostedObjects.config", uriAlias);

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      [TargetedPatchingOptOut("Performance critical")]
      public static T GetObject<T>(string configFileName, string uriAlias) => (T)GetObject(typeof(T), configFileName, uriAlias);

      public static object GetObject(Type remotedType, string configFileName, string uriAlias)
      {
        // Profiling starts before validation, and StartProfiling may yield null, so attachments
        // are made only when a profiler was returned.
        using (CodeProfiler profiler = CodeProfiler.StartProfiling(8, "BrireRenActivator", "GetObject"))
        {
          if (profiler != null)
          {
            CodeProfiler.Attach(profiler, "type", remotedType);
            CodeProfiler.Attach(profiler, "file", configFileName);
            CodeProfiler.AttachNotEmpty(profiler, "alias", uriAlias);
          }

          if (string.IsNullOrEmpty(configFileName))
            throw new ArgumentException("The config file must be specified", "configFileName");

          if (null == remotedType)
            throw new ArgumentException("The remoted Type must be specified", "remotedType");

          if (string.IsNullOrEmpty(uriAlias))
            throw new ArgumentException("The Uri alias must be specified", "uriAlias");

          // Built from the name as passed, before the CoreSettings rewrite below, so
          // "CoreSettings.config:Foo" and "CoreHostedObjects.config:Foo" are separate entries that
          // resolve from the same file.
          var cacheKey = $"{configFileName}:{uriAlias}";

          string uri;
          lock (UriCache)
            uri = UriCache[cacheKey];

          // A cached value that is null or empty sends the call back to the file.
          if (string.IsNullOrEmpty(uri))
          {
            if (string.Compare(configFileName, "CoreSettings.config", StringComparison.OrdinalIgnoreCase) == 0)
              configFileName = "CoreHostedObjects.config";

            // Relative names are taken under the installation config folder; a missing file throws
            // here, outside the try, so that exception is not wrapped.
            var filePath = Path.IsPathRooted(configFileName) ? configFileName : Path.Combine(InstallationHelper.ConfigPath, configFileName);
            if (!File.Exists(filePath))
              throw new BrireRenException("Unable to locate the config file: " + filePath);

            try
            {
              var doc = new XmlDocument();
              doc.Load(filePath);

              // The alias is escaped for XPath so that quotes in it cannot break the predicate.
              var xpath = string.Format("//{0}/{1}[ @alias={2} ]", "remoteObjectUris", "remoteObjectUri", Escaping.Escape(uriAlias, EscapeFor.XPath));
              var elem = (XmlElement)doc.SelectSingleNode(xpath);
              if (elem != null)
              {
                uri = elem.GetAttribute("uri");
              }
              else
              {
                xpath = string.Format("{0}[ @alias={1} ]", "//hostedObjects/hostedObject", Escaping.Escape(uriAlias, EscapeFor.XPath));
                elem = (XmlElement)doc.SelectSingleNode(xpath);

                if (elem == null)
                  throw new BrireRenException(string.Format("Unable to locate the remoteUri with a alias of \"{0}\" in the config file", uriAlias));

                uri = "tcp://localhost:4010/" + HostedObjectUri(elem);
              }

              lock (UriCache)
                UriCache[cacheKey] = uri;
            }
            catch (Exception ex)
            {
              // Every failure in loading, querying or caching, including the missing-alias
              // exception thrown above, is rethrown with the original as its inner exception.
              throw new BrireRenException("Unable to get the Uri from the specified config file", ex);
            }
          }

          return Activator.GetObject(remotedType, uri);
        }
      }

      /// <summary>
      /// The object's address on the hosted objects' channel (what the object host publishes it under): the
      /// hostedObject entry's uri, else its hostedObjects name and class name.
      /// </summary>
      public static string HostedObjectUri(XmlElement elem)
      {
        string uri = elem.GetAttribute("uri");
        if (string.IsNullOrEmpty(uri))
        {
          string qualifiedName = elem.GetAttribute("qualifiedName");
          // With no dot, LastIndexOf gives -1, so the whole qualifiedName is kept; "A.B.Widget"
          // gives "Widget".
          string name = qualifiedName.Substring(qualifiedName.LastIndexOf('.') + 1);

          uri = ((XmlElement)elem.ParentNode).GetAttribute("name") + "/" + name;
        }
        return uri;
      }
    }
}
