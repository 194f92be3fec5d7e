/*
 * Holds named, read-only combinations of EHttpHandleOptions flags, one pair per HTTP operation: a
 * Head set and a set for the main request. Every set includes CorePaused and BlockClient, and
 * every set except PostEventHead includes Throw.
 */
using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.Profiling.CodeProfiling;


namespace Brareza.NS
{
    internal static class HttpHandleOptions
    {
      /// <summary>
      /// Identical to GetClientCertificateXml; the Head and main sets of the certificate and
      /// policies operations, the snapshot pair and CreateResourceHead all hold only Throw,
      /// CorePaused and BlockClient.
      /// </summary>
      public static readonly EHttpHandleOptions GetClientCertificateXmlHead =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;
      public static readonly EHttpHandleOptions GetClientCertificateXml =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;


      public static readonly EHttpHandleOptions CreateResourceHead =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;
      /// <summary>
      /// The only set that adds Respond and Log.
      /// </summary>
      public static readonly EHttpHandleOptions CreateResourcePost =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.Respond |
        EHttpHandleOptions.Log |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;


      /// <summary>
      /// Unlike its PostEvent counterpart, this set leaves out Throw; both PostEvent sets add
      /// FlushClient.
      /// </summary>
      public static readonly EHttpHandleOptions PostEventHead =
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient |
        EHttpHandleOptions.FlushClient;
      public static readonly EHttpHandleOptions PostEvent =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient |
        EHttpHandleOptions.FlushClient;


      public static readonly EHttpHandleOptions GetClientPoliciesHead =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;
      public static readonly EHttpHandleOptions GetClientPolicies =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;


      public static readonly EHttpHandleOptions GetPackageSnapshotHead =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;
      public static readonly EHttpHandleOptions GetPackageSnapshot =
        EHttpHandleOptions.Throw |
        EHttpHandleOptions.CorePaused |
        EHttpHandleOptions.BlockClient;
    }
}
