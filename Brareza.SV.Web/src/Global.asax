<%@ Application Inherits="Brareza.SV.Global" %>
