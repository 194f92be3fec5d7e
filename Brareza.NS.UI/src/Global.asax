<%@ Application Inherits="Brareza.NS.UI.BrarezaWebApplication" %>
