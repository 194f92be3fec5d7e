/*
 * HEAD-request checks for HttpContext and HttpRequest. The context overload maps a null context to
 * a null request, and the request overload gives false for null, so null input yields false.
 */
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Web;

namespace Brareza.TaskManagement.Common.XmlHttp {
	static class BaseXmlHttpCallbackExtensions {
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsHeadRequest( this HttpContext ctx ) {
			var req = ctx != null ? ctx.Request : null;
			return req.IsHeadRequest();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsHeadRequest( this HttpRequest req ) {
			return null != req && req.HttpMethod == "HEAD";
		}
	}
}
