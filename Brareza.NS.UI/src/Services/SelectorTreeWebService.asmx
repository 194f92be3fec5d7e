<%@ WebService Language="C#" Class="Brareza.NS.UI.Controls.SelectorTreeWebService" %>
