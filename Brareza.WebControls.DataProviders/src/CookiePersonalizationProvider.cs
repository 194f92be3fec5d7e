/*
 * Keeps per-control personalization strings in browser cookies and supplies the client script that
 * writes them from the page. The constructor captures the current request and user name.
 * SavePersonalizedItems reads the request cookie named after that user, adds or replaces the id's
 * sub-value, and sends the whole cookie back in the response. GetPersonalizedItems(Control) reads
 * a cookie named after the control and can optionally URL- and HTML-decode it. ClientStorageScript
 * builds a script block whose save loop can wrap each id and value in the client function named by
 * ClientSideEscapingMethod.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Brareza.WebControls.DataProviders {
    public class CookiePersonalizationProvider : IPersonalizationProvider {

        #region Constructor

        /// <summary>
        /// Reads HttpContext.Current once at construction, so an instance belongs to the request it
        /// was made in. It must be created while a request with a non-null User is being handled,
        /// or these two lines throw NullReferenceException.
        /// </summary>
        public CookiePersonalizationProvider() {
            this.context = HttpContext.Current;
            this.user = this.context.User.Identity.Name;
        }
        #endregion

        #region IPersonalizationProvider Members

        /// <summary>
        /// When true, GetPersonalizedItems URL-decodes and then HTML-decodes the cookie value
        /// before returning it. The default is false, which returns the raw value.
        /// </summary>
        public bool DecodePersonalizedItems {
            get { return _DecodePersonalizedItems; }
            set { _DecodePersonalizedItems = value; }
        }

        /// <summary>
        /// Names a client-side JavaScript function that the generated save loop calls around each
        /// id and value. A null or empty name leaves both unwrapped.
        /// </summary>
        public string ClientSideEscapingMethod {
            get { return _ClientSideEscapingMethod; }
            set { _ClientSideEscapingMethod = value; }
        }

        /// <summary>
        /// Returns javascript that performs editing of personalization cookie.
        /// </summary>
        public string ClientStorageScript {
            get {

                string clientScript = String.Empty;

                // The fixed part of the script does three things. savePersonalizationItems writes
                // one cookie named by the id, with the value passed through escape() and an expiry
                // one year ahead. getCookie returns the text between "name=" and the next ';'.
                // SaveCookieSettings loops over the id array. If the two arrays differ in length,
                // it sets retObj.error and still runs the loop.
                clientScript = @"
						<script language='javascript'>
							function savePersonalizationItems(id, personalizedItems){
								var personalizationCookie;
								var expDate = new Date();
								expDate.setYear(expDate.getFullYear() + 1);
								personalizationCookie = id + '=' + escape(personalizedItems) + ';expires=' + expDate.toGMTString();
								document.cookie = personalizationCookie;
							}
							
							function getCookie(name){
								var search = name + '='
								 if (document.cookie.length > 0) { 
									 // if there are any cookies
									 offset = document.cookie.indexOf(search)
									 if (offset != -1) { 
										 // if cookie exists
										 offset += search.length

										 // set index of beginning of value
										 end = document.cookie.indexOf(';', offset)

										 // set index of end of cookie value
										 if (end == -1)
											 end = document.cookie.length

										 return document.cookie.substring(offset, end)
									}else{
										return null;
									}
								}else{
									return null;
								}
							}

							function SaveCookieSettings(uniqueIDArr, propertiesXmlArr, url){
								var retObj = new Object();
								
								if(uniqueIDArr != null && uniqueIDArr.length > 0 && propertiesXmlArr != null && propertiesXmlArr.length > 0){
									if(uniqueIDArr.length != propertiesXmlArr.length)
										retObj.error = 'arrays length does not match - SaveUserSettingsBatch';

									//Save cookies
									for(var i=0; i<uniqueIDArr.length; i++){
										//Save controls ids and values
				";
                
                // Picks the loop body. With the default "_EscapeForXml", the emitted line is
                // savePersonalizationItems(_EscapeForXml(uniqueIDArr[i]),
                // _EscapeForXml(propertiesXmlArr[i]));
                if(String.IsNullOrEmpty(_ClientSideEscapingMethod)) {
                    clientScript += @"			savePersonalizationItems(uniqueIDArr[i],propertiesXmlArr[i]);";
                }
                else {
                    clientScript += @"			savePersonalizationItems(" + _ClientSideEscapingMethod + @"(uniqueIDArr[i]), " + _ClientSideEscapingMethod + @"(propertiesXmlArr[i]));";
                }

                // Closes the for loop and the if statement opened above. It then adds
                // SaveSettingsBatch, which forwards its arguments to SaveCookieSettings and
                // returns that result.
                clientScript += @"					}        
								}
								return retObj;
							}

							function SaveSettingsBatch(personalizationRegisteredIDArray, personalizationPropertiesXMLArray, location){
								result = SaveCookieSettings(personalizationRegisteredIDArray, personalizationPropertiesXMLArray, location);
								return result;
							}
						</script>
				";

                return clientScript;
            }
        }

        /// <summary>
        /// All ids of one user share a single multi-value cookie. For user "u1" the cookie name is
        /// "u1_PersonalizationCookie", and it holds pairs such as id1=v1&amp;id2=v2. Any exception
        /// is swallowed and reported as false.
        /// </summary>
        public bool SavePersonalizedItems(string id, string personalizedItems) {
            try {
                string cookieName = this.user + "_PersonalizationCookie";
                this.cookie = this.context.Request.Cookies[cookieName];

                if (this.cookie != null) {
                    //check if value already exists for id, will update if true, insert if false
                    if (this.cookie.Values[id] != null) {
                        // Assigning through the indexer replaces the value.
                        // NameValueCollection.Add on an existing key would append a second value
                        // instead.
                        this.cookie.Values[id] = personalizedItems;
                    }
                    else {
                        this.cookie.Values.Add(id, personalizedItems);
                    }
                }
                else {
                    // A new cookie gets no Expires value, so the browser keeps it only for the
                    // session.
                    this.cookie = new HttpCookie(cookieName);
                    this.cookie.Values.Add(id, personalizedItems);
                }
                // The request cookie is re-added to the response, so every existing sub-value is
                // sent back along with the changed one.
                this.context.Response.Cookies.Add(this.cookie);

                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        public bool SavePersonalizedItems(string user, string id, string personalizedItems) {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetPersonalizedItems(string id) {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetPersonalizedItems(string user, string id) {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetPersonalizedItems(Control ctrl) {
            // The cookie name comes from WebControlUtilities.GetControlPersonalizationUniqueId.
            // For a Page it is replaced by ctrl.ToString() on the next lines.
            HttpCookie cookie = this.context.Request.Cookies[WebControlUtilities.GetControlPersonalizationUniqueId(ctrl)];
            if (ctrl is Page) {
                //For page, page.Name with be "ASP.page_xxx", so we name the cookie accordingly
                cookie = this.context.Request.Cookies[ctrl.ToString()];
            }
            // A missing cookie gives null.
            if (cookie == null) {
                return null;
            }
            string value = cookie.Value;
            if (_DecodePersonalizedItems) {
                // Decoding runs in two steps. For example, %26amp%3B becomes &amp; after
                // URL-decoding and then & after HTML-decoding.
                value = HttpUtility.HtmlDecode(HttpUtility.UrlDecode(cookie.Value));
            }

            return value;
        }
        #endregion
        /// <summary>
        /// Holds the last cookie built or updated by SavePersonalizedItems.
        /// </summary>
        private HttpCookie cookie;
        private HttpContext context;
        /// <summary>
        /// The user name captured at construction. It forms the prefix of the save cookie's name.
        /// </summary>
        private string user;

        private bool _DecodePersonalizedItems = false;
        private string _ClientSideEscapingMethod = "_EscapeForXml";
    }
}
