<%@ WebService Language="C#" Class="Brareza.NS.UI.Calendar.CalendarWebService" %>
